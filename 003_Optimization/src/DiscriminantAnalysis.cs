using System;
using System.Collections.Generic;

using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
using COptQuestLEConstraint = com.qualavan.optquest.COptQuestLEConstraint;
using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

//
//     This module defines the Discriminant Analysis Meta-Heuristic.
//

namespace Optimization {
	/// <summary>
	/// Builds a linear subproblem over past solutions whose first columns become the coefficients
	/// of a new "&lt;=" constraint meant to keep the good group and cut off the bad group. Each
	/// round adds one such constraint to the model as a temporary constraint.
	/// </summary>
	internal class DiscriminantAnalysis : SimplexSolver {
		/// <summary>
		/// Good solutions
		/// </summary>
		private List<Solution> goodGroup;

		/// <summary>
		/// Bad solutions
		/// </summary>
		private List<Solution> badGroup;

		/// <summary>
		/// Associated opt quest def
		/// </summary>
		private SearchEngine definition;

		/// <summary>
		/// Best solution on run
		/// </summary>
		private Solution bestSoFar;

		/// <summary>
		/// List of variables optimized
		/// </summary>
		private IList<COptQuestVariable> variables;

		/// <summary>
		/// Maximum number of solutions taken into the good and bad groups
		/// </summary>
		internal int MaxSampleSize = 200;

		// Start and end of each variable section
		// all violations
		// violation
		// all slack
		// bad group
		// good group
		// original variables
		// B
		/// <summary>
		/// All violation constraints
		/// </summary>
		internal List<com.qualavan.optquest.COptQuestConstraint> Constraints = new List<com.qualavan.optquest.COptQuestConstraint>();
		/// <summary>
		/// Columns are 1-based and laid out in this order: original variables, good slack, bad
		/// slack, all slack, violation, all violation, then B. Example with 3 variables, 2 good and
		/// 2 bad solutions: GoodSlackStart 4, BadSlackStart 6, AllSlackStart 8, ViolationStart 9,
		/// AllViolationStart 11, RhsColumn 12, ColumnCount 12.
		/// </summary>
		internal int GoodSlackStart;
		internal int BadSlackStart;
		internal int AllSlackStart;
		internal int ViolationStart;
		internal int AllViolationStart;
		internal int RhsColumn;
		internal int ColumnCount;

		internal DiscriminantAnalysis(SearchEngine def, Solution bestSolution) : base(def.RandomSource, "DiscriminantAnalysis") {
			// optquest def
			// best sol so far
			definition = def;
			bestSoFar = bestSolution;
			variables = def.GetVariablesByType(VariableClassifier.AllVariables);
		}

		/// <summary>
		/// Can discriminant analysis solve this model?
		/// </summary>
		/// <returns> whether or not DA can solve this model </returns>
		protected internal static bool IsEnabled(SearchEngine def) {
			return def.SearchParameters.bDISCRIMINANT_ANALYSIS;
		}

		/// <summary>
		/// Runs discriminant analysis </summary>
		internal virtual void Execute() {
			// A null good group makes the first SelectGroups rebuild both groups from the pools.
			// Later rounds keep the good group and only prune the bad one.
			goodGroup = null;
			// Do this process three times
			for (int i = 0; i < 3; i++) {
				SelectGroups();
				BuildSubproblem();
				Solve();
				// An infeasible subproblem ends the run without a constraint for this round.
				// Constraints from earlier rounds are left as they are.
				if (!IsFeasible()) {
					return;
				}
				AddDiscriminantConstraint();
			}
		}

		/// <summary>
		/// Every discriminant constraint is marked temporary, so this drops all of them and
		/// rebuilds the model.
		/// </summary>
		internal virtual void ClearDefinition() {
			definition.RemoveTemporaryConstraints();
			definition.FinalizeModel();
		}

		/// <summary>
		/// Prints all violation sets </summary>
		internal virtual void PrintConstraints() {
			for (int i = 0; i < Constraints.Count; i++) {
				com.qualavan.optquest.COptQuestConstraint c = Constraints[i];
				// Each constraint is printed twice: first with a scale of 1, then divided by its
				// Netlip scale.
				double scale = 1;
				Console.WriteLine();
				for (int j = 0; j < variables.Count; j++) {
					Console.Write(Formatter.FormatEightDecimalsSpaced(GetVariableValue(j + 1) / scale, 14) + " ");
				}
				Console.Write("<=");
				Console.Write(Formatter.FormatEightDecimalsSpaced(c.GetRHS() / scale, 14));
				Console.WriteLine();
				scale = c.getNetlipScale();
				for (int j = 0; j < variables.Count; j++) {
					Console.Write(Formatter.FormatEightDecimalsSpaced(GetVariableValue(j + 1) / scale, 14) + " ");
				}
				Console.Write("<=");
				Console.Write(Formatter.FormatEightDecimalsSpaced(c.GetRHS() / scale, 14));
				Console.WriteLine();
			}
		}

