/*
 * Computes the straight-line distance between two equal-length vectors as the square root of their
 * summed squared component differences, and reports no per-component weights.
 */
using com.qualavan.optquest;
using System;

namespace Optimization
{
	internal class EuclideanDistance : IDistanceMetric
	{
		public virtual double getDistance(double[] v1, double[] v2)
		{
			// Vectors of different lengths are rejected rather than compared over the shorter
			// length.
			if (v1.Length != v2.Length)
			{
				throw new COptQuestException(-10000, "Parameter v1 and v2 need to be the same length");
			}
			double distance = 0;
			for (int i = 0; i < v1.Length; i++)
			{
				double diff = v1[i] - v2[i];
				distance += diff * diff;
			}

			return Math.Sqrt(Math.Max(0, distance));
		}

		public virtual double[] getWeights()
		{
			return null;
		}
	}
}
