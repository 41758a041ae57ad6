using System.Runtime.CompilerServices;
using com;
using com.qualavan.optquest;
using System.Timers;



namespace Optimization
{
	internal class ObjectiveBounds
	{
		internal double ScaleFactor = 0;
		internal double OffsetValue = 0;

		internal double MinimumValue = 0;

		internal double MaximumValue = 0;
		internal double Spread = 0;

		internal double[] ObjectiveValues;
		internal double[] ObjectiveWeights;

		internal int IterationMarker = -999;

		internal int BestIndex = - 1;

		internal ObjectiveBounds(int numObj)
		{
			ObjectiveValues = new double[numObj];
			ObjectiveWeights = new double[numObj];
		}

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
