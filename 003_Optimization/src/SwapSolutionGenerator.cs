namespace Optimization
{
	using COptQuestContinuousVariable = com.qualavan.optquest.COptQuestContinuousVariable;
	using COptQuestDiscreteVariable = com.qualavan.optquest.COptQuestDiscreteVariable;
	using COptQuestEnumerationVariable = com.qualavan.optquest.COptQuestEnumerationVariable;
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

	/// <summary>
	/// This class allows for evaluation of a trial solution that is an interchange
	/// of two variables of the best solution. This could be used
	/// to see how much impact each operand has on the optimality of the solution.
	/// </summary>
	internal class SwapSolutionGenerator : SolutionGenerator
	{

		/// <summary>
		/// Constructor. </summary>
		/// <param name="def"> Optimization definition </param>
		/// <param name="varPrecision"> Precision to use for floating point variables. </param>
		internal SwapSolutionGenerator(SearchEngine def, double varPrecision) : base(def, varPrecision)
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
			// IsEnabled is always true in this class, so the guard never returns early here.
			if (!IsEnabled())
			{
				return;
			}

			// call interchange method with best solution if avail.
			CreateSwappedSolution(historyPool.GetBestSolution());
		}

		/// <summary>
		/// Create a new solution by interchanging two decision variables of
		/// the best solution. </summary>
		/// <param name="s"> Best solution to be used for interchange </param>
		internal virtual void CreateSwappedSolution(Solution s)
		{
			// Without a best solution, nothing is generated.
			if (s == null)
			{
				return;
			}

			double firstUpperBound;
			double firstLowerBound;
			bool doInterchange;
			int listSize = variables.Count;

			/*
			 * If there are no permutation vars, evaluate starting soln.
			 */
			if (listSize == 0)
			{
				// With an empty variable list there is nothing to swap. A copy of the best is
				// given a permutation mutation instead, and only when permutation variables exist.
				if (problemVariables.HasPermutationVariables())
				{
					Solution ns = new Solution(definition);
					ns.copyValuesFrom(s);
					SolutionInfo si = new SolutionInfo(SolutionInfo.VariableSwap, definition.CurrentIteration, solutionPool.GetSolutions());
					si.SetPartialAlgorithm(SolutionInfo.SwapOrder);
					si.AddPathIteration(s.getIteration());
					ns.setSolutionInfo(si);
					SolutionOperators.MutatePermutation(definition, ns);
					TryAddSolution(ns);
				}
				return;
			}

			firstUpperBound = variables[0].GetUpperBound();
			firstLowerBound = variables[0].GetLowerBound();

			/* find minimum of min bounds and max of ubs. in addition,
			 * make sure that they are all of the same type
			 */

			doInterchange = true;

			foreach (COptQuestVariable var in variables)
			{
				// Any OrConstraintVariable in the list disables the swap.
				if (var is OrConstraintVariable)
				{
					doInterchange = false;
					break;
				}
				else
				{
					// Swapping is allowed only when every variable shares the first one's bounds
					// within IsNear. This keeps each swapped value inside its new variable's
					// range.
					if (SearchEngine.IsNear(var.GetLowerBound(), firstLowerBound) && SearchEngine.IsNear(var.GetUpperBound(), firstUpperBound))
					{
						// empty
					}
					else // different ranges allowed types
					{
						doInterchange = false;
						break;
					}
				}
			}
			// do the piece only if some interchange is possible
			if (doInterchange)
			{
				// select two variables to interchange
				COptQuestVariable tVar1, tVar2;
				int size = variables.Count;
				// With exactly two variables, those two are swapped without drawing.
				if (size == 2)
				{
					tVar1 = variables[0];
					tVar2 = variables[1];
				}
				else if (size >= 2)
				{
					int id1 = definition.RandomSource.NextInt(0,size);
					int id2 = definition.RandomSource.NextInt(0,size);
					// id2 is redrawn until it differs from id1, so a value is never swapped with
					// itself.
					while (id2 == id1)
					{
						id2 = definition.RandomSource.NextInt(0,size);
					}

					tVar1 = variables[id1];
					tVar2 = variables[id2];
				}
				else
				{
					// A single variable leaves nothing to swap.
					tVar1 = null;
					tVar2 = null;
				}

				if (tVar1 != null && tVar2 != null)
				{
					// generate the new solution
					Solution ns = new Solution(definition);

					foreach (COptQuestVariable var in variables)
					{
						ns.setVariableValue(var,s.getVariableValue(var));
					}
					// Both reads come from s, so the order of the two assignments does not matter.
					ns.setVariableValue(tVar2, s.getVariableValue(tVar1));
					ns.setVariableValue(tVar1, s.getVariableValue(tVar2));

					SolutionInfo si = new SolutionInfo(SolutionInfo.VariableSwap, definition.CurrentIteration, solutionPool.GetSolutions());
					si.AddPathIteration(s.getIteration());
					ns.setSolutionInfo(si);
					// TryAddSolution decides whether the new solution is queued.
					TryAddSolution(ns);
				}
			}
		}

	}

}
