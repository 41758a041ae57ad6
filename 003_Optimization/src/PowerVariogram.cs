/*
 * Models covariance between points as nugget plus alpha times distance raised to beta, with the
 * nugget argument squared before use. The fitting constructor sets alpha by a least-squares fit
 * through the origin. It regresses half the squared value difference of each pair, minus the
 * nugget, on distance^beta. When either sum is zero, alpha falls back to 1.
 */
using com.qualavan.optquest;
using System;

namespace Optimization
{
	internal class PowerVariogram : IVariogram
	{
		private double alpha;
		private double beta;
		private double nugget;
		private IDistanceMetric distance;

		internal PowerVariogram(double alphain, IDistanceMetric distin, double betain, double nuggetin)
		{
			alpha = alphain;
			beta = betain;
			nugget = nuggetin * nuggetin;
			distance = distin;
		}

		public PowerVariogram(double[][] xin, double[] yin, IDistanceMetric distin, double betain, double nuggetin)
		{
			if (xin.Length != yin.Length)
			{
				throw new COptQuestException(-10000, "Parameter x and y need to be the same length");
			}

			beta = betain;
			nugget = nuggetin * nuggetin;
			distance = distin;
			double num = 0;
			double denom = 0;

			for (int i = 0; i < xin.Length; i++)
			{
				for (int j = i + 1; j < xin.Length; j++)
				{
					double dist = distance.getDistance(xin[i], xin[j]);
					dist = Math.Pow(Math.Max(0, dist), beta);
					num = num + (dist * (0.5 * (yin[i] - yin[j]) * (yin[i] - yin[j]) - nugget));
					denom = denom + (dist * dist);
				}
			}

			// Example: one pair at distance 1 with values 2 and 4, beta 1.5 and nugget 0 gives num
			// 2, denom 1 and alpha 2.
			if ((num != 0) && (denom != 0))
			{
				alpha = num / denom;
			}
			else
			{
				alpha = 1;
			}
		}

		public virtual double GetCovariance(double[] v1, double[] v2)
		{
			return nugget + (alpha * Math.Pow(Math.Max(0, distance.getDistance(v1, v2)), beta));
		}
	}
}
