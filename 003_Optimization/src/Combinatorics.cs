namespace Optimization
{
	/// <summary>
	/// Counting helpers of the enumeration search.
	/// </summary>
	internal class Combinatorics
	{
		internal static int ArrayMax(int[] values)
		{
			int max = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > max)
				{
					max = values[i];
				}
			}
			return max;
		}

		internal static double ArraySum(double[] values)
		{
			return Statistics.Sum(values);
		}
	}
}
