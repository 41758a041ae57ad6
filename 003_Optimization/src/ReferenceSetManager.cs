/*
 * Keeps the search's reference set sorted by penalized objective, and tracks the best solution and
 * the range of objective values seen. Update is the entry point. When a new solution beats the
 * current best, every stored solution is rescored against the new best and the set is re-sorted;
 * then the new solution is scored, inserted and recorded. AdvanceIteration trims the set down to
 * numRemain, or advances the phase of a frontier multi-objective, and raises the capacity by one
 * every second iteration until it reaches endingSize.
 */
using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
	using com.qualavan.optquest;

	internal class ReferenceSetManager
	{
		private SolutionManager referenceSet;
		private int currentSize;
		private int startingSize;
		private int endingSize;
		/// <summary>
		/// Number of solutions kept when the set is trimmed at each iteration.
		/// </summary>
		private int numRemain;
		private int iterationCount;
		/// <summary>
		/// These sentinels mean nothing has been recorded yet, which GetObjectiveRange checks for.
		/// </summary>
		private double minObjective = double.MaxValue;
		private double maxObjective = double.MinValue;
		private Solution bestSolution;
		private SearchEngine definition;

		internal ReferenceSetManager(SearchEngine optQuestDef)
		{
			definition = optQuestDef;
			ConfigureSizes(optQuestDef.SearchParameters);


		}

		private void ConfigureSizes(COptQuestSearchParameters searchParams)
		{
			if (definition.IsLargeParallel())
			{
				startingSize = searchParams.REFSET_LG_PRLL_STARTING_SIZE;
				endingSize = searchParams.REFSET_LG_PRLL_ENDING_SIZE;
				numRemain = searchParams.REFSET_LG_PRLL_NUM_REMAIN;
			}
			else
			{
				startingSize = searchParams.REFSET_STARTING_SIZE;
				endingSize = searchParams.REFSET_ENDING_SIZE;
				numRemain = searchParams.REFSET_NUM_REMAIN;
			}
			VariableClassifier theSolDef = definition.VariableGroups;
			// && binds tighter than ||. The sizes double, for example 10/20 becoming 20/40, when
			// all variables are binary and the flag is set, or when zero-one variables coexist
			// with equality constraints or requirements.
			if (definition.AllBinary && searchParams.bBINARYDOUBLEREFSET || (theSolDef.HasZeroOneVariables() && (definition.HasEqualityConstraint() || definition.HasRequirements())))
			{
				startingSize = startingSize*2;
				endingSize = endingSize*2;
			}
			currentSize = startingSize;
			referenceSet = new SolutionManager(definition, "ReferenceSet", SolutionManager.SortType.SORT_PENALIZEDOBJ);
			referenceSet.SetMaxSolutions(currentSize);
			// New solutions are tracked so that Contains and Clear work on them.
			referenceSet.SetTrackNewSolutions(true);
		}

		internal virtual void TrimReferenceSet(int leaveCount)
		{
			referenceSet.TruncateSolutions(leaveCount);
		}

		private void Resort()
		{
			if (referenceSet.GetSolutions().Count <= 1)
			{
				return;
			}

			// make a copy for removal and re-insertion
			List<Solution> solCopies = new List<Solution>(referenceSet.GetSolutions());

			// remove all solutions from the referenceSet
			referenceSet.TruncateSolutions(0);

			// resort the copies into the referenceSet
			foreach (Solution sol in solCopies)
			{
				referenceSet.AddSolution(sol);
			}
		}

		internal virtual void Update(Solution sol)
		{
			// Rescores the stored solutions before inserting the new one, so that all scores refer
			// to the same best solution.
			if (definition.IsBetter(sol, bestSolution))
			{
				bestSolution = sol;
				// recompute the penalized scores
				foreach (Solution s in referenceSet.GetSolutions())
				{
					s.setPenalizedObjectiveValue(ComputePenalizedObjective(s));
				}
				Resort();
			}
			// recompute new one
			sol.setPenalizedObjectiveValue(ComputePenalizedObjective(sol));
			referenceSet.AddSolution(sol);
			// Runs after scoring, so this solution widens the objective range only for later
			// scores, not its own.
			TrackSolution(sol);
		}

		internal virtual void AdvanceIteration()
		{
			iterationCount++;
			// A frontier multi-objective handles its own phase change instead of a trim.
			if (definition.GetObjective() is COptQuestFrontierMultiObjective)
			{
				((COptQuestFrontierMultiObjective) definition.GetObjective()).AdvancePhase(numRemain);
			}
			else if (referenceSet != null)
			{
				TrimReferenceSet(numRemain);
			}
			if (currentSize < startingSize)
			{
				currentSize = startingSize;
				return;
			}
			// Growth happens only on even iterations. With a start of 10 and an end of 12,
			// iterations 2 and 4 raise the capacity to 11 and then 12.
			if (iterationCount % 2 != 0)
			{
				return;
			}
			if (currentSize < endingSize)
			{
				currentSize++;
				referenceSet.SetMaxSolutions(currentSize);
			}
		}

		internal virtual bool IsUnderfilled()
		{
			// A large-parallel search never reports the set as underfilled.
			return referenceSet.GetCount() < currentSize && !definition.IsLargeParallel();
		}

		internal virtual Solution GetBestSolution()
		{
			return bestSolution;
		}

		internal virtual IList<Solution> GetSolutions()
		{
			// Returns a copy, so callers cannot reorder the set itself.
			return new List<Solution>(referenceSet.GetSolutions());
		}

		internal virtual int Count()
		{
			return referenceSet.GetSolutions().Count;
		}

		internal virtual bool Contains(Solution sol)
		{
			return referenceSet.ContainsTrackedIteration(sol);
		}

		internal virtual void Clear()
		{
			referenceSet.ClearTrackedIterations();
		}

		private double ComputePenalizedObjective(Solution sol)
		{
			if (definition.GetRequirements().Count == 0)
			{
				return sol.getObjectiveValue();
			}
			double infeasibility = ComputeInfeasibility(sol);

			if (infeasibility == 0)
			{
				return sol.getObjectiveValue();
			}


			double objValue = sol.getObjectiveValue();
			Solution theBestFound = bestSolution;

			double theBestValue = bestSolution.getObjectiveValue();

			double objRange = GetObjectiveRange();
			double penaltyScore = 0;
			double gamma = 0;


			// The floor guarantees a penalty of at least 0.001 × range for any nonzero
			// infeasibility.
			infeasibility = System.Math.Max(infeasibility, 0.001);

			if (definition.GetObjective().IsMinimize())
			{
				// An infeasible solution that beats a feasible best is anchored to the best value,
				// and its penalty shrinks by gamma (at most 0.95). For example, best 100,
				// objective 90, range 50 and infeasibility 0.2 give gamma 0.2 and a score of 100 +
				// 50 × 0.2 × 0.8 = 108.
				if (theBestFound.isFeasible() && objValue < theBestValue)
				{
					penaltyScore = theBestValue;
					gamma = System.Math.Abs(theBestValue - objValue) / objRange;
					gamma = System.Math.Min(gamma, 0.95);
				}
				else
				{
					penaltyScore = objValue;
				}
				return penaltyScore + objRange * infeasibility * (1 - gamma);
			}
			// maximize
			if (theBestFound.isFeasible() && objValue > theBestValue)
			{
				penaltyScore = theBestValue;
				gamma = System.Math.Abs(objValue - theBestValue) / objRange;
				gamma = System.Math.Min(gamma, 0.95);
			}
			else
			{
				penaltyScore = objValue;
			}

			// The maximize case mirrors the minimize case, subtracting the penalty instead of
			// adding it.
			return penaltyScore - objRange * infeasibility * (1 - gamma);

		}

		/// <summary>
		/// Takes the largest percent deviation over the standalone requirements. An OrRequirement
		/// counts as zero if any member is near zero, and otherwise as its worst member.
		/// </summary>
		private double ComputeInfeasibility(Solution sol)
		{
			double infeasibility = 0.0;

			foreach (COptQuestRequirement r in definition.GetRequirements())
			{
				if (r.isStandalone())
				{
					infeasibility = System.Math.Max(sol.getPercentDeviation(r, r.GetLowerBound(), r.GetUpperBound()), infeasibility);
				}
			}

			foreach (COptQuestOrRequirement or in definition.GetOrRequirements())
			{
				double orInfeasibility = 0;
				foreach (COptQuestRequirement r in or.GetRequirements())
				{
					double requirementInfeasibility = sol.getPercentDeviation(r, r.GetLowerBound(), r.GetUpperBound());
					if (SearchEngine.IsNear(requirementInfeasibility, 0.0))
					{
						orInfeasibility = 0;
						break;
					}
					orInfeasibility = System.Math.Max(requirementInfeasibility, orInfeasibility); // maxFeas across OrRequirement
				}
				infeasibility = System.Math.Max(orInfeasibility, infeasibility);
			}
			return infeasibility;
		}

		internal virtual double GetObjectiveRange()
		{
			// With nothing recorded the range is 100. A single distinct value v gives 2|v| + 100,
			// so -20 gives 140. Otherwise the range is |max - min|.
			if (minObjective == double.MaxValue)
			{
				return 100.0;
			}
			if (maxObjective == minObjective)
			{
				return 2.0 * System.Math.Abs(maxObjective) + 100.0;
			}
			return (System.Math.Abs(maxObjective - minObjective));
		}

		private void TrackSolution(Solution sol)
		{
			UpdateObjectiveBounds(sol);
			UpdateRequirementBounds(sol);
		}

		private void UpdateObjectiveBounds(Solution sol)
		{
			double fx = sol.getObjectiveValue();
			if (fx < minObjective)
			{
				minObjective = fx;
			}
			if (fx > maxObjective)
			{
				maxObjective = fx;
			}
		}

		private void UpdateRequirementBounds(Solution sol)
		{
			foreach (COptQuestRequirement r in definition.GetRequirements())
			{
				// Each requirement records this solution's value for it.
				r.recordValue(sol.getRequirementValue(r));
			}
		}

		public virtual SolutionManager GetReferenceSet()
		{
			return referenceSet;
		}
	}



}
