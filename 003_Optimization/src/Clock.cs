using System;

namespace Optimization
{
	/// <summary>
	/// Wall clock time in milliseconds, for measuring the time spent in the steps of a search.
	/// </summary>
	internal class Clock
	{
		internal static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}
