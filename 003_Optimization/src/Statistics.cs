using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Optimization
{
	/// <summary>
	/// Descriptive statistics over arrays of samples.
	/// </summary>
	internal class Statistics
	{
		/// <summary>
		/// sum of input
		/// </summary>
		/// <param name="values">array of double</param>
		/// <returns>sum</returns>
		internal static double Sum(double[] values)
		{
			// An empty array gives 0.
			double sum = 0.0;
			foreach(double value in values)
			{
				sum += value;
			}
			return sum;
		}

		/// <summary>
		/// Arithmetic mean.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double Mean(double[] input, int begIndex, int endIndex)
		{
			// Only an empty array is caught. The range itself must hold at least one sample,
			// because samples is the divisor.
			double sum = 0.0;
			if(input.Length == 0)
			{
				return 0.0;
			}
			int samples = endIndex - begIndex + 1;
			for(int i = begIndex; i <= endIndex; ++i)
			{
				sum += input[i];
			}
			return (sum/samples);
		}

		internal static double Mean(double[] input)
		{
			return Mean(input, 0, input.Length - 1);
		}

		/// <summary>
		/// find the median, the result lies between the samples.
		/// see : Numerical Recipies in C - Press et. al. - 1992.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double Median(double[] input, int begIndex, int endIndex)
		{
			return Percentile(input, begIndex, endIndex, 0.5);
		}

		internal static double Median(double[] input)
		{
			return Percentile(input, 0.5);
		}

		internal static double Percentile(double[] input, int begIndex, int endIndex, double percent)
		{
			// most of the best algorithms require sap = drawn samples as inputs, so 
			// we are going to do all analysis on a PRIVATE (internal) copy of the drawn samples
			// copy the input and sort it ascending
			List<double> sorted = new List<double>(endIndex - begIndex + 1);
			for(int index = begIndex; index <= endIndex; ++index)
			{
				sorted.Add(Convert.ToDouble(input[index]));
			}
			sorted.Sort();
			int count = sorted.Count;
	
			// find the interpolation index (1-based)
			double dIndex = (endIndex - begIndex + 1 - 1)*percent + 1.0;
			// For positive dIndex, rounding dIndex - 0.5 away from zero gives its floor.
			int lowerIndex = (int) (Math.Round(dIndex - 0.5, MidpointRounding.AwayFromZero));
			double interWeight = dIndex - lowerIndex; // 0 LE to < 1
			int upperIndex = lowerIndex + 1;
			// Both ends are clamped. A percent outside 0..1 therefore returns the smallest or
			// largest sample.
			if(lowerIndex < 1)
			{
				lowerIndex = 1;
			}
			if(lowerIndex > count)
			{
				lowerIndex = count;
			}
			if(upperIndex < 1)
			{
				upperIndex = 1;
			}
			if(upperIndex > count)
			{
				upperIndex = count;
			}
	
			double lowerValue = sorted[lowerIndex - 1];
			double upperValue = sorted[upperIndex - 1];
	
			// return the interpolation
			return((1.0 - interWeight)*lowerValue + interWeight*upperValue);
		}

		internal static double Percentile(double[] input, double percent)
		{
			return Percentile(input, 0, input.Length - 1, percent);
		}

		/// <summary>
		/// The fraction of the inputs that are at target or better.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="target"></param>
		/// <param name="maximize"></param>
		/// <returns></returns>
		internal static double FractionMeetingTarget(double[] input, int begIndex, int endIndex, double target, bool maximize)
		{
			// A value equal to the target counts as meeting it in either direction. An empty or
			// reversed range gives 0.
			int countBetter = 0;
			int total = endIndex - begIndex + 1;
			if(total <= 0)
			{
				return 0.0;
			}
			for(int i = begIndex; i <= endIndex; ++i)
			{
				if(maximize)
				{
					if(input[i] >= target)
					{
						countBetter++;
					}
				}
				else
				{
					if(input[i] <= target)
					{
						countBetter++;
					}
				}
			}
			return ((double) countBetter)/((double) total);
		}

		internal static double FractionMeetingTarget(double[] input, double target, bool maximize)
		{
			return FractionMeetingTarget(input, 0, input.Length - 1, target, maximize);
		}

		/// <summary>
		/// The probability that you are at target or better.
		/// In this case larger inputs are better by definition.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		internal static double FractionAtOrAbove(double[] input, int begIndex, int endIndex, double target)
		{
			int countBetter = 0;
			int total = endIndex - begIndex + 1;
			if(total <= 0)
			{
				return 0.0;
			}
			for(int i = begIndex; i <= endIndex; ++i)
			{
				if(input[i] >= target)
				{
					countBetter++;
				}
			}
			return ((double) countBetter)/((double) total);
		}

		internal static double FractionAtOrAbove(double[] input, double target)
		{
			return FractionAtOrAbove(input, 0, input.Length - 1, target);
		}

		/// <summary>
		/// The probability that you are at target or better.
		/// In this case smaller inputs are better by definition.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		internal static double FractionAtOrBelow(double[] input, int begIndex, int endIndex, double target)
		{
			int countBetter = 0;
			int total = endIndex - begIndex + 1;
			if(total <= 0)
			{
				return 0.0;
			}
			for(int i = begIndex; i <= endIndex; ++i)
			{
				if(input[i] <= target)
				{
					countBetter++;
				}
			}
			return ((double) countBetter)/((double) total);
		}

		internal static double FractionAtOrBelow(double[] input, double target)
		{
			return FractionAtOrBelow(input, 0, input.Length - 1, target);
		}

		/// <summary>
		/// Finds the normal (i.e. not biased) standard deviation.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double StandardDeviation(double[] input, int begIndex, int endIndex)
		{
			// Uses the n-1 variance, so 0 or 1 samples give 0.
			return Math.Sqrt(Variance(input, begIndex, endIndex));
		}

		internal static double StandardDeviation(double[] input)
		{
			return StandardDeviation(input, 0, input.Length - 1);
		}

		internal static double StandardDeviationAboutMean(double[] input, double mean)
		{
			// Abs keeps a slightly negative rounded variance from turning into NaN under Sqrt.
			return Math.Sqrt(Math.Abs(VarianceAboutMean(input, mean)));
		}

		/// <summary>
		/// Variance=((sigama(x*x)-(sigma(x)*sigma(x))/samples)/(samples-1)
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double Variance(double[] input, int begIndex, int endIndex)
		{
			// One-pass sample variance with an n-1 divisor. For 1,2,3: sum of squares 14, sum 6,
			// (14 - 36/3)/2 = 1. Ranges of 0 or 1 samples give 0.
			double sigmaxx = 0.0;
			double sigmax = 0.0;
			int size;
			double variance;
			
			size = endIndex - begIndex + 1;
			if(size <= 1)
			{
				return 0.0;
			}
			// Sigma(x*x)
			for(int i = begIndex; i <= endIndex; ++i)
			{
				sigmaxx += input[i]*input[i];
				sigmax += input[i];
			}
			double sigmaxSquared = sigmax*sigmax/size;
			variance = (sigmaxx - sigmaxSquared)/(size - 1);
			
			return variance;
		}

		internal static double Variance(double[] input)
		{
			return Variance(input, 0, input.Length - 1);
		}

		/// <summary>
		/// Variance of the whole array; the mean is computed from the samples.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double VarianceAboutMean(double[] input, double mean)
		{
			int size = input.Length;
			double variance;
			double sigmaxSquared;
			double sigmaxx = 0.0;
			double sigmax = 0.0;

			// Sigma(x*x)
			for(int i = 0; i < size; ++i)
			{
				sigmaxx += input[i]*input[i];
				sigmax += input[i];
			}
			if(size <= 1)
			{
				return 0.0;
			}
			sigmaxSquared = sigmax*sigmax/size;
			variance = sigmaxx - sigmaxSquared;
			// size/(size*(size-1)) reduces to 1/(size-1), which is the same sample variance that
			// Variance returns.
			variance = size*variance/(size*(size - 1));
			
			return variance;
		}

		/// <summary>
		/// Below mean variance, normalized over all samples - 1.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerSemivariance(double[] input, int begIndex, int endIndex, double mean)
		{
			// Only samples below mean add to the sum, but the divisor is the full count minus 1.
			// For 1,2,3,6 with mean 3, the result is (4+1)/3, about 1.67.
			double sumOfSquares = 0;
			int size = endIndex - begIndex + 1;
			if(size <= 1)
			{
				return 0.0;
			}

			// calculate below mean partial deviations
			for(int i = begIndex; i <= endIndex; ++i)
			{
				// see if it is below mean
				if(input[i] < mean)
				{
					sumOfSquares = sumOfSquares + (mean - input[i])*(mean - input[i]);
				}
			}
			return sumOfSquares/(size - 1);
		}

		internal static double LowerSemivariance(double[] input, double mean)
		{
			return LowerSemivariance(input, 0, input.Length - 1, mean);
		}

		/// <summary>
		/// Below mean variance, normalized over the below mean samples - 1.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerPartialVariance(double[] input, int begIndex, int endIndex, double mean)
		{
			double sumOfSquares = 0;
			int size = endIndex - begIndex + 1;
			if(size <= 1)
			{
				return 0.0;
			}

			// calculate below mean partial deviations
			size = 0;
			for(int i = begIndex; i <= endIndex; ++i)
			{
				// see if it is below mean
				if(input[i] < mean)
				{
					sumOfSquares = sumOfSquares + (mean - input[i])*(mean - input[i]);
					++size;
				}
			}

			// convert to a below mean variance
			if(size <= 1)
			{
				return 0.0; // avoid divide by zero
			}
			return sumOfSquares/(size - 1);
		}

		internal static double LowerPartialVariance(double[] input, double mean)
		{
			return LowerPartialVariance(input, 0, input.Length - 1, mean);
		}

		/// <summary>
		/// Calculates below mean sigma
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerSemideviation(double[] input, int begIndex, int endIndex, double mean)
		{
			return Math.Sqrt(LowerSemivariance(input, begIndex, endIndex, mean));
		}

		internal static double LowerSemideviation(double[] input, double mean)
		{
			return LowerSemideviation(input, 0, input.Length - 1, mean);
		}

		/// <summary>
		/// Sample Sigma that normalizes over samples - 1 below mean
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerPartialDeviation(double[] input, int begIndex, int endIndex, double mean)
		{
			return Math.Sqrt(LowerPartialVariance(input, begIndex, endIndex, mean));
		}

		internal static double LowerPartialDeviation(double[] input, double mean)
		{
			return LowerPartialDeviation(input, 0, input.Length - 1, mean);
		}

		/// <summary>
		/// Returns the coefficient of variance
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double CoefficientOfVariation(double[] input, int begIndex, int endIndex)
		{
			double mean = Mean(input, begIndex, endIndex);
			// A mean near zero returns 0 instead of dividing by it. Otherwise the result takes the
			// sign of the mean.
			if(SearchEngine.IsNear(mean, 0.0))
			{
				return 0.0;
			}
			return StandardDeviation(input, begIndex, endIndex)/mean;
		}

		internal static double CoefficientOfVariation(double[] input)
		{
			return CoefficientOfVariation(input, 0, input.Length - 1);
		}

		/// <summary>
		/// Returns the coefficient of variance for below mean 
		/// statistics
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerSemideviationRatio(double[] input, int begIndex, int endIndex, double mean)
		{
			// A mean near zero returns 0. The divisor is the supplied mean, not one computed from
			// input.
			if(SearchEngine.IsNear(mean, 0.0))
			{
				return 0.0;
			}
			return LowerSemideviation(input, begIndex, endIndex, mean)/mean;
		}

		internal static double LowerSemideviationRatio(double[] input, double mean)
		{
			return LowerSemideviationRatio(input, 0, input.Length - 1, mean);
		}

		/// <summary>
		/// Coefficient of variation for below mean values.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <param name="mean"></param>
		/// <returns></returns>
		internal static double LowerPartialDeviationRatio(double[] input, int begIndex, int endIndex, double mean)
		{
			// A mean near zero returns 0. The divisor is the supplied mean.
			if(SearchEngine.IsNear(mean, 0.0))
			{
				return 0.0;
			}
			return LowerPartialDeviation(input, begIndex, endIndex, mean)/mean;
		}

		internal static double LowerPartialDeviationRatio(double[] input, double mean)
		{
			return LowerPartialDeviationRatio(input, 0, input.Length - 1, mean);
		}

		internal static double Min(double[] input)
		{
			return Min(input, 0, input.Length - 1);
		}

		/// <summary>
		/// grab the smallest input in the set
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double Min(double[] input, int begIndex, int endIndex)
		{
			// Only an empty array returns 0. A reversed range on a non-empty array returns
			// double.MaxValue.
			double smallest = double.MaxValue;
			if(input.Length == 0)
			{
				return 0.0;
			}
			for(int j = begIndex; j <= endIndex; ++j)
			{
				if(input[j] < smallest)
				{
					smallest = input[j];
				}
			}
			return smallest;
		}

		internal static double Max(double[] input)
		{
			return Max(input, 0, input.Length - 1);
		}

		/// <summary>
		/// grab the largest input in the set
		/// </summary>
		/// <param name="input"></param>
		/// <param name="begIndex"></param>
		/// <param name="endIndex"></param>
		/// <returns></returns>
		internal static double Max(double[] input, int begIndex, int endIndex)
		{
			// Only an empty array returns 0. A reversed range on a non-empty array returns
			// double.MinValue.
			double largest = double.MinValue;
			if(input.Length == 0)
			{
				return 0.0;
			}
			for(int j = begIndex; j <= endIndex; j++)
			{
				if(input[j] > largest)
				{
					largest = input[j];
				}
			}
			return largest;
		}
		
	}
}
