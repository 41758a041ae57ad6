/*
 * Keeps a list of feasible non-dominated solutions for a multi-objective problem and turns each
 * evaluated solution into one scalar objective for the underlying search, depending on the current
 * phase. A negative phase scores by distance to the frontier. Phases 0 to k−1 each optimize one
 * objective and add the others at a small grid weight, and higher phases score against weights
 * from a FrontierSelector. Advance moves through phases and cycles, refilling the pool and
 * adjusting precision. UpdateBounds tracks observed objective ranges, which shrink gridSize and
 * serve gap scoring, and dominance ranges are cached until the frontier changes.
 */
using com.qualavan.optquest;
using System;
using System.Collections.Generic;

namespace Optimization
{
	internal class MultiObjectiveFrontier
	{
		private System.Collections.Generic.List<Solution> solutions = new System.Collections.Generic.List<Solution>();
		private COptQuestFrontierMultiObjective frontier;
		private int phaseStartIteration = -1;
		private bool addNewUnevaluated = true;
		private FrontierSelector selector;
		private int phaseCounter;
		private int currentPhase;
		private int phaseLength;
		private int phasesPerCycle;
		private int cycleCount;
		/// <summary>
		/// Cleared by AddSolution; when false, IsNonDominated rebuilds objectiveRanges from the
		/// frontier list.
		/// </summary>
		private bool rangesValid = false;
		/// <summary>
		/// Per objective a {min, max} pair over frontier solutions, used to normalize dominance
		/// distances.
		/// </summary>
		private System.Collections.Generic.List<double[]> objectiveRanges = new System.Collections.Generic.List<double[]>();
		/// <summary>
		/// Weight given to the non-phase objectives in single-objective phases; RefineGridSize only
		/// ever lowers it.
		/// </summary>
		private double gridSize = 1E-06;
		/// <summary>
		/// Observed min and max per objective over every solution passed to UpdateBounds; null
		/// until the first call.
		/// </summary>
		private double[] minObjectives;
		private double[] maxObjectives;
		/// <summary>
		/// Number of CountPhase calls per phase value, printed by PrintPhaseCounts.
		/// </summary>
		private System.Collections.Generic.IDictionary<int, int> phaseCounts = new System.Collections.Generic.Dictionary<int, int>();

		internal MultiObjectiveFrontier(COptQuestFrontierMultiObjective obj)
		{
			frontier = obj;
		}

		/// <summary>
		/// A cycle has two phases per objective. Phase length is iterations over the objective
		/// count, scaled by MULTI_PERCENTSTART, raised to three times the source size and to at
		/// least 1. Example: 1000 iterations, 2 objectives and 0.1 give 50, which becomes 60 if the
		/// source size is 20.
		/// </summary>
		internal virtual void ConfigurePhaseLengths(SearchEngine optQuestDef)
		{
			phasesPerCycle = 2 * frontier.GetObjectiveCount();
			int iterations = optQuestDef.GetEffectiveIterations();
			phaseLength = (int)(iterations / frontier.GetObjectiveCount() * optQuestDef.SearchParameters.MULTI_PERCENTSTART);
			phaseLength = Math.Max(phaseLength, 3 * optQuestDef.GetSourceSize());

			if (phaseLength <= 0)
			{
				phaseLength = 1;
			}
		}

