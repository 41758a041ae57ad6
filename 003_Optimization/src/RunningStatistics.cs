namespace Optimization
{
	/// <summary>
	/// This class provides methods to collect runtime statistics </summary>
	internal class RunningStatistics
	{
		/// <summary>
		/// Number of observations </summary>
		internal int Count;
		/// <summary>
		/// Sum of the weights </summary>
		internal double WeightSum;
		/// <summary>
		/// Sum of the squares of the weights </summary>
		internal double WeightSquareSum;
		/// <summary>
		/// Running mean </summary>
		internal double Mean;
		/// <summary>
		/// Intermediate value for variance/deviation </summary>
		internal double SumSquaredDeviations;

		/// <summary>
		/// Add a new observation </summary>
		/// <param name="x"> New value. </param>
		internal virtual void Add(double x)
		{
			Add(x, 1.0);
		}

		/// <summary>
		/// Add a new observation </summary>
		/// <param name="x"> New value. </param>
		/// <param name="w"> Weight </param>
		internal virtual void Add(double x, double w)
		{
			Count++;
			WeightSum += w;
			WeightSquareSum += w * w;
			// Weighted running-mean update. For example, mean 2 with weight sum 1, then add x = 5
			// with w = 2: weight sum 3, mean 2 + 3*2/3 = 4.
			double meanDifferential = (x - Mean) * w / WeightSum;
			double newMean = Mean + meanDifferential;
			// Using deviations from both the old and new mean avoids the cancellation of summing
			// raw squares. In the example above, the increment is 2*(5-4)*(5-2) = 6.
			double dSquaredIncrement = w * (x - newMean) * (x - Mean);
			double newM2 = SumSquaredDeviations + dSquaredIncrement;
			Mean = newMean;
			SumSquaredDeviations = newM2;
		}

		/// <summary>
		/// Get the number of observations </summary>
		/// <returns> The number of observations </returns>
		internal virtual double GetCount()
		{
			// Stored as an int, returned as a double.
			return Count;
		}

		/// <summary>
		/// Return the mean </summary>
		/// <returns> The mean of the observations. </returns>
		internal virtual double GetMean()
		{
			return Mean;
		}

		/// <summary>
		/// Get the variance of the observations (population variance) </summary>
		/// <returns> The population variance </returns>
		internal virtual double GetPopulationVariance()
		{
			// With no observations this is 0/0, which gives NaN.
			return (SumSquaredDeviations) / WeightSum;
		}

		/// <summary>
		/// Returns the standard variance of the observations (sample variance) </summary>
		/// <returns> The sample variance </returns>
		internal virtual double GetSampleVariance()
		{
			// The denominator counts weights as frequencies. A single observation of weight 1
			// gives 0/0, which is NaN.
			return (SumSquaredDeviations) / (WeightSum - 1);
		}

		/// <summary>
		/// Get the variance of the observations using reliability weights </summary>
		/// <returns> The weighted variance </returns>
		internal virtual double GetEffectiveVariance()
		{
			// Reliability weights
			return (SumSquaredDeviations) / (WeightSum - WeightSquareSum / WeightSum);
		}
	}
}
