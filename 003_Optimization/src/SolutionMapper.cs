using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;

using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// A class that maps the solution to a
	/// Netlip problem formulation.
	/// </summary>
	internal class SolutionMapper : SimplexSolver
	{
		/// <summary>
		/// Scale factor. This number should be less than 1.0.
		/// </summary>
		private static double optimalityGapPerVariable = 0.01;

		protected internal SearchEngine problem;

		protected internal IList<com.qualavan.optquest.COptQuestVariable> variables;
		protected internal IList<com.qualavan.optquest.COptQuestVariable> constraintLinks;
		private string mapperName;

		internal SolutionMapper(SearchEngine def, string mapperName) : base(def.RandomSource, "SolutionMapper")
		{
			problem = def;
			this.mapperName = mapperName;

			// problem variables
			variables = def.GetVariablesByType(VariableClassifier.AllVariables);

			// or-constraint variables (only when the problem has or-constraints)
			if (def.GetOrConstraintCount() > 0)
			{
				// constraintLinks stays null when there are no or-constraints.
				// ApplyObjectiveAndCoefficients tests for that.
				constraintLinks = def.GetVariablesByType(VariableClassifier.IdVariables);
			}
		}

		/// <summary>
		/// Sets up the variables and the constraints of the netlip problem.
		/// </summary>
		internal virtual void Initialize()
		{
			// Counts are set first. Then ranges and rows are written against the netlip IDs those
			// counts cover.
			ConfigureVariables(0);
			ConfigureConstraints(0);
			SetVariableRanges();
			SetConstraintCoefficients();
		}

		/// <summary>
		/// This returns the number of netlip variables that are automatically
		/// generated so that the netlip problem can be mapped to our problem
		/// definition.
		/// </summary>
		/// <returns></returns>
		internal virtual int GetVariableCount()
		{
			return variables.Count;
		}

		/// <summary>
		/// Call this function if you derived from this class and are adding
		/// extra netlip variables to the automatically defined variables.
		/// </summary>
		/// <param name="extraVars">Number of extra netlip variables</param>
		internal virtual void ConfigureVariables(int extraVars)
		{
			SetVariableCount(variables.Count + extraVars);

			if (problem.StopOnSuccessfulMILP && problem.IsLinearProblem())
			{
				// The gap grows with the number of variables. With 0.01 per variable and 50
				// variables, the gap is 0.5.
				SetOptimalityGap(this.problem.SearchParameters.IP_GAP * this.variables.Count);
			}
			else
			{
				SetOptimalityGap(optimalityGapPerVariable * this.variables.Count);
			}
		}

		/// <summary>
		/// This must be called if you want to add extra constraints
		/// (not your original definition constraints).
		/// </summary>
		/// <param name="extraConstraints"></param>
		internal virtual void ConfigureConstraints(int extraConstraints)
		{
			int constraintCount = problem.GetConstraintCount();
			int orConstraintCount = problem.GetOrConstraintCount();
			// calculate netlipscale since it may be needed before we supply a solution
			foreach (com.qualavan.optquest.COptQuestConstraint o in problem.GetConstraints())
			{
				o.calculateNetlipScale();
			}
			foreach (com.qualavan.optquest.COptQuestOrConstraint aOrConstraint in problem.GetOrConstraints())
			{
				for (int i = 0; i < aOrConstraint.GetNumberOfConstraints(); i++)
				{
					aOrConstraint.GetConstraintAt(i).calculateNetlipScale();
				}
			}
			SetConstraintCount(constraintCount + orConstraintCount + extraConstraints);
		}

		/// <summary>
		/// Fires a function value evaluation.
		/// </summary>
		/// <returns></returns>
		internal virtual bool TryMapSolution(Solution theSolution, double[] coefficients)
		{
			ApplyObjectiveAndCoefficients(theSolution, coefficients);
			return ReadSolutionFromModel(theSolution);
		}

		/// <summary>
		/// Sets the netlip objective from the solution, or from the given
		/// coefficients when they are supplied.
		/// </summary>
		/// <param name="theSolution"></param>
		/// <param name="coefficients">objective coefficients, or null to use the solution</param>
		/// <returns></returns>
		internal virtual void ApplyObjectiveAndCoefficients(Solution theSolution, double[] coefficients)
		{
			if (problem.GetObjective().IsMaximize())
			{
				SetMaximize();
			}
			else
			{
				SetMinimize();
			}

			///////////////////////////////////////////////////////////////////
			// Activate the selected constraint of each or-constraint

			if (constraintLinks != null)
			{
				// The row at the link's first netlip ID is zeroed so that only the chosen
				// alternative's coefficients remain. The link variable's value, truncated to int,
				// selects that alternative.
				foreach (OrConstraintVariable link in constraintLinks)
				{
					ClearConstraintRow(link.GetFirstConstraintNetlipID());
					int choice = (int) theSolution.getVariableValue((com.qualavan.optquest.COptQuestVariable) link);
					SetConstraintRow(link.GetConstraint(choice));
				}
			}

			///////////////////////////////////////////////////////////////////
			// Create the objective function for the variables

			int index;
			double val;
			for (index = 0; index < variables.Count; ++index)
			{
				com.qualavan.optquest.COptQuestVariable v = variables[index];
				// Without coefficients, the solution's values become targets weighted by |40 *
				// Gaussian draw|. With coefficients, they become the objective instead.
				if (coefficients == null)
				{
					val = theSolution.getVariableValue(v);
					if (v is COptQuestDiscreteVariable)
					{
						// Discrete values are counted in steps from the lower bound. For lower 2,
						// step 0.5 and value 3.5, the result is 3.
						val = (val - v.GetLowerBound()) / v.GetStepSize();
					}
					SetVariableTarget(v.getNetlipID(), val);
					SetVariableTargetWeight(v.getNetlipID(), Math.Abs(40.0 * this.problem.RandomSource.NextGaussian()));
				}
				else
				{
					// coefficients is read from index 1, so variable k uses entry k+1 and entry 0
					// is never read.
					val = coefficients[index + 1];
					if (v is COptQuestDiscreteVariable)
					{
						// The netlip variable counts steps, so a per-unit coefficient is scaled to
						// a per-step one.
						val = val * v.GetStepSize();
					}
					SetObjectiveCoefficient(v.getNetlipID(), val);
				}
			}
		}

		/// <summary>
		/// Solves the netlip equations.
		/// </summary>
		/// <returns>failure or success</returns>
		internal virtual bool ReadSolutionFromModel(Solution theSolution)
		{
			ClearSolution();
			EnableTargets();
			Optimize("Solution Mapper");
			if (IsFeasible())
			{
				// need variable solution
				foreach (com.qualavan.optquest.COptQuestVariable v in variables)
				{
					double val = GetVariableValue(v.getNetlipID());
					if (v is COptQuestDiscreteVariable)
					{
						// Converts steps back to the variable's scale and snaps to the nearest
						// step. For lower 2, step 0.5 and solver value 2.8: 3.4 is 2.8 steps,
						// adding 0.5 truncates to 3, and the result is 3.5.
						val = val * v.GetStepSize() + v.GetLowerBound();
						int integerLocation = (int)(0.5 + ((val - v.GetLowerBound())/v.GetStepSize()));
						val = v.GetLowerBound() + integerLocation*v.GetStepSize();
					}
					theSolution.setVariableValue(v, val);
				}
				int index;
				///////////////////////////////////////////////////////
				// calculate the calculated variable of each constraint
				// and check that the constraint is feasible
				int constraintCount = problem.GetPendingConstraintCount();
				for (index = 0; index < constraintCount; ++index)
				{
					com.qualavan.optquest.COptQuestConstraint constraint = problem.GetPendingConstraintAt(index);
					theSolution.setVariableValue(constraint.getCalculatedVariable(), constraint.calculateVariable(theSolution));
					if (!constraint.isFeasible(theSolution, false))
					{
						return false;
					}
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the type and the bounds of each netlip variable.
		/// Discrete variables are counted in steps from zero.
		/// </summary>
		internal virtual void SetVariableRanges()
		{
			foreach (com.qualavan.optquest.COptQuestVariable variable in variables)
			{
				int index = variable.getNetlipID();
				if (variable is COptQuestDiscreteVariable)
				{
					SetVariableInteger(index, true);
					// The upper bound is the number of steps: range 3 with step 0.5 gives 6. A
					// count just below a whole number is raised to it so rounding error does not
					// lose the last step. Any other fraction is truncated, so 5.5 gives 5.
					double count = variable.getVarRange()/variable.GetStepSize();
					double fCount = System.Math.Ceiling(count);
					if (SearchEngine.IsNear(count, fCount))
					{
						count = fCount;
					}
					int intValue = (int) count;
					SetVariableLowerBound(index, 0.0);
					SetVariableUpperBound(index, intValue);
				}
				else
				{
					// binary
					if (problem.SearchParameters.bZEROONEDISCRETE && variable.isZeroOne())
					{
						SetVariableInteger(index, true);
					}
					else
					{
						SetVariableInteger(index, false);
					}
					SetVariableLowerBound(index, variable.GetLowerBound());
					SetVariableUpperBound(index, variable.GetUpperBound());
				}
			} // end of foreach
		}

		internal virtual void SetConstraintCoefficients()
		{
			foreach (COptQuestConstraint aConstraint in problem.GetConstraints())
			{
				// The scale is recomputed just before the row that divides by it is written.
				aConstraint.calculateNetlipScale();
				SetConstraintRow(aConstraint);
			}
		}

		internal virtual void SetConstraintRow(com.qualavan.optquest.COptQuestConstraint theConstraint)
		{
			com.qualavan.optquest.COptQuestVariable calcVariable;
			double coefficient;
			// The right-hand side and every coefficient are divided by the same netlip scale.
			double calculatedPart = theConstraint.getNetlipScale();
			if (theConstraint is COptQuestLEConstraint)
			{
				// Type codes: 0 for LE, 1 for EQ, and 2 for any other constraint class.
				SetConstraintType(theConstraint.getNetlipID(), 0);
			}
			else if (theConstraint is COptQuestEQConstraint)
			{
				SetConstraintType(theConstraint.getNetlipID(), 1);
			}
			else
			{
				SetConstraintType(theConstraint.getNetlipID(), 2);
			}
			SetRightHandSide(theConstraint.getNetlipID(), theConstraint.getNetlipRHS()/calculatedPart);

			foreach (ConstraintTerm aVarField in theConstraint.getTerms())
			{
				calcVariable = aVarField.getVariable();
				coefficient = aVarField.getCoefficient();
				if (calcVariable is COptQuestDiscreteVariable)
				{
					// Discrete columns count steps, so the coefficient is scaled per step before
					// the netlip scale is applied.
					coefficient = coefficient * calcVariable.GetStepSize();
				}
				coefficient = coefficient/calculatedPart;
				SetConstraintCoefficient(theConstraint.getNetlipID(), calcVariable.getNetlipID(), coefficient);
			}
		}

		internal virtual void ClearConstraintRow(int NetlipID)
		{
			int varCount = variables.Count;
			for (int index = 0; index < varCount; ++index)
			{
				// Netlip variable columns are numbered 1..varCount here.
				SetConstraintCoefficient(NetlipID, index + 1, 0.0);
			}
		}

		internal virtual void ClearVariableCoefficients()
		{
			int varCount = variables.Count;
			for (int index = 0; index < varCount; ++index)
			{
				// The objective columns also run 1..varCount.
				SetObjectiveCoefficient(index + 1, 0.0);
			}
		}

		internal virtual string GetMapperName()
		{
			return mapperName;
		}
	}
}