		internal virtual void EvaluateSolution(SearchEngine optQuestDef, Solution sol)
		{
			double objMultiplied = 0;

			// A negative phase is what StartPhase sets.
			if (currentPhase < 0)
			{
				objMultiplied = GetDistanceToFrontier(optQuestDef, sol);
			}
			else if (currentPhase < frontier.GetObjectiveCount())
			{
				for (int j = 0; j < frontier.GetObjectiveCount(); j++)
				{
					COptQuestSingleObjective obj = frontier.GetObjectiveAt(j);

					// An objective whose direction differs from the frontier's current direction
					// is subtracted so the sum keeps one sense; the phase objective gets full
					// weight and the others get gridSize. Example: a minimizing frontier in phase
					// 0 with a minimized f0 = 5 and a maximized f1 = 200 at gridSize 1e-6 scores 5
					// − 0.0002 = 4.9998.
					if (frontier.IsMinimize() != obj.IsMinimize())
					{
						if (currentPhase == j)
						{
							objMultiplied = objMultiplied - sol.getObjectiveValue(obj);
						}
						else
						{
							objMultiplied = objMultiplied - gridSize * sol.getObjectiveValue(obj);
						}
					}
					else if (currentPhase == j)
					{
						objMultiplied = objMultiplied + sol.getObjectiveValue(obj);
					}
					else
					{
						objMultiplied = objMultiplied + gridSize * sol.getObjectiveValue(obj);
					}
				}

				 // Records the raw objective values on the solution; the returned components are
				 // not used here.
				 CreateComponents(optQuestDef, sol);
			}
			else
			{
				// Gap phases, which Advance runs with the frontier set to maximize, score the
				// weighted sum of normalized values plus 100 × weight sum × MinimumRatio. The
				// residual and distance terms have zero weights and add nothing.
				MultiObjectiveComponents compo = CreateGapComponents(optQuestDef, sol);
				double wmin = 0;
				double wmax = 100;
				double wgap = 0;
				double wnon = 0;
				double wres = 0;
				double weightSum = compo.SumWeights();
				wmax = 100 * weightSum;
				wgap = 0;
				wnon = 0;
				wres = 1;
				objMultiplied += wres * compo.WeightedSum;
				objMultiplied += wmax * compo.MinimumRatio;
				objMultiplied += wgap * compo.ResidualSum;
				objMultiplied += wnon * compo.WeightedResidualSum;
				objMultiplied += wmin * compo.DistanceToFrontier;
			}

			sol.setObjectiveValue(optQuestDef.GetObjective(), objMultiplied);
		}

		internal virtual System.Collections.Generic.List<COptQuestSolution> GetSolutions()
		{
			return ToOptQuestSolutions(solutions);
		}

		/// <summary>
		/// Matches by iteration number, not by reference.
		/// </summary>
		internal virtual bool ContainsIteration(Solution sol)
		{
			foreach (Solution solution in solutions)
			{
				if (solution.getIteration() == sol.getIteration())
				{
					return true;
				}
			}
			return false;
		}

		internal virtual void StartPhase(SearchEngine optQuestDef)
		{
			SetPhase(-1, optQuestDef.CurrentIteration);
		}

		private int GetCurrentPhase()
		{
			return currentPhase;
		}

		/// <summary>
		/// Sorts the frontier list in place, so the order GetSolutionList returns changes as well.
		/// </summary>
		internal virtual System.Collections.Generic.List<COptQuestSolution> GetSolutions(COptQuestSingleObjective obj)
		{
			solutions.Sort(new ObjectiveComparer(obj));
			return ToOptQuestSolutions(solutions);
		}

		private class ObjectiveComparer : IComparer<Solution>
		{
			internal ObjectiveComparer(COptQuestSingleObjective obj)
			{
				objective = obj;
			}

			internal COptQuestSingleObjective objective;

			/// <summary>
			/// For a minimized objective the comparison is reversed, so in both directions the best
			/// solution sorts last. If reading a value throws, the error is printed and any value
			/// not yet read stays 0.
			/// </summary>
			public virtual int Compare(Solution sol1, Solution sol2)
			{
				double value1 = 0, value2 = 0;
				try
				{
					value1 = sol1.getObjectiveValue(objective);
					value2 = sol2.getObjectiveValue(objective);
				}
				catch (COptQuestException e)
				{
					Console.WriteLine(e.ToString());
					Console.Write(e.StackTrace);
				}
				if (objective.IsMinimize())
				{
					return -value1.CompareTo(value2);
				}
				else
				{
					return (value1.CompareTo(value2));
				}
			}
		}

		internal virtual void ClearPool(SearchEngine optQuestDef)
		{
			SearchAlgorithm algorithm = optQuestDef.GetSearchAlgorithm();

			algorithm.TrimPool();
		}

		internal virtual bool HasReferenceBounds()
		{
			return (this.minObjectives != null);
		}

