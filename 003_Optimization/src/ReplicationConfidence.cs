using System;
using System.Collections.Generic;
using System.Globalization;

namespace Optimization
{
	/// <summary>
	/// Replication confidence of an objective or a requirement: the replications of a solution
	/// are enough when the Student t confidence interval of their mean lies within the error
	/// percent of the mean.
	/// </summary>
	internal class ReplicationConfidence
	{
		/// <summary>
		/// ConfidenceOnly (type 1): replicate until the confidence is met; ConfidenceOrWorseThanBest (type 2): also stop a
		/// solution that is worse than the best by more than its confidence width </summary>
		internal enum ConfidenceType
		{
			ConfidenceOnly,
			ConfidenceOrWorseThanBest
		}

		/// <summary>
		/// the confidence of the level codes 1 to 6 </summary>
		private static readonly double[] confidences = { 0.80, 0.90, 0.95, 0.98, 0.99, 0.999 };

		private ConfidenceType type;
		private int typeCode;
		private int level;
		private double confidence;
		private double errorPercent;

		internal ReplicationConfidence(int type, int level, double errorPercent)
		{
			this.type = (type == 2) ? ConfidenceType.ConfidenceOrWorseThanBest : ConfidenceType.ConfidenceOnly;
			this.typeCode = type;
			this.level = level;
			this.confidence = confidences[level - 1];
			this.errorPercent = errorPercent;
		}

		/// <summary>
		/// The settings as the problem log writes them. </summary>
		internal virtual string toXML()
		{
			return XmlHelper.OpenTag(XmlTags.ConfidenceSettings)
				+ XmlHelper.ElementWithValue(XmlTags.ConfidenceType, Convert.ToString(typeCode))
				+ XmlHelper.ElementWithValue(XmlTags.ConfidenceLevel, Convert.ToString(level))
				+ XmlHelper.ElementWithValue(XmlTags.ConfidenceErrorPercent, Convert.ToString(errorPercent, CultureInfo.InvariantCulture))
				+ XmlHelper.CloseTag(XmlTags.ConfidenceSettings);
		}

		internal virtual ConfidenceType getConfidenceType()
		{
			return type;
		}

		/// <summary>
		/// Whether the confidence of the values is met. </summary>
		internal virtual bool metConfidence(IList<double> values)
		{
			RunningStatistics stats = Collect(values);
			return HalfWidth(stats) <= errorPercent / 100 * Math.Abs(stats.GetMean());
		}

		/// <summary>
		/// The confidence width (half width of the interval) of the values; infinite below two values. </summary>
		internal virtual double getConfidenceWidth(IList<double> values)
		{
			return HalfWidth(Collect(values));
		}

		private static RunningStatistics Collect(IList<double> values)
		{
			RunningStatistics stats = new RunningStatistics();
			foreach (double value in values)
			{
				stats.Add(value);
			}
			return stats;
		}

		private double HalfWidth(RunningStatistics stats)
		{
			if (stats.Count < 2)
			{
				return double.PositiveInfinity;
			}
			return StudentT(stats.Count - 1) * Math.Sqrt(stats.GetSampleVariance() / stats.Count);
		}

		/// <summary>
		/// The t with P(|T| &lt; t) = confidence, by bisection on the angle atan(t / sqrt(df)). </summary>
		private double StudentT(int df)
		{
			double low = 0;
			double high = Math.PI / 2;
			for (int i = 0; i < 60; i++)
			{
				double mid = (low + high) / 2;
				if (TwoSided(mid, df) < confidence)
				{
					low = mid;
				}
				else
				{
					high = mid;
				}
			}
			return Math.Sqrt(df) * Math.Tan((low + high) / 2);
		}

		/// <summary>
		/// P(|T| &lt; sqrt(df) tan(theta)) for Student's t with df degrees of freedom
		/// (Abramowitz and Stegun 26.7.3 and 26.7.4). </summary>
		private static double TwoSided(double theta, int df)
		{
			double c2 = Math.Cos(theta) * Math.Cos(theta);
			double sum = 0;
			if (df % 2 == 0)
			{
				double term = 1;
				for (int k = 2; k <= df; k += 2)
				{
					sum += term;
					term *= c2 * (k - 1) / k;
				}
				return Math.Sin(theta) * sum;
			}
			double oddTerm = Math.Cos(theta);
			for (int k = 3; k <= df; k += 2)
			{
				sum += oddTerm;
				oddTerm *= c2 * (k - 1) / k;
			}
			return 2 / Math.PI * (theta + Math.Sin(theta) * sum);
		}
	}
}