		/// <summary>
		/// Prints out the current bad and good groups </summary>
		internal virtual void PrintGoodBad() {
			Console.WriteLine("Good");
			// Print out good solutions
			for (int i = 0; i < goodGroup.Count; i++) {
				PrintSolution(goodGroup[i], true);
			}

			Console.WriteLine("Bad");
			// Print out bad solutions
			for (int i = 0; i < badGroup.Count; i++) {
				PrintSolution(badGroup[i], true);
			}
		}

		/// <summary>
		/// Converts the best violation fit into a set of constraints </summary>
		private void AddDiscriminantConstraint() {
			// Coefficients come from LP columns 1..nvar, in the same variable order used for the
			// subproblem rows. The right-hand side is the value of the B column, giving sum(coeff
			// * x) <= B.
			com.qualavan.optquest.COptQuestLEConstraint c = new com.qualavan.optquest.COptQuestLEConstraint();
			for (int i = 0; i < variables.Count; i++) {
				COptQuestVariable var = variables[i];
				// Convert the best violation to constraints
				double coeff = GetVariableValue(i + 1);
				c.AddVariable(var, coeff);
			}
			c.SetRHS(GetVariableValue(RhsColumn));
			// Marked temporary so RemoveTemporaryConstraints can take it out again.
			c.setTemporary(true);
			// Calculate scale for this constraint when comparing it to others
			c.calculateNetlipScale();
			Constraints.Add(c);

			// The model is finalized so the new constraint takes part in the checks below.
			definition.AddConstraint(c);
			definition.FinalizeModel();
			// restore original constraints
			if (bestSoFar != null) {
				if (!bestSoFar.isValidSolution()) {
					definition.RemoveTemporaryConstraints();
					definition.FinalizeModel();
					return;
				}
				// map sol back to the model
				NetlipBoundTightener eval = new NetlipBoundTightener(definition,"DiscriminantMapper");
				eval.Initialize();
				if (!eval.IsConstraintFeasible()) {
					definition.RemoveTemporaryConstraints();
					definition.FinalizeModel();
					return;
				}
			}
		}

		/// <summary>
		/// Whether or not good constraints binding, feasible for the given constraint </summary>
		/// <param name="sol"> The solution to evaluate </param>
		/// <param name="good"> whether or not this is a good constraint </param>
		private void PrintSolution(Solution sol, bool good) {
			bool binding = true;
			// check each constraint in the DA subproblem
			int i;
			for (i = 0; i < Constraints.Count; i++) {
				com.qualavan.optquest.COptQuestConstraint c = Constraints[i];
				double lhs = c.getLHSValue(sol);
				double rhs = c.GetRHS();
				// The non-short-circuit & with good means that every entry prints false for a bad
				// solution.
				bool feasible = ((lhs <= rhs || SearchEngine.IsNear(lhs, rhs))) & good;
				Console.Write(feasible + " " + lhs + " <= " + rhs + " ");
				if (!feasible) {
					binding = false;
				}
			}
			Console.WriteLine("(" + binding + ")");
		}

		internal virtual void PrintHeader() {
			int i;
			for (i = 1; i <= ColumnCount; i++) {
				// Labels each 1-based column by the section it falls in.
				if (i < GoodSlackStart) {
					Console.Write("       Original");
				}
				if (i >= GoodSlackStart && i < BadSlackStart) {
					Console.Write("     Good Slack");
				}
				if (i >= BadSlackStart && i < AllSlackStart) {
					Console.Write("      Bad Slack");
				}
				if (i >= AllSlackStart && i < ViolationStart) {
					Console.Write("      All Slack");
				}
				if (i >= ViolationStart && i < AllViolationStart) {
					Console.Write("      Violation");
				}
				if (i >= AllViolationStart && i < RhsColumn) {
					Console.Write("  All Violation");
				}
				if (i >= RhsColumn) {
					Console.Write("          B");
				}
			}
			Console.WriteLine();
			PrintConstraintRows();
		}