		/// <summary>
		/// Returns -1 for an index past the array; minObjectives must already exist, which
		/// HasReferenceBounds reports.
		/// </summary>
		internal virtual double GetMinObjective(int index)
		{
			if (index < minObjectives.Length)
			{
				return minObjectives[index];
			}

			return -1;
		}

		internal virtual double GetMaxObjective(int index)
		{
			if (index < maxObjectives.Length)
			{
				return maxObjectives[index];
			}

			return -1;
		}

		internal virtual double GetObjectiveRange(int index)
		{
			return GetMaxObjective(index) - GetMinObjective(index);
		}

		/// <summary>
		/// Needs selector, which the first gap phase creates.
		/// </summary>
		internal virtual double GetObjectiveWeight(int objIndex)
		{
			return selector.WeightedScore(objIndex);
		}

		/// <summary>
		/// The first call creates bounds at +∞ and −∞, so the first solution sets both. When the
		/// bounds widen and that lowers gridSize, the elite pool is asked to recompute its frontier
		/// objectives.
		/// </summary>
		internal virtual void UpdateBounds(SearchEngine optQuestDef, Solution sol)
		{
			if (minObjectives == null)
			{
				minObjectives = CreateBoundArray(frontier, true);
				maxObjectives = CreateBoundArray(frontier, false);
			}

			if (ExpandBounds(frontier, minObjectives, maxObjectives, sol))
			{
				if (RefineGridSize(minObjectives, maxObjectives))
				{
					optQuestDef.GetElitePool().RecomputeFrontierObjectives();
				}
			}
		}

		internal virtual bool IsAddingUnevaluated()
		{
			return (addNewUnevaluated);
		}

		/// <summary>
		/// Once the phase has run phaseLength × MULTI_MAXPERPHASE iterations, adding unevaluated
		/// solutions stops until the next SetPhase. The outer phaseLength test only matters when
		/// MULTI_MAXPERPHASE is below 1.
		/// </summary>
		internal virtual void CheckPhaseEnd(SearchEngine optQuestDef)
		{
			if (optQuestDef.CurrentIteration >= GetPhaseStartIteration() + phaseLength)
			{
				if (optQuestDef.CurrentIteration >= GetPhaseStartIteration() + phaseLength * optQuestDef.SearchParameters.MULTI_MAXPERPHASE)
				{
					SetAddNewUnevaluated(false);
				}
			}
		}

		/// <summary>
		/// Returns true at once if sol's iteration is already on the frontier, and an infeasible
		/// sol counts as dominated with howClose untouched. Otherwise sol is dominated when some
		/// member is at least as good on every objective and better on one. Among dominating
		/// members, howClose receives the values of the one with the smallest range-normalized
		/// total advantage, and objectives with zero range add nothing.
		/// </summary>
		internal virtual bool IsNonDominated(Solution sol, System.Collections.Generic.List<double> howClose)
		{
			COptQuestSingleObjective obj;
			double value1, value2;
			Solution solution;
			bool allMore, anyLess, isNonDominated;
			double totalDist = 0, bestDist = double.PositiveInfinity, objRange;
			if (!rangesValid)
			{
				objectiveRanges = new System.Collections.Generic.List<double[]>();
				for (int i = 0; i < frontier.GetObjectiveCount(); i++)
				{
					double[] tmpArray = new double[] { double.PositiveInfinity, double.NegativeInfinity };

					objectiveRanges.Add(tmpArray);
				}

				for (int i = 0; i < solutions.Count; i++)
				{
					solution = solutions[i];
					if (solution.getIteration() == sol.getIteration())
					{
						return true;
					}

					for (int j = 0; j < frontier.GetObjectiveCount(); j++)
					{
						obj = frontier.GetObjectiveAt(j);
						value2 = solution.getObjectiveValue(obj);
						if (value2 < objectiveRanges[j][0])
						{
							objectiveRanges[j][0] = value2;
						}
						if (value2 > objectiveRanges[j][1])
						{
							objectiveRanges[j][1] = value2;
						}
					}
				}

				rangesValid = true;
			}

			if (!sol.isFeasible())
			{
				return false;
			}

			isNonDominated = true;

			for (int i = 0; i < solutions.Count; i++)
			{
				totalDist = 0;
				solution = solutions[i];
				if (solution.getIteration() == sol.getIteration())
				{
					return true;
				}

				allMore = true;
				anyLess = false;
				for (int j = 0; j < frontier.GetObjectiveCount(); j++)
				{
					obj = frontier.GetObjectiveAt(j);
					value1 = sol.getObjectiveValue(obj);
					value2 = solution.getObjectiveValue(obj);

					// allMore stays true only if this member is no worse on any objective; anyLess
					// records that it is strictly better on at least one.
					if ((obj.IsMinimize() && value2 > value1) || (obj.IsMaximize() && value2 < value1))
					{
						allMore = false;
					}
					else if ((obj.IsMinimize() && value2 < value1) || (obj.IsMaximize() && value2 > value1))
					{
						anyLess = true;
					}
				}

				if (allMore && anyLess)
				{
					for (int j = 0; j < frontier.GetObjectiveCount(); j++)
					{
						obj = frontier.GetObjectiveAt(j);
						value1 = sol.getObjectiveValue(obj);
						value2 = solution.getObjectiveValue(obj);
						objRange = objectiveRanges[j][1] - objectiveRanges[j][0];
						if (objRange != 0)
						{
							if (obj.IsMinimize())
							{
								totalDist += ((value1 - value2) / objRange);
							}
							else
							{
								totalDist += ((value2 - value1) / objRange);
							}
						}
					}
					if (totalDist < bestDist)
					{
						for (int j = 0; j < frontier.GetObjectiveCount(); j++)
						{
							obj = frontier.GetObjectiveAt(j);
							howClose[j] = solution.getObjectiveValue(obj);
						}
						bestDist = totalDist;
					}

					isNonDominated = false;
				}
			}

			return isNonDominated;
		}

