using C=com.qualavan.optquest;

namespace Optimization {
	internal class OptFolioSolver : SolutionMapper {
		
		internal OptFolioSolver(SearchEngine def) : base(def, "OptFolio Solver") {
		}
		
		internal virtual void ConfigureProblem(int extraVars, int extraCons) {
			SetVariableCount(this.variables.Count + extraVars);
			int numCons = this.problem.GetConstraintCount();
			int orConstraintCount = this.problem.GetOrConstraintCount();
			// Each or-constraint adds one row on top of the ordinary constraints and the caller's
			// extra ones.
			SetConstraintCount(numCons + orConstraintCount + extraCons);
			SetVariableRanges();
			SetConstraintCoefficients();
		}
		
		internal override void ApplyObjectiveAndCoefficients(Solution theSolution, double[] coefficients) {
			
			// set the optimization direction
			if (this.problem.GetObjective().IsMaximize()) {
				SetMaximize();
			}
			else {
				SetMinimize();
			}
			
			// set the constraint rows of the or-constraint variables from the solution
			if (this.constraintLinks != null) {
				// The solution's value for each or-variable, truncated to int, selects which
				// alternative constraint fills that variable's row. The row is cleared first
				// because the selected alternative can change from one solution to the next.
				foreach(OrConstraintVariable orVariable in this.constraintLinks) {
					
					// clear the variable's constraint row
					ClearConstraintRow(orVariable.GetFirstConstraintNetlipID());
					
					// fill in the row of the constraint chosen by the solution
					int index = (int)theSolution.getVariableValue(orVariable);
					C.COptQuestConstraint constraint = orVariable.GetConstraint(index);
					SetConstraintRow(constraint);
				}
			}
		}
	}
}