		private void Solve() {
			Optimize("Discriminant Analysis");
		}

		private void SelectGroups() {
			// reuse bad solutions for subsequent runs
			if (goodGroup == null) {
				goodGroup = new List<Solution>();
				badGroup = new List<Solution>();
				// Get all of the feasible solutions from previous runs.
				int feasCount = definition.GetElitePool().GetCount();
				if (feasCount > MaxSampleSize) {
					feasCount = MaxSampleSize;
				}

				// Total solutions * GoodGroupPercent, Rounded size of good group
				int goodCount = (int)(feasCount * (definition.SearchParameters.DA_GOOD / 100.0));
				// Repeat for bad group
				int badCount = (int)(feasCount * (definition.SearchParameters.DA_BAD / 100.0));
				// Add the solution to our list until we get the number in our sublist
				for (int i = 1; i <= goodCount; i++) {
					goodGroup.Add(definition.GetSearchAlgorithm().GetHistoryPool().GetSolutionAt(i - 1));
				}
				for (int i = ((feasCount - badCount) + 1); i <= feasCount; i++) {
					badGroup.Add(definition.GetSearchAlgorithm().GetHistoryPool().GetSolutionAt(i - 1));
				}
			} else {
				// Later rounds keep a bad solution only if it satisfies, within IsNear, at least
				// one discriminant constraint so far. Bad solutions that violate every one are
				// dropped.
				List<Solution> newBad = new List<Solution>();
				for (int i = 0; i < badGroup.Count; i++) {
					Solution s = badGroup[i];
					bool binding = true;
					for (int j = 0; j < Constraints.Count; j++) {
						com.qualavan.optquest.COptQuestConstraint c = Constraints[j];
						double lhs = c.getLHSValue(s);
						double rhs = c.GetRHS();
						// Check that this solution "bounds" the constraints
						if ((lhs <= rhs || SearchEngine.IsNear(lhs, rhs))) {
							binding = false;
						}
					}
					if (!binding) {
						newBad.Add(s);
					}
				}
				badGroup = newBad;
			}
		}

