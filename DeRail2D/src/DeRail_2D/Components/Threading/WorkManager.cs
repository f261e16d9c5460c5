/*
 * Runs one shared work manager that queues WorkItem tasks for a fixed pool of WorkerThread
 * objects. Tasks go into a high-priority or a normal queue, each guarded by its own mutex. GetTask
 * hands out a high-priority item whenever one is queued, and otherwise the oldest normal item.
 * After each enqueue, AddTask wakes sleeping workers. The static WorkManagerMutex serialises
 * instance creation and every walk over the worker list. Stop waits until all workers report
 * stopped, while Kill does not wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DeRail_2D.Components.Debug;


namespace DeRail_2D.Components.Threading
{
    public class WorkManager
    {
        protected static Mutex WorkManagerMutex = new Mutex();
        public Mutex WorkItemsMutex = new Mutex();
        public Mutex HighPriorityMutex = new Mutex();

        static WorkManager instance { get; set; }

        /// <summary>
        /// Lazily creates the instance under WorkManagerMutex. The result of new is discarded
        /// because the constructor stores itself through the protected setter.
        /// </summary>
        public static WorkManager Instance { 
                                                get 
                                                { 
                                                    WorkManagerMutex.WaitOne();

                                                    if (instance == null)
                                                        new WorkManager();

                                                    WorkManagerMutex.ReleaseMutex();

                                                    return instance; 
                                                } 
                                                protected set 
                                                {
                                                    instance = value;
                                                }
                                            }

        public int HardwareThreads {get; protected set;}

        protected List<WorkerThread> Workers { get; set; }

        public Queue<WorkItem> WorkItems { get; set; }
        public Queue<WorkItem> HighPriority { get; set; }

        
        protected WorkManager()
        {
            if (instance != null)
                throw new Exception("WorkManager already has an instance.");

            WorkItems = new Queue<WorkItem>();
            HighPriority = new Queue<WorkItem>();

            AllocateThreads();

            // Assigned last, so the stored instance stays null until the queues and workers exist.
            Instance = this;
        }

        protected void AllocateThreads()
        {
            // The worker count is the processor count minus three, but at least one. For example,
            // 8 logical processors give 5 workers, and 2 or 4 give 1.
            HardwareThreads = Environment.ProcessorCount - 1;

            HardwareThreads -= 2; //reserve two for managing
            if (HardwareThreads < 1)
                HardwareThreads = 1;

            Workers = new List<WorkerThread>(HardwareThreads);

            for (int i = 0; i < HardwareThreads; i++)
            {
                Workers.Add(new WorkerThread(this));
            }
        }

        public static void NewTask(WorkItem task, bool priority)
        {
            Instance.AddTask(task, priority);
        }

        public void AddTask(WorkItem task, bool priority)
        {
            if (priority)
            {
                // Waits up to one second for the queue lock and throws instead of blocking
                // indefinitely.
                if (HighPriorityMutex.WaitOne(1000, false))
            {
                HighPriority.Enqueue(task);
                HighPriorityMutex.ReleaseMutex();
            }
            else throw new Exception("HighPriorityMutex is stuck");
            }
            else
            {
                if (WorkItemsMutex.WaitOne(1000, false))
            {
                WorkItems.Enqueue(task);
                WorkItemsMutex.ReleaseMutex();
            }
            else throw new Exception("WorkItemsMutex is stuck");
            }

            // The pending total caps how many workers are examined. With 2 tasks queued, only
            // Workers[0] and Workers[1] are checked and woken if sleeping.
            int tasks = Tasks;

            WorkManagerMutex.WaitOne();
            for (int i = 0; i < tasks && i < Workers.Count; i++)
            {
                if (Workers[i].Sleeping)
                {
                    Workers[i].WakeUp();
                }
            }
            WorkManagerMutex.ReleaseMutex();
        }

        public static void KillAll()
        {
            Instance.Kill();
        }

        /// <summary>
        /// Forwards Kill to each worker under WorkManagerMutex and returns without waiting for
        /// them, unlike Stop.
        /// </summary>
        public void Kill()
        {
            WorkManagerMutex.WaitOne();
            foreach (WorkerThread worker in Workers)
            {
                worker.Kill();
            }
            WorkManagerMutex.ReleaseMutex();
        }

        public static void StopAll()
        {
            Instance.Stop();
        }

        public void Stop()
        {
            WorkManagerMutex.WaitOne();
            foreach (WorkerThread worker in Workers)
            {
                // The mutex is released around each worker's Stop call, so that call runs without
                // WorkManagerMutex held, and is taken again before the loop continues.
                WorkManagerMutex.ReleaseMutex();
                worker.Stop();
                WorkManagerMutex.WaitOne();
            }

            WorkManagerMutex.ReleaseMutex();   
         
            bool stop = false;
            // Polls every 5 ms until every worker reports Stopped. The mutex is held only for each
            // check, so the loop never sleeps while holding it.
            while(!stop)
            {
                stop = true;
                WorkManagerMutex.WaitOne();
                foreach (WorkerThread worker in Workers)
                {
                    if (!worker.Stopped)
                    {
                        stop = false;
                        break;
                    }
                }
                WorkManagerMutex.ReleaseMutex();
                Thread.Sleep(5);
            }
            Debugger.WriteLine("All threads stopped");
        }

        /// <summary>
        /// Sum of both queue lengths, each read under its own mutex, one after the other.
        /// </summary>
        public static int Tasks
        {
            get
            {
                int t = 0;
                Instance.WorkItemsMutex.WaitOne();
                t = Instance.WorkItems.Count;
                Instance.WorkItemsMutex.ReleaseMutex();

                Instance.HighPriorityMutex.WaitOne();
                t += Instance.HighPriority.Count;
                Instance.HighPriorityMutex.ReleaseMutex();

                return t;
            }
        }

        /// <summary>
        /// Returns null when both queues are empty. Each queue is locked only while it is
        /// inspected.
        /// </summary>
        public WorkItem GetTask()
        {
            WorkItem item = null;

            HighPriorityMutex.WaitOne();
            if (HighPriority.Count > 0)
                item = HighPriority.Dequeue();
            HighPriorityMutex.ReleaseMutex();

            if (item == null)
            {
                WorkItemsMutex.WaitOne();
                if (WorkItems.Count > 0)
                    item = WorkItems.Dequeue();
                WorkItemsMutex.ReleaseMutex();
            }
            
            return item;
        }
    }
}
