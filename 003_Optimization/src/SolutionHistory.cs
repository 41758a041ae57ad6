using System;
using System.Collections.Generic;

using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
using COptQuestRequirement = com.qualavan.optquest.COptQuestRequirement;
using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

namespace Optimization {
	/// <summary>
	/// Keeps one best-solution entry per step index; Advance carries the current best forward to
	/// the next index.
	/// </summary>
	internal class SolutionHistory {
		/// <summary>
		/// Associated opt quest def
		/// </summary>
		private SearchEngine definition;

		/// <summary>
		/// Current array index
		/// </summary>
		private int currentIndex;

		/// <summary>
		/// List of best points for constraints
		/// </summary>
		private List<HistoryEntry> entries;

		/// <summary>
		/// Our archive of the best points for each constraint
		/// </summary>
		/// <param name="def"> optquest def </param>
		internal SolutionHistory(SearchEngine def) {
			definition = def;
			currentIndex = 0;
			entries = new List<HistoryEntry>();
			// Slot 0 starts out null, so Record and Update always have a current slot and GetCount
			// is at least 1.
			entries.Insert(currentIndex, null);
		}

		internal virtual int GetCount() {
			return entries.Count;
		}

		/// <summary>
		/// Calculates the error for all of the constraints and objective function and stores it given a new plausible best solution
		/// Saves the solution in the current array index
		/// </summary>
		/// <param name="sol"> Solution to add </param>
		internal virtual void Record(Solution sol) {
			if (sol == null) {
				// Recording null empties the slot; UpdateEntries skips empty slots.
				entries[currentIndex] = null;
				return;
			} else {
				HistoryEntry si = new HistoryEntry(this);
				// The entry keeps the constraints' right-hand sides and the requirements' bounds
				// as they are now. Later updates are judged against these stored values.
				foreach (COptQuestConstraint con in definition.GetConstraints()) {
					si.AddConstraint(con);
				}
				foreach (COptQuestRequirement req in definition.GetRequirements()) {
					si.AddRequirement(req);
				}
				si.SetSolution(sol);
				entries[currentIndex] = si;
			}
		}

		/// <summary>
		/// Gets the solution for the element found at the given index
		/// </summary>
		internal virtual Solution GetSolution(int e) {
			// An empty slot makes this throw NullReferenceException.
			return entries[e].Solution;
		}

		/// <summary>
		/// Checks to see if the entry at the given index is feasible
		/// </summary>
		internal virtual bool IsFeasibleAt(int e) {
			return entries[e].Feasible;
		}

		/// <summary>
		/// Checks every non-objective constraint and determines whether sol has a better infeasibility, or if it's feasibility
		///  is greater for any constraint (or feasibilty is negative and sol's is positive)
		/// </summary>
		/// <param name="sol"> Solution to add </param>
		internal virtual void UpdateEntries(Solution sol) {
			for (int i = 0; i < entries.Count; i++) {
				HistoryEntry tmp = entries[i];
				// Some of these entries come up empty
				if (tmp != null) {
					tmp.Update(sol, definition.IsInfeasibilityIndexUsed());
				}
			}
		}

		/// <summary>
		/// Increments the array index
		/// </summary>
		internal virtual void Advance() {
			currentIndex++;
			// The new slot refers to the same entry object as the previous one, not a copy, until
			// Record replaces it.
			entries.Insert(currentIndex, entries[currentIndex - 1]);
		}

		/// <summary>
		/// Best solution together with the constraints and requirements it was judged by
		/// </summary>
		private class HistoryEntry {
			private readonly SolutionHistory outer;
			/// <summary>
			/// Solution with values for each variable
			/// </summary>
			internal Solution Solution;
			/// <summary>
			/// Whether or not this solution is feasible
			/// </summary>
			internal bool Feasible;
			/// <summary>
			/// Index of infeasibility
			/// </summary>
			internal double Infeasibility;
			/// <summary>
			/// List of all of the constraints
			/// </summary>
			internal List<ConstraintRecord> ConstraintRecords = new List<ConstraintRecord>();
			/// <summary>
			/// List of all of the requirements
			/// </summary>
			internal List<RequirementRecord> RequirementRecords = new List<RequirementRecord>();

			internal HistoryEntry(SolutionHistory outerInstance) {
				outer = outerInstance;
			}

			/// <summary>
			/// Adds a constraint to the list of constraints
			/// Tells us how the constraint should have performed
			/// </summary>
			/// <param name="con"> Constraint to add </param>
			internal virtual void AddConstraint(COptQuestConstraint con) {
				ConstraintRecord tmp = new ConstraintRecord(outer, con, con.GetRHS());
				ConstraintRecords.Add(tmp);
			}

