using System;
using System.Collections.Generic;

using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

namespace Optimization {
	/// <summary>
	/// Direction from one solution to another, with per-variable deltas and snapped values indexed
	/// by variable ID. Arrays are one longer than the counts, so an ID equal to the count fits.
	/// </summary>
	internal class SolutionDirection {
		/// <summary>
		/// Array of variables
		/// </summary>
		private IList<COptQuestVariable> variables;

		/// <summary>
		/// OptQuest model
		/// </summary>
		internal SearchEngine Definition;

		/// <summary>
		/// Difference between two points in each dimension
		/// </summary>
		internal double[] Deltas;

		/// <summary>
		/// Real values for each variable with this move, may be beyond constraint set
		/// </summary>
		internal double[] NewValues;

		/// <summary>
		/// Variable hit it's bounds
		/// </summary>
		internal bool[] AtBound;

		/// <summary>
		/// Constraints that were hit
		/// </summary>
		internal bool[] ConstraintHit;

		/// <summary>
		/// New move to search
		/// </summary>
		/// <param name="def">          optquest def </param>
		/// <param name="fromSoln">     From Solution </param>
		/// <param name="toSoln">       To Solution </param>
		internal SolutionDirection(SearchEngine def, Solution fromSoln, Solution toSoln) {
			Definition = def;
			Deltas = new double[Definition.GetVariableCount() + 1];
			NewValues = new double[Definition.GetVariableCount() + 1];
			AtBound = new bool[Definition.GetVariableCount() + 1];
			for (int i = 0; i <= Definition.GetVariableCount(); i++)
				AtBound[i] = false;
			ConstraintHit = new bool[Definition.GetConstraintCount() + 1];
			for (int i = 0; i <= Definition.GetConstraintCount(); i++)
				ConstraintHit[i] = false;
			variables = Definition.GetVariablesByType(VariableClassifier.AllVariables);
			ComputeDeltas(fromSoln, toSoln);
		}

		/// <summary>
		/// Generate the distance table </summary>
		/// <param name="fromSoln"> From Solution </param>
		/// <param name="toSoln"> To Solution </param>
		private void ComputeDeltas(Solution fromSoln, Solution toSoln) {
			foreach (COptQuestVariable v in variables) {
				Deltas[v.getID()] = toSoln.getVariableValue(v) - fromSoln.getVariableValue(v);
			}
		}

		/// <summary>
		/// Getter for distance </summary>
		/// <param name="var"> variable to query </param>
		/// <returns> distance </returns>
		internal virtual double GetDelta(com.qualavan.optquest.COptQuestVariable var) {
			return Deltas[var.getID()];
		}

		/// <summary>
		/// Getter for new value found this round for nearest infeasibility
		/// </summary>
		/// <param name="var"> variable to query <returns> The new value </returns></param>
		internal virtual double GetNewValue(com.qualavan.optquest.COptQuestVariable var) {
			return NewValues[var.getID()];
		}

		/// <summary>
		/// Tells whether or not variable hit it's bounds
		/// </summary>
		/// <param name="var"> variable to query </param>
		internal virtual bool IsAtBound(com.qualavan.optquest.COptQuestVariable var) {
			return AtBound[var.getID()];
		}

		/// <summary>
		/// Tells whether or not constraint hit it's bounds
		/// </summary>
		/// <param name="index"> constraint to query </param>
		internal virtual bool IsConstraintHit(int index) {
			return ConstraintHit[index];
		}

