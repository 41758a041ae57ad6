using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;

using com.qualavan.optquest;

namespace Optimization
{
	//============================================================
	//============================================================
	//============================================================
	internal class InitialSolutionLoader : SolutionGenerator
	{
		/// <summary>
		/// Iteration numbers already accepted. A later solution with one of these iterations is
		/// added without any checks. Set to null once the flush finishes.
		/// </summary>
		private IList<int> processedIterations = new List<int>();
		internal InitialSolutionLoader(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}

		protected internal override bool IsEnabled()
		{
			return definition.PendingSuggestedSolutions.Count > 0;
		}

		/// <summary>
		/// Nothing is generated here; the initial solutions are
		/// processed by FlushPendingSolutions().
		/// </summary>
		public override void Generate()
		{
		}

		/// <summary>
		///  Call this once after all initial solutions have been set.
		///  Each one is checked and, if it is valid and not a
		///  duplicate, added to the suggested solutions.
		/// </summary>
		internal virtual void FlushPendingSolutions()
		{
			if (! IsEnabled())
			{
				return;
			}

			// go through and fire each initial solution and process...
			foreach (Solution theSolution in definition.PendingSuggestedSolutions)
			{
				// Each solution must carry exactly one value per variable. Otherwise the flush
				// stops with error -11070, and the pending list is not cleared.
				if (theSolution.getVarValueLength() != definition.GetVariableCount())
				{
					throw new COptQuestException(- 11070);
				}
				theSolution.setSolutionInfo(new SolutionInfo(SolutionInfo.UserSuggested));
				theSolution.calculateHashValue();
				ProcessInitialSolution(theSolution);
			}

			definition.PendingSuggestedSolutions.Clear();
			processedIterations = null;
		}


		private bool ProcessInitialSolution(Solution newSol)
		{
			// A solution whose iteration is already accepted skips preparation, the constraint
			// checks and the duplicate test.
			if (processedIterations.Contains(newSol.getIteration()))
			{
				definition.GetSuggestedSolutions().AddSolution(newSol);
				return true;
			}
			if (PrepareSolution(newSol) != null)
			{
				if (! newSol.areConstraintsValid(false))
				{
					return false;
				}

				if (newSol.isValidSolution())
				{
					// Iterations of 1 or more skip the duplicate test and are recorded. Lower
					// iterations are tested for duplicates, and each rejected one is counted.
					if (newSol.getIteration() >= 1)
					{
						definition.GetSuggestedSolutions().AddSolution(newSol);
						processedIterations.Add(newSol.getIteration());
						return true;
					}
					if (IsDuplicate(newSol) == false)
					{
						definition.GetSuggestedSolutions().AddSolution(newSol);
						return true;
					}
					else
					{
						definition.SolutionStatistics.DuplicateCount += 1;
						return false;
					}
				}
			}
			return false;
		}
	}
}
