/*
 * Times update and draw passes with static stopwatches shared by all instances. Each instance
 * keeps smoothed millisecond averages plus counts of updates and draws per second; each Start call
 * must precede its matching End call.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace DeRail_2D.Components
{
	public class PerformanceTracker
	{
		public static Stopwatch UpdateWatch = new Stopwatch();
		public static Stopwatch DrawWatch = new Stopwatch();
		public static Stopwatch CollisionWatch = new Stopwatch();
		public static Stopwatch NodeUpdateWatch = new Stopwatch();
		public static int CollisionChecks = 0;
		public static float CollisionCheck = 0;
		public static int NodeUpdates = 0;
		public static float NodeUpdate = 0;
		public static int DrawnParticles = 0;
		public static int ParticleDrawCalls = 0;
		public static int FailedNodeBirths = 0;

		public int FPS { get; protected set; }
		public int UPS { get; protected set; }
		public uint CurrentFrame { get; protected set; }
		public float AverageUpdate { get; protected set; }
		public float AverageDraw { get; protected set; }
		private double Time = 0;
		private int Updates = 0;
		private int Draws = 0;

		public void UpdateStart()
		{
			UpdateWatch.Reset();
			UpdateWatch.Start();
		}

		public void UpdateEnd(GameTime gameTime)
		{
			UpdateWatch.Stop();
			// Ticks divided by Frequency, times 1000, gives milliseconds. Lerping by 0.5 keeps
			// half the old average, so 4 ms followed by 8 ms yields 6 ms.
			AverageUpdate = MathHelper.Lerp(AverageUpdate, 1000f * (float)UpdateWatch.ElapsedTicks / (float)Stopwatch.Frequency, 0.5f);
			Time += gameTime.ElapsedGameTime.TotalSeconds;
			// Once more than a second of game time has built up, that window's counts are
			// published and reset. This check runs only in UpdateEnd.
			if (Time > 1f)
			{
				FPS = Draws;
				UPS = Updates;
				Draws = 0;
				Updates = 0;
				Time = 0;
			}
			Updates++;
		}

		public void DrawStart()
		{
			DrawWatch.Reset();
			DrawWatch.Start();
		}

		public void DrawEnd()
		{
			// DrawWatch is still running here, so the reading covers the time since DrawStart.
			AverageDraw = MathHelper.Lerp(AverageDraw, 1000f * (float)DrawWatch.ElapsedTicks / (float)Stopwatch.Frequency, 0.5f);
			Draws++;
			CurrentFrame++;
		}
	}

}