		/// <summary>
		/// Checks whether all the variables in this move are frozen
		/// </summary>
		internal virtual bool AllAtBound() {
			foreach (COptQuestVariable v in variables) {
				if (!AtBound[v.getID()]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks whether or not all of the distances are <code>0</code>
		/// </summary>
		internal virtual bool IsZeroDirection() {
			foreach (COptQuestVariable v in variables) {
				if (Math.Abs(Deltas[v.getID()]) > SearchEngine.Tolerance) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Calculates the scale between feasibility and infeasibility along the search vector </summary>
		/// <param name="s1"> Solution </param>
		internal virtual double MaxStep(Solution s1) {
			// MaxStep returns the smallest positive multiple of Deltas that takes a free variable
			// from s1 to one of its bounds. Example: value 2, bounds 0 and 10 and delta 4 give 2,
			// because the -0.5 toward the lower bound is ignored.
			if (IsZeroDirection()) {
				return 0;
			}
			double scale = 1e+25;
			foreach (COptQuestVariable v in variables) {
				if (IsAtBound(v)) {
					continue;
				}
				double t = 0;
				// Near-zero deltas are skipped so the division below never uses them.
				if (SearchEngine.IsNear(GetDelta(v), 0)) {
					continue;
				}
				t = (v.GetUpperBound() - s1.getVariableValue(v)) / GetDelta(v);
				if (t > 0 && t < scale) {
					scale = t;
				}
				t = (v.GetLowerBound() - s1.getVariableValue(v)) / GetDelta(v);
				if (t > 0 && t < scale) {
					scale = t;
				}
			}
			// A step below 1e-05, or no bound found at all, yields 0.
			if (scale < 1e-05 || scale > 1e+24) {
				scale = 0;
			}
			return scale;
		}

		/// <summary> Calculate newValues given factor adjustment
		/// 
		/// </summary>
		/// <param name="s1"> Solution </param>
		/// <param name="factor"></param>
		internal virtual void ApplyStep(Solution s1, double factor) {
			// Only variables landing within IsNear of a bound are snapped and flagged; NewValues
			// of the others is left untouched. AtBound is never cleared once set.
			foreach (COptQuestVariable v in variables) {
				double nVal = s1.getVariableValue(v) + Deltas[v.getID()] * factor;
				if (SearchEngine.IsNear(nVal, v.GetUpperBound())) {
					NewValues[v.getID()] = v.GetUpperBound();
					AtBound[v.getID()] = true;
				} else if (SearchEngine.IsNear(nVal, v.GetLowerBound())) {
					NewValues[v.getID()] = v.GetLowerBound();
					AtBound[v.getID()] = true;
				}
			}
		}

		/// <summary>
		/// Marks the variables of the constraints that the step reaches </summary>
		/// <param name="s1"> Solution </param>
		/// <param name="factor"> Scale </param>
		internal virtual void ApplyConstraintStep(Solution s1, double factor) {
			// Tiny, NaN and infinite factors leave every flag unchanged.
			if (factor < 1e-05 || double.IsNaN(factor) || double.IsInfinity(factor)) {
				return;
			}
			for (int i = 0; i < Definition.GetConstraintCount(); i++) {
				COptQuestConstraint con = Definition.GetConstraint(i);
				double cval = 0;
				double c2 = 0;
				for (int j = 0; j < con.GetNumberOfVariables(); j++) {
					COptQuestVariable var = con.GetVariableAt(j);
					double coeff = con.GetCoefficientAt(j);
					cval += coeff * s1.getVariableValue(var);
					c2 += coeff * Deltas[var.getID()];
				}
				// The constraint's left side after the step is cval + c2 * factor. Example: 6 + 2
				// * 2 reaching a right-hand side of 10 freezes all of its variables at their
				// stepped values.
				double cnew = (cval + (c2 * factor));
				double actualRHS = con.GetRHS();
				if (SearchEngine.IsNear(cnew, actualRHS)) {
					for (int j = 0; j < con.GetNumberOfVariables(); j++) {
						COptQuestVariable var = con.GetVariableAt(j);
						NewValues[var.getID()] = s1.getVariableValue(var) + (Deltas[var.getID()] * factor);
						AtBound[var.getID()] = true;
						ConstraintHit[i] = true;
					}
				}
			}
		}

		/// <summary>
		/// Moves the variables of the solution along the direction </summary>
		/// <param name="atConstraints"> Solution to adjust </param>
		/// <param name="multiplier"> Adjust the variables by this multipler along the vector we are working on </param>
		internal virtual void MoveSolution(Solution atConstraints, double multiplier) {
			// Frozen variables take their recorded values; all others move by multiplier * delta.
			foreach (COptQuestVariable v in Definition.GetVariables()) {
				if (IsAtBound(v)) {
					atConstraints.setVariableValue(v, GetNewValue(v));
				} else {
					double newValue = atConstraints.getVariableValue(v) + (multiplier * GetDelta(v));
					atConstraints.setVariableValue(v, newValue);
				}
			}
		}
	}
}
