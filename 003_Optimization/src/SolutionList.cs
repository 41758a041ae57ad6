/*
 * Keeps solutions in a list ordered by Solution's own comparison, alongside a map from iteration
 * number to the most recently added solution with that iteration. Every member except
 * GetBestSolution locks the instance itself. GetBestSolution goes through GetSolutionAt, which
 * locks. SortSolutions swaps in a new list ordered feasible first, then by objective value in the
 * direction the objective asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimization
{
	internal class SolutionList
	{
		private List<Solution> solutions = new List<Solution>();
		private IDictionary<int, Solution> solutionMap = new Dictionary<int, Solution>();

		internal virtual void AddSolution(Solution sol)
		{
			lock (this)
			{
				if (sol == null)
				{
					return;
				}

				int index = solutions.BinarySearch(sol);

				if (index < 0)
				{
					// A negative BinarySearch result is -(k + 1) for insertion point k. For
					// example, -4 gives Abs 4, minus one, index 3. A found match returns its own
					// index, so an equal solution is inserted before it.
					index = System.Math.Abs(index) - 1;
				}

				solutions.Insert(index, sol);

				try
				{
					Solution val = null;
					solutionMap.TryGetValue(sol.getIteration(), out val);
					// A later solution with the same iteration replaces the earlier one in the
					// map, while both stay in the list.
					solutionMap[sol.getIteration()] = sol;
				}
				catch (System.Exception)
				{
				}
			}
		}

		public virtual Solution GetBestSolution()
		{
			return GetSolutionAt(0);
		}

		internal virtual IList<Solution> GetSolutions()
		{
			lock (this)
			{
				// The lock covers only reading the field. The returned list is the instance's own,
				// so callers enumerating it later see concurrent inserts.
				return solutions;
			}
		}

		internal virtual Solution GetSolutionAt(int index)
		{
			lock (this)
			{
				// Out-of-range indexes, including any index on an empty list, give null;
				// GetBestSolution therefore returns null when empty.
				return (index >= 0 && index < solutions.Count) ? solutions[index] : null;
			}
		}

		internal virtual Solution GetByIteration(int iteration)
		{
			lock (this)
			{
				Solution sol;
				solutionMap.TryGetValue(iteration, out sol);
				return sol;
			}
		}

		internal virtual int GetSolutionCount()
		{
			lock (this)
			{
				return solutions.Count;
			}
		}

		internal virtual void SortSolutions(SearchEngine optQuestDef)
		{
			lock (this)
            {
                if (optQuestDef.GetObjective().IsMinimize())
                {
                    // OrderByDescending on a bool puts feasible solutions (true) before infeasible
                    // ones.
                    var val = solutions.OrderByDescending(s => s.isFeasible()).ThenBy(s => s.getObjectiveValue());
					solutions = new List<Solution>(val);
				}
				else
				{
					var val = solutions.OrderByDescending(s => s.isFeasible()).ThenByDescending(s => s.getObjectiveValue());
					solutions = new List<Solution>(val);
				}
			}
		}
	}
}
