/*
 * Chooses pairs of solutions from a multi-objective frontier for the search to work between,
 * together with weights for scoring one objective at a time. Each Advance call trims the tabu
 * history, then tries, in order, a pair bracketing an unused sample point along one objective, the
 * adjacent frontier pair with the largest range-normalized gap, and finally a random pair. Every
 * chosen pair is sorted with SolutionComparer and appended to two parallel tabu lists so it is not
 * picked again while remembered. GetSelected and WeightedScore read the current pair and weights,
 * so they only hold values once Advance has run.
 */
using System;
using System.Collections.Generic;
using com.qualavan.optquest;
using com;


using System.Collections;
using Timer = System.Timers.Timer;

namespace Optimization
{
	/// <summary>
	/// this class is for located solutions on multi-objective frontier using a linear ration gap measure.
	/// </summary>
	internal class FrontierSelector
	{

		/// <summary>
		/// Orders solutions lexicographically by objective, ranking the better value as greater: a
		/// minimized objective with 3 against 5 gives 1, a maximized one gives -1. Ties on all
		/// objectives put the earlier iteration first, and a COptQuestException while reading
		/// values makes the pair compare equal.
		/// </summary>
		private class SolutionComparer : IComparer<Solution>
		{
			public virtual int Compare(Solution sol1, Solution sol2)
			{
				try
				{
					for (int objIndex = 0; objIndex < MultiObjective.GetObjectiveCount(); objIndex++)
					{
						COptQuestSingleObjective obji = MultiObjective.GetObjectiveAt(objIndex);
						double val1 = sol1.getObjectiveValue(obji);
						double val2 = sol2.getObjectiveValue(obji);
						int diff = 0;
						if (obji.IsMinimize())
						{
							diff = -val1.CompareTo(val2);
						}
						else
						{
							diff = val1.CompareTo(val2);
						}
						//If we have a difference using objective i then we're ok.
						if (diff != 0)
						{
							return diff;
						}
					}
					//Then compare the iteration they were created in
					return sol1.getIteration().CompareTo(sol2.getIteration());
				}
				catch (COptQuestException)
				{
					return 0;
				}
			}

			internal COptQuestMultiObjective MultiObjective;

			internal SolutionComparer(COptQuestMultiObjective multiObj)
			{
				this.MultiObjective = multiObj;

			}

		}
		/// <summary>
		/// The pair chosen by the latest Advance; cleared at its start and filled by at most one of
		/// the selection steps.
		/// </summary>
		private List<Solution> selected = new List<Solution>();
		private COptQuestMultiObjective multiObjective;
		private SolutionComparer comparer;
		private MultiObjectiveFrontier frontier;
		private SearchEngine engine;
		/// <summary>
		/// Per-objective weights read by WeightedScore; every Advance sets them, either from the
		/// point split or equally.
		/// </summary>
		private double[] weights = null;

		/// <summary>
		/// Tabu pairs kept as parallel lists: index i of each list holds the first and second
		/// member of one pair, oldest at index 0.
		/// </summary>
		private System.Collections.Generic.List<Solution> tabuFirst = new List<Solution>();
		private System.Collections.Generic.List<Solution> tabuSecond = new List<Solution>();

		/// <summary>
		/// Fractions of the objective range to probe, tried from the front; each point tried is
		/// removed, so a point is used at most once in this selector's life.
		/// </summary>
		private System.Collections.Generic.List<double> samplePoints = new List<double>(new double[] { 0.5, 0.75, 0.25, 0.875, 0.125, 0.625, 0.375 });
		internal FrontierSelector(MultiObjectiveFrontier frontier, SearchEngine definition, COptQuestFrontierMultiObjective objective)
		{
			this.frontier = frontier;
			this.engine = definition;
			multiObjective = objective;
			comparer = new SolutionComparer(objective);
		}
		internal virtual void Advance(int objIndex)
		{
			TrimTabu();
			ClearSelection();
	
			SelectByPoints(objIndex);
			if (HasSelection())
			{
				return;
			}

			// Before the gap and random fallbacks every objective gets an equal weight of 1/n,
			// e.g. 0.5 each for two objectives.
			SetWeights(0, 1.0 / multiObjective.GetObjectiveCount());

			SelectLargestGap();
			if (HasSelection())
			{
				return;
			}
			SelectRandom();
		}

