namespace Optimization
{
	// used to store state in cyclical regression calls

	internal class RegressionState
	{
		 /// <summary>
		 /// Starting at -1 makes the first regression due once CurrentIteration reaches sampleSize.
		 /// </summary>
		 internal int lastRegressionIteration = -1;

	}

}