		private void BuildSubproblem() {
			// Number of different variations for the da subproblem

			// var assignment for each variable times each
			int nvar = variables.Count;
			// good group, need to minimize old constraint err, violations all good
			int ng = goodGroup.Count;
			// bad group, maximize old constraint err, at least one bad violation
			int nb = badGroup.Count;

			// need to maximize old constraint err
			int onc = 1;

			// need to maximize new constraint err s.t. violations for each bad solution and old constraint err
			int ne1 = badGroup.Count;

			// At least one bad violation
			int na = 1;
			// At least one good slack
			int nsl = 1;

			// nsl, na and onc each add one column: all slack, all violation and B.
			ColumnCount = nvar + ng + nb + nsl + ne1 + na + onc;

			SetVariableCount(ColumnCount);

			GoodSlackStart = nvar + 1;
			BadSlackStart = GoodSlackStart + ng;
			AllSlackStart = BadSlackStart + nb;
			// The offsets use na for the one-column all-slack and all-violation sections. The
			// layout holds only while nsl, na and onc are all 1.
			ViolationStart = AllSlackStart + na;
			AllViolationStart = ViolationStart + ne1;
			RhsColumn = AllViolationStart + na;
			int j = 1;
			int i;
			// Coefficient columns may take either sign, so their bounds are symmetric.
			for (i = 0; i < nvar; i++) {
				SetVariableInteger(j, false);
				SetVariableLowerBound(j, -999999);
				SetVariableUpperBound(j, 999999);
				j++;
			}

			for (i = 0; i < ((ng + nb) + nsl); i++) {
				SetVariableInteger(j, false);
				SetVariableLowerBound(j, 0);
				SetVariableUpperBound(j, 999999);
				j++;
			}

			for (i = 0; i < (ne1 + na); i++) {
				SetVariableInteger(j, false);
				SetVariableLowerBound(j, 0);
				SetVariableUpperBound(j, 999999);
				j++;
			}

			// B is the right-hand side of the new constraint and may be negative.
			SetVariableInteger(j, false);
			SetVariableLowerBound(j, -999999);
			SetVariableUpperBound(j, 999999);

			j++;
			// One row per good solution, one per bad solution, and one normalizing row.
			SetConstraintCount(goodGroup.Count + badGroup.Count + 1);

			// Add the Constraints for the good and bad solution groups
			int goodSlackColumn = GoodSlackStart;
			// Actual Constraint
			int violationColumn = ViolationStart;
			int rrow = 1;

			// Set up a constraint for each good solution
			for (i = 0; i < goodGroup.Count; i++) {
				Solution sol = goodGroup[i];
				int colno = 0;
				// Set the variable coefficients
				for (j = 0; j < variables.Count; j++) {
					COptQuestVariable var = variables[j];
					colno++;
					double coeff = sol.getVariableValue(var);
					// Coefficient
					SetConstraintCoefficient(rrow, colno, coeff);
				}
				// Set the Good constraint slack variable
				SetConstraintCoefficient(rrow, goodSlackColumn, 1);
				goodSlackColumn++;
				SetConstraintCoefficient(rrow, AllSlackStart, 1);
				SetConstraintCoefficient(rrow, RhsColumn, -1);
				SetRightHandSide(rrow, 0);
				SetConstraintType(rrow, 1);
				rrow++;
			}

			// Set up a constraint for each bad solution
			int badSlackColumn = BadSlackStart;
			// Bad row: a·x_b - bad slack + violation - all slack + all violation - B against 0,
			// with constraint type 1.
			violationColumn = ViolationStart;
			for (i = 0; i < badGroup.Count; i++) {
				Solution sol = badGroup[i];
				int colno = 0;
				// Set the variable coefficients
				for (j = 0; j < variables.Count; j++) {
					COptQuestVariable var = variables[j];
					colno++;
					double coeff = sol.getVariableValue(var);
					// Coefficient
					SetConstraintCoefficient(rrow, colno, coeff);
				}
				// Set the Bad constraint slack variable
				SetConstraintCoefficient(rrow, badSlackColumn, -1);
				badSlackColumn++;
				SetConstraintCoefficient(rrow, violationColumn, 1);
				violationColumn++;
				SetConstraintCoefficient(rrow, AllSlackStart, -1);
				SetConstraintCoefficient(rrow, AllViolationStart, 1);
				SetConstraintCoefficient(rrow, RhsColumn, -1);
				// Set Violation constraint, need at least one violation
				SetRightHandSide(rrow, 0);
				SetConstraintType(rrow, 1);
				rrow++;
			}

			// Constraint for the old constraint error and the constraint violation equality
			int tn1 = goodGroup.Count;
			int tn2 = badGroup.Count;
			goodSlackColumn = GoodSlackStart;
			for (i = 0; i < tn1; i++) {
				SetConstraintCoefficient(rrow, goodSlackColumn, tn1);
				goodSlackColumn++;
			}
			badSlackColumn = BadSlackStart;
			violationColumn = ViolationStart;
			for (i = 0; i < tn2; i++) {
				SetConstraintCoefficient(rrow, badSlackColumn, tn2);
				badSlackColumn++;
				SetConstraintCoefficient(rrow, violationColumn, -tn2);
				violationColumn++;
			}
			// Set the old constraint error value
			SetConstraintCoefficient(rrow, AllViolationStart, -tn2);
			SetConstraintCoefficient(rrow, AllSlackStart, tn1 + tn2);
			// Set the old constraint error and the constraint violation equality
			SetRightHandSide(rrow, 1);
			SetConstraintType(rrow, 1);

			// Objective weights are -1 per slack, +10 per violation, -big_m2 on all slack and
			// +big_m on all violation. Example with 40 good and 60 bad solutions: big_m 1000 and
			// big_m2 999.
			int violationWeight = 10;
			int slackWeight = 1;
			int big_m = 10 * (goodGroup.Count + badGroup.Count);
			int big_m2 = 10 * (goodGroup.Count + badGroup.Count) - 1;
			// Set the violation and constraint slack multipliers
			badSlackColumn = BadSlackStart;
			goodSlackColumn = GoodSlackStart;
			violationColumn = ViolationStart;
			for (i = 0; i < goodGroup.Count; i++) {
				SetObjectiveCoefficient(goodSlackColumn, -slackWeight);
				goodSlackColumn++;
			}
			for (i = 0; i < badGroup.Count; i++) {
				SetObjectiveCoefficient(badSlackColumn, -slackWeight);
				badSlackColumn++;
				SetObjectiveCoefficient(violationColumn, violationWeight);
				violationColumn++;
			}
			SetObjectiveCoefficient(AllSlackStart, -big_m2);
			SetObjectiveCoefficient(AllViolationStart, big_m);
		}
	}
}
