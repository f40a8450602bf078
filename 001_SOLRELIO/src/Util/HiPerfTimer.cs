using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace SOLRELIO.Util
{
	///<summary>
	///This class acts as an high performance timer for scan cycles
	///</summary>
	public class HiPerfTimer
	{
		#region Performance counter
		// The counter is Stopwatch's: kernel32 is not there under Mono.
		private static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = System.Diagnostics.Stopwatch.GetTimestamp(); return true; }
		private static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = System.Diagnostics.Stopwatch.Frequency; return true; }
		#endregion

		#region Constructor
		/**
		 * Constructor.
		 */
		public HiPerfTimer()
		{
			_StartTime = 0;
			if (!QueryPerformanceFrequency(out _Frequency))
				throw new Win32Exception();
		}
		#endregion

		/// <summary>
		/// Start the timer.
		/// </summary>
		public void Start()
		{
			// Sleep(0) yields the rest of the time slice before the start count is taken.
			Thread.Sleep(0);
			QueryPerformanceCounter(out _StartTime);
			_TimerSet = true;
		}

		/// <summary>
		/// Stop the timer.
		/// </summary>
		public void Stop()
		{
			// A timer that is stopped, or never started, reports as expired.
			_TimerSet = false;
		}

		/// <summary>
		/// Start the timer.
		/// </summary>
		/// <param name="milliSeconds">Duration in MilliSeconds.</param>
		public void Start(int milliSeconds)
		{
			QueryPerformanceCounter(out _StartTime);
			// The duration in ms is turned into counter ticks. With a 10,000,000 Hz counter, 50 ms
			// gives 500,000 ticks.
			_ExpiryTime = _StartTime + (_Frequency * milliSeconds) / 1000;
			_TimerSet = true;
		}

		/// <summary>
		/// Check for the expiry of the timer.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				long curTime;
				if (!_TimerSet)
					return (true);
				QueryPerformanceCounter(out curTime);
				if (_ExpiryTime <= curTime)
					return (true);
				else
					return (false);
			}
		}
		private long _StartTime;
		private long _ExpiryTime;
		private long _Frequency;
		private bool _TimerSet;

	}


}
