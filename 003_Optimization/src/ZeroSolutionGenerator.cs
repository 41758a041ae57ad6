namespace Optimization
{
	/// <summary>
	/// This class allows for evaluation of a zero solution, where all variables
	/// are set to zero.
	/// </summary>
	internal class ZeroSolutionGenerator : SolutionGenerator
	{

		/// <summary>
		/// Constructor. </summary>
		/// <param name="def"> Optimization definition </param>
		/// <param name="varPrecision"> Precision to use for floating point variables. </param>
		internal ZeroSolutionGenerator(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{

		}

		/// <summary>
		/// Should this solver be called? </summary>
		/// <returns> true if the solver should be called; false otherwise </returns>
		protected internal override bool IsEnabled()
		{
			return true;
		}

		/// <summary>
		/// If it is determined that this solver should be used, this method will be called once to
		/// allow the solver to do any preliminary work that it needs to do. </summary>
		public override void Generate()
		{
			if (!IsEnabled())
			{
				return;
			}

			Solution s;
			SolutionInfo si = null;
			s = new Solution(definition);
			foreach (com.qualavan.optquest.COptQuestVariable var in variables)
			{
				// Every listed variable is set to 0.0 without looking at its bounds.
				s.setVariableValue(var, 0.0);
			}
			si = new SolutionInfo(SolutionInfo.Zero, definition.CurrentIteration, solutionPool.GetSolutions());
			s.setSolutionInfo(si);

			// After the zeros are set, the permutation part is reassigned in ascending order, and
			// the info records OneToN as the partial algorithm.
			if (problemVariables.HasPermutationVariables())
			{
				si.SetPartialAlgorithm(SolutionInfo.OneToN);
				SolutionOperators.AssignAscending(definition, s);
			}

			// TryAddSolution decides whether the zero solution is queued.
			TryAddSolution(s);
		}
	}

}
