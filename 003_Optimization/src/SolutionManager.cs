/*
 * Keeps an ordered collection of solutions for the search engine and owns each one while it is
 * listed: solutions are locked when added and unlocked when removed singly. The sort type picks
 * how new entries are placed: SORT_TAIL appends them in arrival order, while SORT_PENALIZEDOBJ
 * inserts them by penalized objective, best first, and caps the list at maxSolutions. Iteration
 * numbers of added solutions can be recorded in a set so callers can ask whether a given iteration
 * passed through this manager. Nearly every member takes the instance lock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Optimization
{
	/// <summary>
	/// A class that acts as a container for a list of solutions.
	/// </summary>
	internal class SolutionManager
	{
		public enum SortType
		{
			SORT_TAIL, 
			SORT_PENALIZEDOBJ
		}

		private SearchEngine definition;
		private string managerName;
		private bool trackNewSolutions;
		private SolutionManager.SortType sortType;
		private List<Solution> solutions = new List<Solution>();
		/// <summary>
		/// Iteration numbers recorded by TrackIteration; only filled while trackNewSolutions is
		/// true.
		/// </summary>
		private ISet<int> trackedIterations = new HashSet<int>();
		/// <summary>
		/// A negative value means no cap; the cap only takes effect in the SORT_PENALIZEDOBJ path
		/// of AddSolution.
		/// </summary>
		private int maxSolutions = - 1;

		internal SolutionManager(SearchEngine def, string mgrName, SolutionManager.SortType sortType)
		{
			this.managerName = mgrName;
			this.sortType = sortType;
			this.definition = def;
		}

		internal virtual SolutionManager.SortType GetSortType()
		{
			lock (this)
			{
				return sortType;
			}
		}

		public virtual void SetSortType(SolutionManager.SortType sType)
		{
			sortType = sType;
		}

		internal virtual void SetMaxSolutions(int count)
		{
			lock (this)
			{
				maxSolutions = count;
			}
		}

		internal virtual int GetMaxSolutions()
		{
			lock (this)
			{
				return maxSolutions;
			}
		}

		internal virtual void SetTrackNewSolutions(bool trackNewSolutions)
		{
			lock (this)
			{
				// Switching tracking on or off in either direction empties the set, so tracked
				// iterations only ever cover one tracking period.
				if (this.trackNewSolutions != trackNewSolutions)
				{
					ClearTrackedIterations();
				}
				this.trackNewSolutions = trackNewSolutions;
			}
		}

		internal virtual void ClearTrackedIterations()
		{
			lock (this)
			{
				trackedIterations.Clear();
			}
		}

		internal virtual bool ContainsTrackedIteration(Solution solution)
		{
			lock (this)
			{
				return trackedIterations.Contains(solution.getIteration());
			}
		}

		internal virtual void TrackIteration(Solution solution)
		{
			lock (this)
			{
				if (trackNewSolutions)
				{
					trackedIterations.Add(solution.getIteration());
				}
			}
		}

		internal virtual void AddSolution(Solution sol)
		{
			lock (this)
			{
				// The solution is locked before the sort type is checked, so it is locked even if
				// AddSorted decides not to insert it.
				sol.@lock();
				switch (sortType)
				{
				case SortType.SORT_TAIL: 
					solutions.Add(sol);
					TrackIteration(sol);
					return;
				case SortType.SORT_PENALIZEDOBJ: 
					AddSorted(sol);
					// Example, minimizing with max 3 and penalized values [1,2,5]: adding 3
					// inserts at index 2 giving [1,2,3,5], then the tail 5 is dropped; adding 6
					// yields index 3, which is not below 3, so nothing is inserted and nothing is
					// dropped.
					if (maxSolutions >= 0 && solutions.Count > maxSolutions)
					{
						DiscardWorstPenalizedObjective();
					}
					return;
				}
			}
		}

		internal virtual void SortSolutions()
		{
			lock (this)
			{
				solutions.Sort();
			}
		}

		internal virtual void InsertSolutionAtHead(Solution sol)
		{
			lock (this)
			{
				sol.@lock();
				solutions.Insert(0, sol);
				TrackIteration(sol);
			}
		}

		private void AddSorted(Solution addSol)
		{
			double addPenObj = addSol.getPenalizedObjectiveValue();

			// Scans for the first entry that the new solution strictly beats; entries with an
			// equal value stay ahead of it, so ties keep arrival order.
			int solIndex = 0;
			while (solIndex < solutions.Count)
			{
				Solution curSol = solutions[solIndex];
				if (definition.GetObjective().IsMinimize())
				{
					// for minimization problems, if the new solution
					// is smaller than the old solution(s) in the list then
					// move the new solution in front of the old solution(s).
					// If the old solution is better than the new solution
					// then continue checking other solutions in the list.
					if (addPenObj < curSol.getPenalizedObjectiveValue())
					{
						break;
					}
				}
				else
				{
					// for maximization problems, if the new solution
					// is larger than the old solution(s) in the list then
					// move the new solution in front of the old solution(s).
					if (addPenObj > curSol.getPenalizedObjectiveValue())
					{
						break;
					}
				}
				solIndex++;
			}
			// see if solution is worth adding to solution list
			if (GetMaxSolutions() < 0 || solIndex < GetMaxSolutions())
			{
				// now add new solution, either in front of
				// larger solution or in front of the first
				// solution if the new solution is not better than
				// any solutions, but we want to save it.
				InsertAt(addSol, solIndex);
			}
		}

		private void InsertAt(Solution addSol, int index)
		{
			SolutionInfo solInfo = addSol.getSolutionInfo();
			// The list position is recorded only when the solution carries a SolutionInfo; it is
			// not updated when later inserts or removals shift entries.
			if (solInfo != null)
			{
				solInfo.SetPosition(index);
			}
			solutions.Insert(index, addSol);
			TrackIteration(addSol);
		}

		private void DiscardWorstPenalizedObjective()
		{
			// Only the penalized-objective ordering guarantees that the last entry is the worst,
			// so other sort types throw.
			if (sortType == SortType.SORT_PENALIZEDOBJ)
			{
				//remove tail
				solutions.RemoveAt(solutions.Count - 1);
			}
			else
			{
				throw new com.qualavan.optquest.COptQuestException(- 10000, "SolutionManager.DiscardWorstPenalizedObjective() - Not implemented.");
			}
		}

		internal virtual int GetCount()
		{
			lock (this)
			{
				return solutions.Count;
			}
		}

		internal virtual Solution GetSolutionAt(int index)
		{
			lock (this)
			{
				// Only indexes past the end return null; a negative index is passed to the list
				// unchecked.
				if (index > (solutions.Count - 1))
				{
					return null;
				}
				return solutions[index];
			}
		}

		internal virtual IList<Solution> GetSolutions()
		{
			lock (this)
			{
				// Returns the internal list itself, so callers see later changes and their own
				// access is not covered by this lock.
				return solutions;
			}
		}

		internal virtual Solution RemoveSolutionFromHead()
		{
			lock (this)
			{
				if (solutions.Count == 0)
				{
					throw new com.qualavan.optquest.COptQuestException(- 10000, "RemoveSolutionFromHead() list is empty.");
				}
				Solution sol = solutions[0];
				solutions.RemoveAt(0);
				// Unlocking here pairs with the lock taken when the solution was added.
				sol.unlock();
				return sol;
			}
		}

		internal virtual Solution RemoveSolutionAt(int index)
		{
			lock (this)
			{
				if (index >= solutions.Count)
				{
					throw new com.qualavan.optquest.COptQuestException(- 10000, "RemoveSolutionAt() index out of range.");
				}
				Solution sol = solutions[index];
				solutions.RemoveAt(index);
				sol.unlock();
				return sol;
			}
		}

		internal virtual void RemoveSolution(Solution sol)
		{
			lock (this)
			{
				sol.unlock();
				if (!solutions.Remove(sol))
				{
					throw new com.qualavan.optquest.COptQuestException(- 10000, "RemoveSolution() Solution not found.");
				}
			}
		}

		internal virtual void TruncateSolutions(int leaveCount)
		{
			lock (this)
			{
				if (leaveCount == 0)
				{
					solutions.Clear();
					return;
				}
				// Removes from the tail down to leaveCount, so the first leaveCount solutions keep
				// their order; a count at or above the list size removes nothing.
				for (int i = solutions.Count - 1; i >= leaveCount; --i)
				{
					solutions.RemoveAt(i);
				}
			}
		}

		internal virtual Solution FindDuplicate(Solution newSol, double precision)
		{
			lock (this)
			{
				// When the duplicates-allowed search parameter is false, no comparison is made and
				// null is returned.
				if (!definition.SearchParameters.bDUPLICATESALLOWED)
				{
					return null;
				}
				// The hash is refreshed before comparing, and the first stored solution that
				// AreSolutionsEqual matches within precision is returned.
				newSol.calculateHashValue();
				foreach (Solution s in solutions)
				{
					if (definition.AreSolutionsEqual(s, newSol, precision))
					{
						return s;
					}
				}
				return null;
			}
		}

		internal virtual bool ContainsDuplicate(Solution newSol, double precision)
		{
			lock (this)
			{
				return FindDuplicate(newSol, precision) != null;
			}
		}

		internal virtual Solution RemoveFirstNonInitialSolution()
		{
			lock (this)
			{
				for (int i = 0; i < solutions.Count; i++)
				{
					Solution solutionTest = solutions[i];
					// Solutions with iteration zero or below are skipped; the first with a
					// positive iteration is removed and unlocked through RemoveSolutionAt.
					if (solutionTest.getIteration() > 0)
					{
						return RemoveSolutionAt(i);
					}
				}
				return null;
			}
		}

		public override string ToString()
		{
			lock (this)
			{
				// Produces, for example, "-S3 S7 " for solutions from iterations 3 and 7, with a
				// trailing space.
				string theString = "-";
				foreach (Solution anObject in solutions)
				{
					theString += "S" + anObject.getIteration() + " ";
				}
				return theString;
			}
		}

		internal virtual string GetManagerName()
		{
			return managerName;
		}
	}
}
