/*
 * Maps an integer statistic code and an optional numeric parameter to one aggregate over a list of
 * replication values, dispatching to Statistics helpers. Instances store the code and parameter,
 * and ComputeInto reads a SolutionReplications' values and writes the result back as its solution
 * value. Codes 5, 7 and 9 to 13, and any unknown code, are reported unsupported and compute to -1.
 */
namespace Optimization
{
	internal class Statistic
	{

		private int statisticKind;

		private double statisticParameter;

		internal static bool IsSupportedStatistic(int statistic)
		{
			switch (statistic)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 6:
				case 8:
				case 14:
				case 15:
				case 16:
					return true;

				case 5:
				case 7:
				case 9:
				case 10:
				case 11:
				case 12:
				case 13:
					return false;

				default:
					return false;
			}
		}

		/// <summary>
		/// Only code 3, whose parameter is passed to Statistics.Percentile, is restricted, to the
		/// closed range 0 to 1; for example 0.95 passes and 1.2 fails.
		/// </summary>
		internal static bool IsValidStatisticValue(int statistic, double statValue)
		{
			if (statistic == 3)
			{
				if (statValue < 0 || statValue > 1)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Defaults to code 0 with parameter 0.
		/// </summary>
		internal Statistic() : this(0, 0D)
		{
		}

		internal Statistic(int statistic) : this(statistic, 0D)
		{
		}

		internal Statistic(int statistic, double statisticValue)
		{
			statisticKind = statistic;
			statisticParameter = statisticValue;
		}

		internal virtual int GetStatistic()
		{
			return statisticKind;
		}

		internal virtual double GetStatisticValue()
		{
			return statisticParameter;
		}

		internal virtual double Compute(System.Collections.Generic.IList<double> values)
		{
			return Compute(statisticKind, statisticParameter, values);
		}

		internal virtual void ComputeInto(SolutionReplications theValues)
		{
			// Code 0 leaves the solution value unchanged, although the static Compute would treat
			// it like code 1, the mean.
			if (statisticKind == 0)
			{
				return;
			}
			double solutionValue = Compute(statisticKind, statisticParameter, theValues.GetReplicationValues());
			theValues.SetSolutionValue(solutionValue);
		}

		internal static double Compute(int statistic, double statValue, System.Collections.Generic.IList<double> values)
		{
			// A single value is returned as it stands for most codes, but codes 4, 6 and 8 still
			// go to their helpers; for example [7.0] with code 2 gives 7.0.
			if (values.Count == 1 && statistic != 4 && statistic != 6 && statistic != 8)
			{
				return values[0];
			}

			// The helpers take double[], so the list is copied into an array first.
			double[] xs = new double[values.Count];
			for (int i = 0; i < xs.Length; i++)
			{
				xs[i] = values[i];
			}
			switch (statistic)
			{
				case 0:
				case 1:
					return Statistics.Mean(xs);

				case 2:
					return Statistics.Median(xs);

				case 3:
					return Statistics.Percentile(xs, statValue);

				case 4:
					return Statistics.StandardDeviation(xs);

				case 6:
					return Statistics.Variance(xs);

				case 8:
					return Statistics.CoefficientOfVariation(xs);

				case 14:
					return Statistics.Min(xs);

				case 15:
					return Statistics.Max(xs);

				case 16:
					return Statistics.Sum(xs);

				case 5:
				case 7:
				case 9:
				case 10:
				case 11:
				case 12:
				case 13:
					// -1 is the result for a code that has no helper.
					return -1;

				default:
					return -1;
			}
		}
	}

}