			/// <summary>
			/// Adds to the requirements list
			/// Tells us the values that the requirement should have
			/// </summary>
			/// <param name="req"> Requirement to add </param>
			internal virtual void AddRequirement(COptQuestRequirement req) {
				RequirementRecord tmp = new RequirementRecord(outer, req, req.GetLowerBound(), req.GetUpperBound());
				RequirementRecords.Add(tmp);
			}

			/// <summary>
			/// Sets up solution and check to see whether or not it is feasible, calculates infeasability
			/// </summary>
			/// <param name="sol"> Solution to add </param>
			internal virtual void SetSolution(Solution sol) {
				Solution = sol;
				// Temporary solutions could cause an error that would prevent further processing
				try {
					// If the check throws, Feasible keeps its default of false.
					Feasible = sol.isFeasible();
				} catch (com.qualavan.optquest.COptQuestException) {
				}
				Infeasibility = ComputeInfeasibility(sol);
			}

			/// <summary>
			/// Compares a solutions activity to entries in the archive to see if the solution is promising and should be used to update the archive.
			/// </summary>
			/// <param name="sol"> Solution to add </param>
			/// <param name="useInfeasibilityIndex">        Whether or not to compare infeasibilities </param>
			internal virtual void Update(Solution sol, bool useInfeasibilityIndex) {
				bool requirementsFeasible;

				// Check for constraint feasibility
				for (int k = 0; k < ConstraintRecords.Count; k++) {
					// Constraints are hard: violating any stored right-hand side rejects sol
					// outright.
					if (!ConstraintRecords[k].Constraint.isFeasible(sol, ConstraintRecords[k].Rhs, false)) {
						return;
					}
				}
				// Check for requirement feasibility
				requirementsFeasible = true;

				for (int k = 0; k < RequirementRecords.Count; k++) {
					if (!RequirementRecords[k].Requirement.isFeasible(sol, RequirementRecords[k].LowerBound, RequirementRecords[k].UpperBound)) {
						requirementsFeasible = false;
					}
				}
				// If the best solution was feasible and sol is infeasible...  return
				if (Feasible && !requirementsFeasible) {
					return;
				}
				// If the best solution was infeasible and this sol is feasible...
				if (!Feasible & requirementsFeasible) {
					Solution = sol;
					Feasible = true;
					Infeasibility = 0;
					return;
				}
				// If the best solution was feasible and this sol is feasible,
				// we accept the solution by the objective function
				if (Feasible & requirementsFeasible && sol.isBetterObjectiveValue(Solution)) {
					Solution = sol;
					Feasible = true;
					Infeasibility = 0;
				}
				// If the best solution was infeasible and this solution is infeasible, compare the infeasibility
				if (!Feasible && !requirementsFeasible) {
					if (useInfeasibilityIndex) {
						double dVal = ComputeInfeasibility(sol);
						if (dVal < Infeasibility) {
							Solution = sol;
							Feasible = false;
							Infeasibility = dVal;
							return;
						}
					} else {
						if (sol.isBetterObjectiveValue(Solution)) {
							Solution = sol;
							Feasible = false;
							Infeasibility = 0;
						}
					}
				}
			}

			/// <summary>
			/// Sums the percent deviations from the requirements
			/// </summary>
			/// <param name="sol"> the solution to measure </param>
			internal virtual double ComputeInfeasibility(Solution sol) {
				// An entry with no requirements always measures 0.
				double totalPercentDeviation = 0;
				for (int i = 0; i < RequirementRecords.Count; i++) {
					COptQuestRequirement req = RequirementRecords[i].Requirement;
					totalPercentDeviation += sol.getPercentDeviation(req, RequirementRecords[i].LowerBound, RequirementRecords[i].UpperBound);
				}
				return totalPercentDeviation;
			}
		}

		/// <summary>
		/// Container function to house the constraints in the archive
		/// </summary>
		private class ConstraintRecord {
			private readonly SolutionHistory outer;

			/// <summary>
			/// The Constraint handle
			/// </summary>
			internal COptQuestConstraint Constraint;

			/// <summary>
			/// The Constraint's right hand side
			/// </summary>
			internal double Rhs;

			internal ConstraintRecord(SolutionHistory outerInstance, COptQuestConstraint con, double rhs) {
				outer = outerInstance;
				Constraint = con;
				Rhs = rhs;
			}
		}

		/// <summary>
		/// Container function to house the requirements in the archive
		/// </summary>
		private class RequirementRecord {
			private readonly SolutionHistory outer;

			/// <summary>
			/// The Requirement handle
			/// </summary>
			internal COptQuestRequirement Requirement;

			/// <summary>
			/// The Requirement's lower bound
			/// </summary>
			internal double LowerBound;

			/// <summary>
			/// The Requirement's upper bound
			/// </summary>
			internal double UpperBound;

			internal RequirementRecord(SolutionHistory outerInstance, COptQuestRequirement req, double lbound, double ubound) {
				outer = outerInstance;
				Requirement = req;
				LowerBound = lbound;
				UpperBound = ubound;
			}
		}
	}
}