		internal virtual List<Solution> GetSelected()
		{
			return selected;
		}
		/// <summary>
		/// Scores neighbouring entries of the frontier list, skipping tabu pairs and pairs with a
		/// solution out of bounds, by summing absolute objective differences each divided by that
		/// objective's range. Differences of 2 and 5 on ranges 10 and 50 give 0.2 + 0.1 = 0.3. Only
		/// a gap above zero can be chosen, so if every gap is zero nothing is selected.
		/// </summary>
		private void SelectLargestGap()
		{
			System.Collections.Generic.List<Solution> solutions = frontier.GetSolutionList();

			int targetIndex = - 1;
			double targetWeightedGap = 0;

			for (int i = 0; i < solutions.Count - 1; i++)
			{
				Solution sol1 = solutions[i];
				Solution sol2 = solutions[i + 1];

				if (IsTabu(sol1, sol2))
				{
					continue;
				}

				if (IsWithinBounds(multiObjective, sol1) == false || IsWithinBounds(multiObjective, sol2) == false)
				{
					continue;
				}

				// get the weighted difference between the objective function values.
				double weightedGap = 0;
				for (int j = 0; j < multiObjective.GetObjectiveCount(); j++)
				{
					// assumes both values are in the range of 0...1.  Otherwise relative amounts are skewed by the range of the objective
					double obj1 = sol1.getObjectiveValue(multiObjective.GetObjectiveAt(j)) - frontier.GetMinObjective(j);
					double obj2 = sol2.getObjectiveValue(multiObjective.GetObjectiveAt(j)) - frontier.GetMinObjective(j);

					double objectiveRange = frontier.GetObjectiveRange(j);
					// too close to 0
					if (objectiveRange < 0.0001)
					{
						// Treating a range under 0.0001 as 1 adds the raw difference for a nearly
						// flat objective instead of dividing by almost zero.
						objectiveRange = 1;
					}
					weightedGap += System.Math.Abs(obj1 - obj2) / objectiveRange;

				}
				if (weightedGap > targetWeightedGap)
				{
					targetIndex = i;
					targetWeightedGap = weightedGap;
				}
			}

			if (targetIndex >= 0)
			{
				SetSelection(MakePair(solutions[targetIndex], solutions[targetIndex + 1]));
			}
		}

		/// <summary>
		/// Runs only for problems with at most two objectives and only for objective index 0;
		/// otherwise the selection stays empty and Advance falls back. Points are tried in order
		/// until one yields a pair, and every point tried, including the one that succeeded, is
		/// then removed.
		/// </summary>
		private void SelectByPoints(int objIndex)
		{
			if (multiObjective.GetObjectiveCount() > 2)
			{
				return;
			}

			// don't use point method for other objs
			if (objIndex > 0)
			{
				return;
			}

			List<double> pointsSearched = new List<double>();
			foreach (Double pt in samplePoints)
			{
				
				Nullable<double> nextPoint = pt; 
				pointsSearched.Add(nextPoint.Value);
				if (TrySelectAtPoint(nextPoint, objIndex))
				{
					break;
				}
			}

			foreach(Double pt in pointsSearched)
			{
				samplePoints.Remove(pt);
			}


		}

