namespace Optimization
{
	/// <summary>
	/// Progress of the enumeration search, kept between its calls.
	/// </summary>
	internal class EnumerationState
	{
		/// <summary>
		/// whether every variable can be enumerated </summary>
		internal bool IsEnabled;
		internal bool IsInitialized;
		/// <summary>
		/// the pseudo random scan gave up </summary>
		internal bool ScanExhausted;
		/// <summary>
		/// the subsets of the current size are all done </summary>
		internal bool SubsetComplete = true;
		internal bool SubsetTooLarge;
		/// <summary>
		/// number of ones in the current subsets, -1 before the first </summary>
		internal int SubsetSize = -1;
		internal int[] SubsetIndices;
		/// <summary>
		/// possible values of each variable </summary>
		internal double[][] Values;
		/// <summary>
		/// index into Values of each variable at the current point </summary>
		internal int[] Indices;
	}
}
