/*
 * Produces points in the unit cube by additive recurrence: each coordinate advances by a fixed
 * increment modulo 1. The increments are powers of the inverse of a ratio found by fixed-point
 * iteration.
 */
using System;

namespace Optimization
{
	using com.qualavan.optquest;

	internal class RecurrenceSequence : RandomGenerator
	{
		private int dimension;
		private double[] increments;
		private double[] current;

		public RecurrenceSequence(int ndim)
		{
			dimension = ndim;
			double ratio = 2.0;
			// Iterates x ← (1+x)^(1/(d+1)). For d = 1 this tends to the golden ratio.
			for (int i = 0; i < 100; i++)
			{
				ratio = System.Math.Pow(1.0 + ratio, 1.0 / (dimension + 1));
			}
			ratio = 1.0 / ratio;

			increments = new double[dimension];
			current = new double[dimension];
			for (int i = 0; i < dimension; i++)
			{
				increments[i] = System.Math.Pow(ratio, i + 1) % 1.0;
				// Starts each coordinate at 0.5 minus its increment, so the first point is 0.5 in
				// every coordinate.
				current[i] = 0.5 - increments[i];
			}

		}
		public virtual double[] NextPoint()
		{
			for (int i = 0; i < dimension; i++)
			{
				current[i] = (current[i] + increments[i]) % 1.0;
			}
			// Returns a copy, so earlier points survive later calls.
			return (double[])current.Clone();
		}

		public virtual double[][] NextPoint(int m)
		{
			double[][] res = new double[m][];
			for (int i = 0; i < m; i++)
			{
				res[i] = NextPoint();
			}
			return res;
		}

	}

}
