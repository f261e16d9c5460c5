/*
 * Runs a background loop, started by the constructor, that takes work items from a WorkManager and
 * invokes them. After LongSleepThreshold passes without a task, the loop switches from zero-length
 * sleeps to 1 ms sleeps at normal priority. WakeUp restores busy polling. Stop and Kill end the
 * loop through the volatile Stopping flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeRail_2D.Components.Debug;

namespace DeRail_2D.Components.Threading
{
	public class WorkerThread
	{
		public volatile bool Stopping;
		public volatile bool Stopped;

		protected Mutex WorkerThreadMutex = new Mutex();
		protected WorkManager Manager;
		private WorkItem item;
		protected Thread Thread { get; set; }
		protected int SleepTime { get; set; }
		protected DateTime LastTask { get; set; }
		protected TimeSpan LongSleepThreshold { get; set; }
		protected bool LongSleep { get; set; }

		private static Dictionary<int, int> CoreThreads { get; set; }
		private static int[] AvailableCores = { 3, 4, 5 };

		protected void SetSuitableAffinity()
		{
			// Builds the per-core counter table once under a lock, then picks the listed core with
			// the lowest count, taking the first one on ties.
			lock (AvailableCores)
			{
				if (CoreThreads == null)
				{
					CoreThreads = new Dictionary<int, int>(0);
					for (int i = 0; i < AvailableCores.Length; i++)
					{
						CoreThreads.Add(AvailableCores[i], 0);
					}
				}
			}
			int min = int.MaxValue;
			int core = AvailableCores[0];
			for (int i = 0; i < AvailableCores.Length; i++)
			{
				if (CoreThreads[AvailableCores[i]] < min)
				{
					min = CoreThreads[AvailableCores[i]];
					core = AvailableCores[i];
				}
			}
		}

		public WorkerThread(WorkManager manager)
		{
			this.Manager = manager;
			SleepTime = 0;
			// 2 ms of idle time before switching to long sleeps.
			LongSleepThreshold = new TimeSpan(0, 0, 0, 0, 2);
			LastTask = DateTime.Now;
			Stopped = false;
			this.Thread = new Thread(Work);
			this.Thread.Start();
		}

		public int Tasks
		{
			get
			{
				return WorkManager.Tasks;
			}
		}
		public bool Sleeping
		{
			get { return LongSleep; }
		}
		protected void Work()
		{
			SetSuitableAffinity();
			while (!Stopping)
			{
				if (Stopping)
				{
					Stopping = true;
				}
				// Tasks is the static WorkManager count, the same for every worker; a null item
				// from GetTask is skipped.
				if (Tasks > 0)
				{
					LastTask = DateTime.Now;
					item = Manager.GetTask();
					if (item != null)
					{
						item.Invoke();
					}
				}
				else
				{
					if (!LongSleep && DateTime.Now - LastTask > LongSleepThreshold)
					{
						SleepTime = 1;
						LongSleep = true;
						if (Thread.CurrentThread.Priority == ThreadPriority.Highest)
						{
							Thread.CurrentThread.Priority = ThreadPriority.Normal;
						}
					}
					else if (LongSleep && DateTime.Now - LastTask < LongSleepThreshold)
					{
						LongSleep = false;
					}
					// Sleep(0) only yields the time slice, which keeps the thread responsive; the
					// 1 ms sleep after the threshold lowers CPU use.
					System.Threading.Thread.Sleep(SleepTime);
				}
			}
			Stopped = true;
			Debugger.WriteLine("Worker closing gracefully");
		}

		public void WakeUp()
		{
			if (LongSleep)
			{
				Thread.Priority = ThreadPriority.Highest;
				SleepTime = 0;
				LongSleep = false;
				LastTask = DateTime.Now;
			}
		}

		public void Stop()
		{
			Stopping = true;
			Thread.Priority = ThreadPriority.Highest;
			// Waits up to 5 seconds for the loop to see Stopping and exit.
			if (!Thread.Join(5000))
			{
				Stopped = true;
				Debugger.WriteLine("Worker was forcibly put to sleep");
			}
		}

		public void Kill()
		{
			Stopping = true;
		}
	}
}