		/// <summary>
		/// Maps the fraction onto the frontier's range for this objective, e.g. 0.75 with minimum
		/// 10 and maximum 30 gives 0.75·30 + 0.25·10 = 25, then finds the nearest in-bounds
		/// frontier solutions strictly below and above. If a frontier solution already lies near
		/// the value, the point counts as covered and false is returned.
		/// </summary>
		private bool TrySelectAtPoint(Nullable<double> point, int objIndex)
		{
			List<Solution> solutions = frontier.GetSolutionList();
			Solution leftSolution = null;
			double leftSolutionDist = double.MaxValue;

			Solution rightSolution = null;
			double rightSolutionDist = double.MaxValue;

			double pointVal = (point.Value) * frontier.GetMaxObjective(objIndex) + (1 - point.Value) * frontier.GetMinObjective(objIndex);
			foreach (Solution sol in solutions)
			{
				if(IsWithinBounds(multiObjective, sol))
				{
					double solVal = sol.getObjectiveValue(multiObjective.GetObjectiveAt(objIndex));
					if (SearchEngine.IsNear(solVal , pointVal))
					{
						return false;
					}
					double dist = System.Math.Abs(solVal - pointVal);
					if (solVal < pointVal && dist < leftSolutionDist)
					{
						leftSolutionDist = dist;
						leftSolution = sol;
					}
					else if (solVal > pointVal && dist < rightSolutionDist)
					{
						rightSolutionDist = dist;
						rightSolution = sol;
					}
				}			
			}

			// replace a solution if needed
			if (leftSolution == null || rightSolution == null)
			{
				foreach (Solution sol in engine.GetSearchAlgorithm().GetHistoryPool().GetSolutions())
				{
					if (!sol.isFeasible() || !IsWithinBounds(multiObjective, sol))
					{
						continue;
					}
					double solVal = sol.getObjectiveValue(multiObjective.GetObjectiveAt(objIndex));
					if (leftSolution == null && solVal < pointVal)
					{
						leftSolution = sol;
						leftSolutionDist = System.Math.Abs(pointVal - solVal);
						if (rightSolution != null)
							break;
					}
					else if (rightSolution == null && solVal > pointVal)
					{
						rightSolution = sol;
						rightSolutionDist = System.Math.Abs(pointVal - solVal);
						if (leftSolution != null)
							break;
					}
				}
			}

			if (leftSolution == null || rightSolution == null)
			{
				return false;
			}

			// A pair already in the tabu lists is refused; the point is still removed by
			// SelectByPoints.
			if (IsTabu(leftSolution, rightSolution))
			{
				return false;
			}

			SetSelection(MakePair(leftSolution, rightSolution));
			// The weight grows with the left distance: with 25 between solutions at 22 and 26 it
			// is 3 / (3 + 1) = 0.75 for this objective, and the other objective gets 0.25.
			var weight = (leftSolutionDist) / (leftSolutionDist + rightSolutionDist);
			SetWeights(objIndex, weight);
			return true;
		}


		/// <summary>
		/// The two indexes are drawn independently, so the same solution can make up both halves of
		/// the pair.
		/// </summary>
		private void SelectRandom()
		{
			System.Collections.Generic.List<Solution> solutions = frontier.GetSolutionList();
			int indexA = engine.RandomSource.NextUniformInt(0, solutions.Count - 1);
			int indexB = engine.RandomSource.NextUniformInt(0, solutions.Count - 1);

			SetSelection(MakePair(solutions[indexA], solutions[indexB]));

		}
		/// <summary>
		/// Drops the oldest pairs while the frontier has no more than twice as many solutions as
		/// there are pairs, or while the pair count has reached MULTI_MAXTABU. With 6 frontier
		/// solutions and 3 pairs one pair goes, since 6 ≤ 6 but then 6 ≤ 4 fails, assuming
		/// MULTI_MAXTABU is above 2.
		/// </summary>
		private void TrimTabu()
		{
			while (tabuFirst.Count > 0 && (frontier.GetSolutionList().Count <= 2 * tabuFirst.Count || tabuFirst.Count >= engine.SearchParameters.MULTI_MAXTABU))
			{
				tabuFirst.RemoveAt(0);
				tabuSecond.RemoveAt(0);
			}
		}

		private void AddTabu()
		{
			tabuFirst.Add(selected[0]);
			tabuSecond.Add(selected[1]);
		}


