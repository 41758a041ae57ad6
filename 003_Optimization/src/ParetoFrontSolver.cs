/*
 * Builds a linear program over the elite pool and solves it with the inherited simplex routines.
 * Solve returns false at once for a single-objective definition. Otherwise it sets the dimensions,
 * then the bounds, the constraint rows and the objective, and then optimizes; it returns false if
 * the result is infeasible. Rows and variables are numbered from 1. Variable 1 carries the
 * objective, and variables 2 onward hold one weight per objective.
 */
namespace Optimization
{
	using COptQuestMultiObjective = com.qualavan.optquest.COptQuestMultiObjective;
	using COptQuestSingleObjective = com.qualavan.optquest.COptQuestSingleObjective;

	/// <summary>
	/// Sets up and solves a linear program that compares a solution
	/// with the solutions of the elite pool on all objectives.
	/// </summary>
	internal class ParetoFrontSolver : SimplexSolver
	{
		protected internal SearchEngine Definition;

		internal ParetoFrontSolver(SearchEngine def) : base(def.RandomSource, "ParetoSolver")
		{
			this.Definition = def;
		}

		internal virtual bool Solve(Solution sol)
		{
			if (Definition.IsSingleObjective())
			{
				return false;
			}

			COptQuestMultiObjective multObj = (COptQuestMultiObjective)Definition.GetObjective();
			// Dimensions go first because the later setters index rows and columns by these
			// counts.
			setDimensions(multObj);
			setVariableBounds(multObj);
			setConstraints(multObj, sol);
			setObjective(multObj);

			this.Optimize("ParetoSolver");

			if (!this.IsFeasible())
			{
				return false;
			}

			return true;
		}

		internal override double GetObjectiveValue()
		{
			// Variable 1 is the only variable with a nonzero objective coefficient, so its value
			// is the objective of the linear program.
			return GetVariableValue(1);
		}

		private void setDimensions(COptQuestMultiObjective multObj)
		{
			SetVariableCount(multObj.GetObjectiveCount() + 1);
			// There is one row per elite solution, plus a final row over the objective weights.
			SetConstraintCount(Definition.GetElitePool().GetCount() + 1);
			SetObjectiveConstant(0.0);
		}

		private void setVariableBounds(COptQuestMultiObjective multObj)
		{
			// first variable
			SetVariableInteger(1, false);
			SetVariableLowerBound(1, 0.0);
			SetVariableUpperBound(1, int.MaxValue);

			// one variable per objective
			for (int i = 0; i < multObj.GetObjectiveCount(); i++)
			{
				SetVariableInteger(2 + i, false);
				SetVariableLowerBound(2 + i, 0.0);
				SetVariableUpperBound(2 + i, int.MaxValue);
			}
		}

		private void setObjective(COptQuestMultiObjective multObj)
		{
			ClearObjective();
			SetObjectiveCoefficient(1, 1.0);
			for (int i = 0; i < multObj.GetObjectiveCount(); i++)
			{
				SetObjectiveCoefficient(2 + i, 0.0);
			}
		}

		private void setConstraints(COptQuestMultiObjective multObj, Solution sol)
		{
			for (int i = 0; i < Definition.GetElitePool().GetCount(); i++)
			{
				Solution rsSolution = Definition.GetElitePool().GetSolutionAt(i);
				SetConstraintCoefficient(i + 1, 1, 1.0);
				for (int j = 0; j < multObj.GetObjectiveCount(); j++)
				{
					COptQuestSingleObjective objective = multObj.GetObjectiveAt(j);
					// The sign makes a positive coefficient mean that sol is better on objective
					// j. For example, when minimizing, sol at 3 and the elite solution at 5 give
					// 3-5=-2, which is negated to 2.
					double constraintDiff = sol.getObjectiveValue(objective) - rsSolution.getObjectiveValue(objective);
					if (multObj.GetObjectiveAt(j).IsMinimize())
					{
						constraintDiff = -constraintDiff;
					}
					SetConstraintCoefficient(i + 1, 2 + j, constraintDiff);
				}
				SetRightHandSide(i + 1, 0.0);
				SetConstraintType(i + 1, 2);
			}

			// The last row leaves out variable 1 and sums the objective weights against a
			// right-hand side of 1.
			SetConstraintCoefficient(Definition.GetElitePool().GetCount() + 1, 1, 0.0);
			for (int j = 0; j < multObj.GetObjectiveCount(); j++)
			{
				SetConstraintCoefficient(Definition.GetElitePool().GetCount() + 1, 2 + j, 1.0);
			}
			SetRightHandSide(Definition.GetElitePool().GetCount() + 1, 1.0);
			SetConstraintType(Definition.GetElitePool().GetCount() + 1, 1);
		}
	}
}
