using System;

namespace Optimization
{

	/// <summary>
	/// This class provides timing utilities during the optimization.
	/// It keeps track of how much time the tool has been running for so far.
	/// </summary>
	internal class ElapsedTimer
	{
		/// <summary>
		/// The last time the clock was started. </summary>

		private DateTime startTime;
		/// <summary>
		/// Whether the clock is currently paused. </summary>
		private bool paused;
		/// <summary>
		/// The last time the clock was paused. </summary>
		private DateTime pauseTime;

		/// <summary>
		/// A constructor. </summary>
		internal ElapsedTimer()
		{
			startTime = System.DateTime.Now;
		}


		/// <summary>
		/// Reset the clock. </summary>

		internal void Reset()
		{
			startTime = System.DateTime.Now;
			paused = false;
		}


		/// <summary>
		/// Pause the clock. </summary>
		internal void Pause()
		{
			pauseTime = System.DateTime.Now;
			paused = true;
		}


		/// <summary>
		/// Resume the clock without resetting it. </summary>
		internal void Resume()
		{
			// Moving the start forward by the length of the pause leaves the paused interval out
			// of the total. For example, start at 0 s, pause at 10 s and resume at 15 s: the start
			// becomes 5 s, so the reading at 20 s is 15 s.
			startTime += System.DateTime.Now - pauseTime;
			paused = false;
		}

		/// <summary>
		/// Query elapsed time in seconds. </summary>
		/// <returns> Number of seconds that have elapsed </returns>
		internal int GetElapsedSeconds()
		{
			TimeSpan elapsed;
			if (!paused)
			{
				elapsed = System.DateTime.Now - startTime;
			}
			else
			{
				// While paused, the reading stays at the value it had at the moment of the pause.
				elapsed = pauseTime - startTime;
			}
			// The cast truncates toward zero, so 2.9 s reads as 2.
			return (int) elapsed.TotalSeconds;
		}


		/// <summary>
		/// Query elapsed time in milliseconds. </summary>
		/// <returns> Number of milliseconds that have elapsed </returns>
		internal long GetElapsedMilliseconds()
		{
			return (int) ((paused ? pauseTime : System.DateTime.Now) - startTime).TotalMilliseconds;
		}
	}
}