		/// <summary>
		/// Puts the pair in comparer order, as SetSelection does before storing, then matches a
		/// stored pair when both members agree on every objective within 1% of that objective's
		/// frontier range, tested with SearchEngine.IsWithin.
		/// </summary>
		private bool IsTabu(Solution solution1, Solution solution2)
		{

			if (comparer.Compare(solution1, solution2) > 0)
			{
				Solution temp = solution1;
				solution1 = solution2;
				solution2 = temp;
			}

			for (int i = 0; i < tabuFirst.Count; i++)
			{
				bool found = true;
				Solution first = tabuFirst[i];
				Solution second = tabuSecond[i];

				for (int j = 0; j < multiObjective.GetObjectiveCount(); j++)
				{
					double tol = frontier.GetObjectiveRange(j) * .01;

					double val1 = solution1.getObjectiveValue(multiObjective.GetObjectiveAt(j));
					double val1Compare = first.getObjectiveValue(multiObjective.GetObjectiveAt(j));

					// compare across tol => val is less than value in table
					if (!SearchEngine.IsWithin(val1, val1Compare, tol))
					{
						found = false;
						break;
					}

					// see if they are the same value within tol
					double val2 = solution2.getObjectiveValue(multiObjective.GetObjectiveAt(j));
					double val2Compare = second.getObjectiveValue(multiObjective.GetObjectiveAt(j));

					if (!SearchEngine.IsWithin(val2, val2Compare, tol))
					{
						found = false;
						break;
					}
				}
				if (found)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sums the selected solutions' values for one objective, each normalized to the frontier's
		/// minimum and maximum, and scales by that objective's weight: 15 and 25 on a 10 to 30
		/// range with weight 0.5 give (0.25 + 0.75) · 0.5 = 0.5.
		/// </summary>
		internal virtual double WeightedScore(int objIndex)
		{
			if (selected == null || selected.Count == 0)
			{
				return 0;
			}

			double sum = 0;
			foreach (Solution solution in selected)
			{
				double dist = RangeNormalizer.Normalize(solution.getObjectiveValue(multiObjective.GetObjectiveAt(objIndex)), frontier.GetMinObjective(objIndex), frontier.GetMaxObjective(objIndex));
				sum += dist;
			}

			return sum * weights[objIndex];
		}


		/// <summary>
		/// Sorting before storing keeps tabu entries in the order IsTabu compares against; AddTabu
		/// reads the first two entries of selected, so selected must have been cleared before.
		/// </summary>
		private void SetSelection(System.Collections.Generic.List<Solution> targetSolutions)
		{
			targetSolutions.Sort(comparer);

			selected.AddRange(targetSolutions);
			AddTabu();
		}

		private bool HasSelection()
		{
			return selected.Count > 0;
		}
		private void ClearSelection()
		{
			selected.Clear();
		}

		/// <summary>
		/// Range bounds apply to the value measured from the frontier minimum, not the raw value:
		/// with a minimum of 100 and bounds 0 to 20, a value of 130 is out.
		/// </summary>
		private bool IsWithinBounds(COptQuestMultiObjective multiObj, Solution solution)
		{
			for(int i = 0; i < multiObj.GetObjectiveCount(); i++)
			{
				double objVal = solution.getObjectiveValue(multiObj.GetObjectiveAt(i)) - frontier.GetMinObjective(i);

				double lb = multiObj.GetObjectiveAt(i).GetRangeLowerBound();
				double ub = multiObj.GetObjectiveAt(i).GetRangeUpperBound();
			    if (objVal < lb || objVal > ub)
				{
					return false;
				}

			}
			return true;
		}

		/// <summary>
		/// Gives lambda to one objective and splits the rest equally, so three objectives with
		/// lambda 0.5 give the others 0.25 each. The array is reallocated when the objective count
		/// changes; with one objective or none no weight is written.
		/// </summary>
		private void SetWeights(int objectiveIndex, double lambda)
		{
			int numObj = multiObjective.GetObjectiveCount();
			if (weights == null || weights.Length != numObj)
			{
				weights = new double[numObj];
			}

			if (numObj <= 1)
			{
				return;
			}
			// lambda is importance of main direction, all else split equally
			double gamma = (1 - lambda) / (numObj - 1);
			for (int i = 0; i < numObj; i++)
			{
				if (i == objectiveIndex)
				{
					weights[i] = lambda;
				}
				else
				{
					weights[i] = gamma;
				}
			}

		}

		private System.Collections.Generic.List<Solution> MakePair(Solution s1, Solution s2)
		{
			return new List<Solution> { s1, s2 };
		}

		public override string ToString()
		{
			// Lists the selection by iteration, e.g. "multiobjective gap: S12 S40".
			return "multiobjective gap: " + string.Join(" ", selected.ConvertAll(s => "S" + s.getIteration()));
		}
	}
}
