/*
 * Maps a value to its fraction of a range, e.g. 15 in 10..30 gives 0.25; an empty or inverted
 * range gives 0.5, and results aren't clamped.
 */
using System.Runtime.CompilerServices;
using com;
using com.qualavan.optquest;
using System.Timers;



namespace Optimization
{
	internal class RangeNormalizer
	{
		public static double Normalize(double value, double minValue, double maxValue)
		{
			double valueDif = value - minValue;
			double scaleFactor = maxValue - minValue;
			if (scaleFactor <= 0)
			{
				return 0.5;
			}
			valueDif /= scaleFactor;
			return valueDif;
		}

	}
}
