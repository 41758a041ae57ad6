namespace Optimization
{
	/// <summary>
	/// This class handles solution views and operations on them
	/// </summary>
	internal class SolutionManager2
	{
		/// <summary>
		/// Name of the solution view </summary>
		private string managerName;
		/// <summary>
		/// Optimization definition </summary>
		private SearchEngine definition;
		/// <summary>
		/// The solution view object </summary>
		internal SolutionManager solutions;

		/// <summary>
		/// Constructor </summary>
		/// <param name="def"> Optimization definition </param>
		/// <param name="mgrName"> The solution view name </param>
		internal SolutionManager2(SearchEngine def, string mgrName)
		{
			managerName = mgrName;
			definition = def;
			solutions = new SolutionManager(def, mgrName, SolutionManager.SortType.SORT_TAIL);
		}

		/// <summary>
		/// Get the solution count </summary>
		/// <returns> The number of solutions </returns>
		public virtual int GetCount()
		{
			// Every public member locks this wrapper rather than the wrapped view. Code that uses
			// the solutions field directly does not take this lock.
			lock (this)
			{
				return solutions.GetCount();
			}
		}

		/// <summary>
		/// Append a solution into the solution view </summary>
		/// <param name="sol"> Solution that needs to be appended </param>
		public virtual void AddSolution(Solution sol)
		{
			lock (this)
			{
				solutions.AddSolution(sol);
			}
		}


		/// <summary>
		/// Prepend a solution into the solution view </summary>
		/// <param name="sol"> Solution that needs to be prepended </param>
		public virtual void InsertSolutionAtHead(Solution sol)
		{
			lock (this)
			{
				solutions.InsertSolutionAtHead(sol);
			}
		}

		/// <summary>
		/// Take the first solution out of the view </summary>
		/// <returns> The solution object </returns>
		internal virtual Solution RemoveFirstSolution()
		{
			lock (this)
			{
				return solutions.RemoveSolutionFromHead();
			}
		}

		/// <summary>
		/// Take out the first solution that already has an iteration (a returned candidate or a replication) </summary>
		/// <returns> The solution object, or null if there is none </returns>
		internal virtual Solution RemoveFirstNonInitialSolution()
		{
			lock (this)
			{
				return solutions.RemoveFirstNonInitialSolution();
			}
		}

		/// <summary>
		/// Get the solution at an index </summary>
		/// <param name="index"> The index at which the solution needs to be queried </param>
		/// <returns> The solution object </returns>
		public virtual Solution Get(int index)
		{
			lock (this)
			{
				// Indexes past the end return null instead of throwing. Negative indexes are
				// passed on unchanged.
				if (index < solutions.GetCount())
				{
					return solutions.GetSolutionAt(index);
				}
				else
				{
					return null;
				}
			}
		}


		/// <summary>
		/// Remove the solution at an index </summary>
		/// <param name="index"> The index at which the solution needs to be removed </param>
		/// <returns> The solution object </returns>
		private Solution RemoveAt(int index)
		{
			// Takes no lock of its own, unlike the public members.
			if (index < solutions.GetCount())
			{
				return solutions.RemoveSolutionAt(index);
			}
			else
			{
				return null;
			}
		}


		/// <summary>
		/// Remove solutions from the top of the view leaving
		/// the specified count </summary>
		/// <param name="leaveCount"> Number of solutions to be left at the end </param>
		internal virtual void Trim(int leaveCount)
		{
			lock (this)
			{
				// leaveCount is the number of solutions that remain.
				solutions.TruncateSolutions(leaveCount);
			}
		}

		/// <summary>
		/// Find out if there is an existing solution within a precision
		/// to the given solution. </summary>
		/// <param name="newSol"> Solution that need to be queried for </param>
		/// <param name="precision"> Precision level </param>
		/// <returns> True if a solution was found; false otherwise </returns>
		internal virtual bool ContainsDuplicate(Solution newSol, double precision)
		{
			lock (this)
			{
				if (solutions.ContainsDuplicate(newSol, precision))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}


		/// <summary>
		/// Find a solution equal to the new one within some precision </summary>
		/// <param name="newSol"> New solution that needs to be queried for </param>
		/// <param name="precision"> Precision level </param>
		/// <returns> The existing solution found within the precision; null otherwise </returns>
		internal virtual Solution FindDuplicate(Solution newSol, double precision)
		{
			lock (this)
			{
				return solutions.FindDuplicate(newSol, precision);
			}
		}

		/// <summary>
		/// Get number of solutions that are equal to some solution </summary>
		/// <param name="sol"> Solution to be queried with </param>
		/// <returns> Count of solutions that are equal to it </returns>
		internal virtual int CountEqualSolutions(Solution sol)
		{
			lock (this)
			{
				int count = 0;
				// The hash of sol is refreshed before the comparisons run.
				sol.calculateHashValue();
				foreach (Solution candSol in solutions.GetSolutions())
				{
					// Precision 0.0 counts only exact matches.
					if (definition.AreSolutionsEqual(sol, candSol, 0.0))
					{
						count++;
					}
				}
				return count;
			}
		}


		/// <summary>
		/// Remove invalid solutions from the definition's unevaluated solutions </summary>
		internal virtual void RemoveInvalidSolutions()
		{
			lock (this)
			{
				// Walking from the end keeps RemoveAt from shifting entries not yet visited. The
				// lock is on this view, while the list changed belongs to the definition.
				for (int i = definition.GetUnevaluatedSolutions().GetCount() - 1;i >= 0;i--)
				{
					if (!definition.GetUnevaluatedSolutions().Get(i).isValidSolution())
					{
						definition.GetUnevaluatedSolutions().RemoveAt(i);
					}
				}
			}
		}
		/// <summary>
		/// Check if a solution exists. This method only checks
		/// if a solution has the same iteration and replication id
		/// </summary>
		/// <param name="newSol">
		/// The new solution to be checked
		/// </param>
		/// <returns>
		/// True, if a new solution exists; False, otherwise. </returns>
		internal virtual bool ContainsIteration(Solution newSol)
		{
			// Iteration -1 never counts as present, even when stored solutions also have -1.
			if (newSol.getIteration() == -1)
			{
				return false; // some special safe guards
			}
	
			// No lock here. Both iteration and replication id must match.
			foreach (Solution oldSol in solutions.GetSolutions())
			{
				if (oldSol.getIteration() == newSol.getIteration() && oldSol.getReplicationId() == newSol.getReplicationId())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Used for debugging purposes </summary>
		/// <returns> String representation of the class </returns>
		public override string ToString()
		{
			return solutions.ToString();
		}

		/// <summary>
		/// Returns the name of this view </summary>
		/// <returns> View name </returns>
		internal virtual string GetManagerName()
		{
			return managerName;
		}
	}
}
