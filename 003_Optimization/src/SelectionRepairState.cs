namespace Optimization
{
	/// <summary>
	/// Working arrays of the pick-n and selection repairs of a solution, kept for the run.
	/// </summary>
	internal class SelectionRepairState
	{
		/// <summary>
		/// variable indices, sorted by value </summary>
		internal int[] sortedIndices;
		/// <summary>
		/// whether each variable is zero-one </summary>
		internal bool[] zeroOneVariables;
		/// <summary>
		/// whether each variable was set to one by the current repair </summary>
		internal bool[] setToOne;
		/// <summary>
		/// per variable, the candidate sets of its selection constraints </summary>
		internal int[][][] selectionCandidates;
		/// <summary>
		/// seed of the next tie-breaking permutation </summary>
		internal int seed;
	}
}
