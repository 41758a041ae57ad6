/*
 * Holds per-solution multi-objective numbers: one value and one weight per objective plus summary
 * scores, with Phase starting at -999 and FrontierSize at -1.
 */
using System.Runtime.CompilerServices;
using com;
using com.qualavan.optquest;
using System.Timers;



namespace Optimization
{
	internal class MultiObjectiveComponents
	{
		internal double ResidualSum = 0;
		internal double WeightedResidualSum = 0;

		internal double MinimumRatio = 0;

		internal double WeightedSum = 0;
		internal double DistanceToFrontier = 0;

		internal double[] ObjectiveValues;
		internal double[] ObjectiveWeights;

		internal int Phase = -999;

		internal int FrontierSize = - 1;

		internal MultiObjectiveComponents(int numObj)
		{
			ObjectiveValues = new double[numObj];
			ObjectiveWeights = new double[numObj];
		}

		/// <summary>
		/// Returns 0 when there are no objectives.
		/// </summary>
		internal virtual double SumWeights()
		{
			double value = 0;
			for (int i = 0; i < ObjectiveWeights.Length; i++)
			{
				value += ObjectiveWeights[i];
			}
			return value;
		}
	}

}