		private static System.Collections.Generic.List<COptQuestSolution> ToOptQuestSolutions(System.Collections.Generic.List<Solution> list)
		{
			System.Collections.Generic.List<COptQuestSolution> returnList = new System.Collections.Generic.List<COptQuestSolution>();

			for (int i = 0; i < list.Count; i++)
			{
				returnList.Add(new COptQuestSolution(list[i]));
			}

			return returnList;
		}

		/// <summary>
		/// Widens the per-objective bounds in place and reports whether any bound moved.
		/// </summary>
		private static bool ExpandBounds(COptQuestMultiObjective multiObj, double[] minObjs, double[] maxObjs, Solution solution)
		{
			bool isNew = false;

			for (int j = 0; j < multiObj.GetObjectiveCount(); j++)
			{
				double tmp = solution.getObjectiveValue(multiObj.GetObjectiveAt(j));
				if (tmp > maxObjs[j])
				{
					maxObjs[j] = tmp;
					isNew = true;
				}
				if (tmp < minObjs[j])
				{
					minObjs[j] = tmp;
					isNew = true;
				}
			}

			return isNew;
		}

		private int GetPhaseStartIteration()
		{
			return phaseStartIteration;
		}

		private static double[] CreateBoundArray(COptQuestMultiObjective multiObj, bool isMin)
		{
			double[] returnVal = new double[multiObj.GetObjectiveCount()];

			for (int i = 0; i < multiObj.GetObjectiveCount(); i++)
			{
				if (isMin)
				{
					returnVal[i] = double.PositiveInfinity;
				}
				else
				{
					returnVal[i] = double.NegativeInfinity;
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Sorts the frontier by the chosen objective, creates the selector on first use, and
		/// advances it to that objective. It then replaces the pool with the selector's picks, each
		/// rescored under the phase SetPhase just set.
		/// </summary>
		private void StartGapPhase(SearchEngine optQuestDef, int objIndex)
		{
			COptQuestSingleObjective obj = frontier.GetObjectiveAt(objIndex);

			solutions.Sort(new ObjectiveComparer(obj));

			if (selector == null)
			{
				selector = new FrontierSelector(this, optQuestDef, frontier);
			}

			selector.Advance(objIndex);

			RefillPool(optQuestDef);
		}

		/// <summary>
		/// Trims the pool and revalidates the elite pool, then re-adds history entries at positions
		/// 1 through numRemainInRefSet; position 0 is not re-added.
		/// </summary>
		private void StartObjectivePhase(SearchEngine optQuestDef, int numRemainInRefSet)
		{
			SearchAlgorithm algorithm = optQuestDef.GetSearchAlgorithm();

			algorithm.TrimPool();
			optQuestDef.GetElitePool().RevalidateSolutions();
			for (int i = 1; i < numRemainInRefSet + 1; i++)
			{
				Solution solToAdd = algorithm.GetHistoryPool().GetSolutionAt(i);

				algorithm.AddToPool(solToAdd);
			}
		}

		private void RefillPool(SearchEngine optQuestDef)
		{
			SearchAlgorithm algorithm = optQuestDef.GetSearchAlgorithm();

			algorithm.TrimPool();
			foreach (Solution sol in selector.GetSelected())
			{
				EvaluateSolution(optQuestDef, sol);
				algorithm.AddToPool(sol);
			}
		}

		/// <summary>
		/// Moves to the next phase. When phaseCounter exceeds phasesPerCycle plus cycleCount, it
		/// wraps to phase 0 and raises the cycle count and the algorithm's stop cycles, so each
		/// later cycle holds one more gap phase. Example: with two objectives after StartPhase,
		/// calls give phases 0, 1, 2, 3, then wrap to 0; the next wrap comes after phase 5.
		/// </summary>
		internal virtual void Advance(SearchEngine optQuestDef, int numRemainInRefSet)
		{
			phaseCounter++;
			int phase = GetCurrentPhase() + 1;

			if (phaseCounter > phasesPerCycle + cycleCount)
			{
				phase = 0;
				phaseCounter = 0;
				cycleCount++;

				optQuestDef.GetSearchAlgorithm().IncrementStopCycles();
			}

			// Precision is reset and then reduced once per completed cycle.
			AdjustPrecision(optQuestDef);

			// This flag forces a gap phase on objective index 0 unless the frontier holds fewer
			// than two solutions.
			if (optQuestDef.SearchParameters.bMULTI_ALWAYS_DO_GAP)
			{
				phase = frontier.GetObjectiveCount();
			}
			// Gap phases need at least two frontier solutions; with fewer, the phase falls back to
			// a single objective chosen from phaseCounter.
			if (phase >= frontier.GetObjectiveCount() && solutions.Count < 2)
			{
				phase = phaseCounter % frontier.GetObjectiveCount();
			}

			SetPhase(phase, optQuestDef.CurrentIteration);

			if (phase < frontier.GetObjectiveCount())
			{
				// The frontier takes that objective's direction for the phase.
				if (frontier.GetObjectiveAt(phase).IsMaximize())
					frontier.SetMaximize();
				else
					frontier.SetMinimize();
				StartObjectivePhase(optQuestDef, numRemainInRefSet);
			}
			else
			{
				// Gap phases step through the objectives by taking the phase modulo the objective
				// count.
				int objIndex = phase % frontier.GetObjectiveCount();
				frontier.SetMaximize();
				StartGapPhase(optQuestDef, objIndex);
			}
		}

		internal virtual System.Collections.Generic.List<Solution> GetSolutionList()
		{
			return solutions;
		}

		private void AdjustPrecision(SearchEngine optQuestDef)
		{
			SearchAlgorithm algorithm = optQuestDef.GetSearchAlgorithm();

			algorithm.ResetPrecision();

			for (int i = 0; i < cycleCount; i++)
			{
				algorithm.ReducePrecision();
			}
		}

		/// <summary>
		/// Infeasible solutions are ignored. The first loop rejects sol if any member dominates it.
		/// The second loop runs backwards so RemoveAt keeps indices valid, and it drops members
		/// that sol dominates. Members equal on every objective neither block nor are removed, so
		/// equal points can coexist. Adding clears the cached ranges.
		/// </summary>
		internal virtual void AddSolution(Solution sol)
		{
			if (!sol.isFeasible())
			{
				return;
			}

			bool allMore, anyLess;
			COptQuestSingleObjective obj;
			double value1, value2;
			Solution solution;

			// The following section of code ensures that we only add non-dominated solutions to the frontier.
			for (int i = 0; i < solutions.Count; i++)
			{
				solution = solutions[i];
				allMore = true;
				anyLess = false;
				for (int j = 0; j < frontier.GetObjectiveCount(); j++)
				{
					obj = frontier.GetObjectiveAt(j);
					value1 = sol.getObjectiveValue(obj);
					value2 = solution.getObjectiveValue(obj);

					if ((obj.IsMinimize() && value2 > value1) || (obj.IsMaximize() && value2 < value1))
					{
						allMore = false;
					}
					else if ((obj.IsMinimize() && value2 < value1) || (obj.IsMaximize() && value2 > value1))
					{
						anyLess = true;
					}
				}

				if (allMore && anyLess)
				{
					return;
				}
			}

			for (int i = solutions.Count - 1; i >= 0; i--)
			{
				solution = solutions[i];
				allMore = true;
				anyLess = false;
				for (int j = 0; j < frontier.GetObjectiveCount(); j++)
				{
					obj = frontier.GetObjectiveAt(j);
					value1 = sol.getObjectiveValue(obj);
					value2 = solution.getObjectiveValue(obj);

					if ((obj.IsMinimize() && value1 > value2) || (obj.IsMaximize() && value1 < value2))
					{
						allMore = false;
					}
					else if ((obj.IsMinimize() && value1 < value2) || (obj.IsMaximize() && value1 > value2))
					{
						anyLess = true;
					}
				}

				if (allMore && anyLess)
				{
					solutions.RemoveAt(i);
				}
			}

			solutions.Add(sol);
			rangesValid = false;
		}

		/// <summary>
		/// Every phase change turns adding unevaluated solutions back on.
		/// </summary>
		private void SetPhase(int phase, int startingIteration)
		{
			currentPhase = phase;
			phaseStartIteration = startingIteration;
			SetAddNewUnevaluated(true);
		}

		private void SetAddNewUnevaluated(bool addNewUnevaluated)
		{
			this.addNewUnevaluated = addNewUnevaluated;
		}

		internal virtual MultiObjectiveComponents CreateComponents(SearchEngine optQuestDef, Solution sol)
		{
			MultiObjectiveComponents compo = new MultiObjectiveComponents(frontier.GetObjectiveCount());
			compo.Phase = GetCurrentPhase();
			compo.FrontierSize = solutions.Count;

			for (int j = 0; j < frontier.GetObjectiveCount(); j++)
			{
				COptQuestSingleObjective obj = frontier.GetObjectiveAt(j);

				compo.ObjectiveValues[j] = sol.getObjectiveValue(obj);

				compo.ObjectiveWeights[j] = 0;
			}

			sol.addMultiObjectiveComponents(compo);

			return compo;
		}

		/// <summary>
		/// Without reference bounds, only phase and frontier size are set. Otherwise each objective
		/// is normalized between its observed bounds, and for minimized objectives the value and
		/// weight are flipped. MinimumRatio is the smallest value/weight over nonzero weights, and
		/// residuals measure how far each value exceeds that ratio times its weight. Example:
		/// values 0.6 and 0.3 with weights 0.5 each give ratios 1.2 and 0.6, MinimumRatio 0.6 and
		/// residuals 0.3 and 0.
		/// </summary>
		private MultiObjectiveComponents CreateGapComponents(SearchEngine optQuestDef, Solution sol)
		{
			MultiObjectiveComponents compo = new MultiObjectiveComponents(frontier.GetObjectiveCount());
			compo.Phase = GetCurrentPhase();
			compo.FrontierSize = solutions.Count;

			if (!HasReferenceBounds())
			{
				return compo;
			}

			compo.MinimumRatio = double.PositiveInfinity;
			for (int j = 0; j < frontier.GetObjectiveCount(); j++)
			{
				COptQuestSingleObjective obj = frontier.GetObjectiveAt(j);
				compo.ObjectiveWeights[j] = GetObjectiveWeight(j);

				double tmp = RangeNormalizer.Normalize(sol.getObjectiveValue(obj), GetMinObjective(j), GetMaxObjective(j));
				if (obj.IsMinimize())
				{
					tmp = 1 - tmp;
					compo.ObjectiveWeights[j] = 1 - compo.ObjectiveWeights[j];
				}
				compo.ObjectiveValues[j] = tmp;

				compo.WeightedSum = compo.WeightedSum + compo.ObjectiveWeights[j] * compo.ObjectiveValues[j];

				if (compo.ObjectiveWeights[j] != 0)
				{
					compo.MinimumRatio = Math.Min(compo.MinimumRatio, compo.ObjectiveValues[j] / compo.ObjectiveWeights[j]);
				}
			}

			for (int j = 0; j < frontier.GetObjectiveCount(); j++)
			{
				compo.ResidualSum = compo.ResidualSum + compo.ObjectiveValues[j] - compo.MinimumRatio * compo.ObjectiveWeights[j];
				compo.WeightedResidualSum = compo.WeightedResidualSum + compo.ObjectiveWeights[j] * (compo.ObjectiveValues[j] - compo.MinimumRatio * compo.ObjectiveWeights[j]);
			}

			compo.DistanceToFrontier = GetDistanceToFrontier(optQuestDef, sol);

			sol.addMultiObjectiveComponents(compo);

			return compo;
		}

		/// <summary>
		/// Zero for a non-dominated solution. Otherwise it sums how far sol trails its nearest
		/// dominating member on each objective, divided by that objective's frontier range.
		/// howClose starts at ±∞ according to the frontier direction, and IsNonDominated overwrites
		/// it when a dominator exists.
		/// </summary>
		private double GetDistanceToFrontier(SearchEngine optQuestDef, Solution sol)
		{
			double dist = 0;
			System.Collections.Generic.List<double> howClose = new System.Collections.Generic.List<double>();
			double? val;
			if (frontier.IsMinimize())
			{
				val = double.PositiveInfinity;
			}
			else
			{
				val = double.NegativeInfinity;
			}
			for (int i = 0; i < frontier.GetObjectiveCount(); i++)
			{
				howClose.Add(val.Value);
			}

			if (!IsNonDominated(sol, howClose))
			{
				dist = 0;

				for (int j = 0; j < frontier.GetObjectiveCount(); j++)
				{
					COptQuestSingleObjective obj = frontier.GetObjectiveAt(j);
					double currVal = sol.getObjectiveValue(obj);
					double objRange = objectiveRanges[j][1] - objectiveRanges[j][0];

					if (objRange != 0)
					{
						double changeInDist;
						if (obj.IsMinimize())
						{
							changeInDist = currVal - howClose[j];
						}
						else
						{
							changeInDist = howClose[j] - currVal;
						}

						dist += changeInDist / objRange;
					}
				}
			}

			return dist;
		}

		/// <summary>
		/// Multiplies the observed ranges, each floored at 1, takes the ceiling of log10 and sets
		/// gridSize to 10^−(that + 3) when that is smaller. Example: ranges 50 and 300 give 15000,
		/// log10 ≈ 4.18, ceiling 5, grid 1e-8.
		/// </summary>
		private bool RefineGridSize(double[] minObjs, double[] maxObjs)
		{
			double spaceSize = 1;
			double exponent;
			for (int j = 0; j < frontier.GetObjectiveCount(); j++)
			{
				double tmp = maxObjs[j] - minObjs[j];
				tmp = Math.Max(tmp, 1);
				spaceSize = spaceSize * tmp;
			}

			exponent = Math.Ceiling(Math.Log10(spaceSize));
			exponent = -exponent - 3;

			double newGridSize = Math.Pow(10, exponent);
			if (newGridSize < gridSize)
			{
				gridSize = newGridSize;
				return true;
			}

			return false;
		}

		internal virtual void CountPhase()
		{
			int val;
			if (this.phaseCounts.TryGetValue(currentPhase, out val))
			{
				this.phaseCounts[currentPhase] = (val + 1);
			}
			else
			{
				this.phaseCounts[currentPhase] = 1;
			}
		}

		internal virtual void PrintPhaseCounts()
		{
			foreach (int key in this.phaseCounts.Keys)
			{
				System.Console.WriteLine("Phase " + key + ": " + this.phaseCounts[key]);
			}
		}
	}
}
