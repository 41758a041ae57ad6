/*
 * Plain holder for a statistic code, its numeric parameter and a measure code, the same values
 * ObjectiveEvaluator.ComputeStatistic takes. It does no validation.
 */
namespace Optimization
{
	internal class StatisticSpec
	{
		private int statistic;
		private double statisticValue;
		private int measure;

		internal StatisticSpec(int statistic, double statisticValue)
		{
			// The measure stays 0 until SetMeasure is called, and ComputeStatistic rejects 0.
			this.statistic = statistic;
			this.statisticValue = statisticValue;
		}

		internal StatisticSpec()
		{
		}

		internal virtual void SetMeasure(int measure)
		{
			this.measure = measure;
		}

		internal virtual int GetMeasure()
		{
			return measure;
		}

		internal virtual int GetStatistic()
		{
			return statistic;
		}

		internal virtual void SetStatistic(int statistic)
		{
			this.statistic = statistic;
		}

		internal virtual double GetStatisticValue()
		{
			return statisticValue;
		}

		internal virtual void SetStatisticValue(double statisticValue)
		{
			this.statisticValue = statisticValue;
		}
	}
}
