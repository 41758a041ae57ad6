/*
 * Fits a linear least-squares model of the objective against the variable values over the most
 * recent history solutions, then passes the coefficients to the shared SolutionMapper, which tries
 * to map them to a new solution. Generate runs only when the solver is enabled, the variable count
 * is within the limit, and more than sampleSize iterations have passed since the last run recorded
 * in the shared RegressionState. The or-constraint variables in orVariables are not regressed;
 * each one instead gets the level seen most often in the sample, using an OrVariableTracker. After
 * each attempt the sample multiplier grows.
 */
using System;
using System.Collections.Generic;
namespace Optimization
{
	using com.qualavan.optquest;

	using Variable = com.qualavan.optquest.COptQuestVariable;

	internal class RegressionSolver : SolutionGenerator
	{
		private double[] coefficients;
		private readonly IList<Variable> orVariables;
		private OrVariableTracker[] orTrackers;
		private readonly RegressionState regressionState;
		private readonly int sampleSize;

		internal RegressionSolver(SearchEngine def, double varPrecision, RegressionState regressionData) : base(def, varPrecision)
		{
			this.regressionState = regressionData;

			orVariables = def.GetVariablesByType(VariableClassifier.IdVariables);
			// For example, 8 variables × 2.0 gives 16. The field is readonly, so the growth of
			// REGRESSION_MULT in Generate only affects solvers built later.
			this.sampleSize = (int)(variables.Count * searchParameters.REGRESSION_MULT);
		}

		protected internal override bool IsEnabled()
		{
			if (!searchParameters.bREGRESSIONANALYSIS)
			{
				return false;
			}
			if (problemVariables.HasPermutationVariables())
			{
				return false;
			}
			if (problemVariables.HasIdVariables())
			{
				return false;
			}
			return true;
		}

		private bool IsDue()
		{
			// With the last run at 40 and a sampleSize of 16, the next run can happen from
			// iteration 57. The initial -1 allows a first run at iteration sampleSize.
			if (definition.CurrentIteration <= regressionState.lastRegressionIteration + sampleSize)
			{
				return false;
			}
			if (variables.Count > searchParameters.REGRESSION_MAX_VARIABLES)
			{
				return false;
			}
			return true;
		}

		public override void Generate()
		{
			if (!IsEnabled())
			{
				return;
			}
			if (!IsDue())
			{	// too soon or too many variables
				return;
			}

			// The window covers the last sampleSize solutions. For example, 30 solutions and a
			// sample of 16 start at index 14.
			int solutionBegin = 0;
			int solutionCount = historyPool.GetSolutionCount();
			if (solutionCount > sampleSize)
			{
				solutionBegin = solutionCount - sampleSize;
			}

			// we need at least two solutions for analysis
			if (solutionCount < 2)
			{
				return;
			}

			if (ComputeRegression(solutionBegin, solutionCount))
			{
				Solution sol = new Solution(definition);
				// Created lazily and stored on the definition, so it is shared.
				if (definition.SolutionMapper == null)
				{
					definition.SolutionMapper = new SolutionMapper(definition, "SolutionMapper");
					definition.SolutionMapper.Initialize();
				}

				// now round the OrRequirements
				if (orVariables.Count > 0)
				{
					for (int i = 0; i < orVariables.Count; i++)
					{
						OrConstraintVariable var = (OrConstraintVariable)orVariables[i];
						sol.setVariableValue(var, orTrackers[i].GetMostFrequent());
					}
				}

				if (problemVariables.HasDesignVariables())
				{
					CopyDesignVariables(sol);
				}

				// if unique and feasible
				if (definition.SolutionMapper.TryMapSolution(sol, coefficients))
				{
					sol.setSolutionInfo(new SolutionInfo(SolutionInfo.Regression, definition.CurrentIteration, solutionPool.GetSolutions()));
					TryAddSolution(sol);
					if (traceEnabled)
					{
						DebugLog.WriteText("\nRegression added the following solution");
						DebugLog.WriteSolution(sol);
					}
				}
				else
				{
					if (traceEnabled)
					{
						DebugLog.WriteText("\nSolutionMapper could not find feasible solution for the following solution from regression.");
						DebugLog.WriteSolution(sol);
					}
				}
			}
			// Recorded even when the regression or the mapping fails.
			regressionState.lastRegressionIteration = definition.CurrentIteration; // we will only try this every so often

			// The multiplier grows by 1.5 each time, capped at 5, for example 2, then 3, then 4.5,
			// then 5.
			searchParameters.REGRESSION_MULT = System.Math.Min(1.5 * searchParameters.REGRESSION_MULT, 5);
		}

		private bool ComputeRegression(int solutionBegin, int solutionCount)
		{
			Solution sol;

			Variable var;
			// Rows and columns are filled from index 1, so row 0 and column 0 stay zero. A missing
			// history solution also leaves its row zero.
			int nVar = variables.Count + 1; // dependent + variables
			double[][] matX = new double[solutionCount - solutionBegin + 1][];
			for (int i = 0; i < solutionCount - solutionBegin + 1; i++)
			{
				matX[i] = new double[nVar + 1];
			}

			coefficients = new double[nVar]; // regression coefficient

			int orVarCount = orVariables.Count;
			if (orVarCount > 0)
			{
				orTrackers = new OrVariableTracker[orVarCount];
				for (int varIdx = 0; varIdx < orVariables.Count; varIdx++)
				{
					OrConstraintVariable orVar = (OrConstraintVariable)orVariables[varIdx];
					orTrackers[varIdx] = new OrVariableTracker(this, orVar);
				}
			}

			double[] vecY = new double[solutionCount - solutionBegin + 1];
			int solIdx = 1;
			for (int solNo = solutionBegin; solNo < solutionCount; solNo++)
			{
				// History solutions are looked up by iteration number, which starts at 1.
				sol = historyPool.GetByIteration(solNo + 1);
				if (sol != null)
				{
					matX[solIdx][1] = 1.0; //y intercept;
					int iXVar = 0;
					for (int curVarIdx = 2; curVarIdx <= nVar; curVarIdx++)
					{
						var = variables[iXVar++];
						matX[solIdx][curVarIdx] = sol.getVariableValue(var);
					}

					vecY[solIdx] = sol.getObjectiveValue();
					// validate and track the oRVariableRegression
					if (orVarCount > 0)
					{
						for (int varIdx = 0; varIdx < orVariables.Count; varIdx++)
						{
							OrConstraintVariable orVar = (OrConstraintVariable)orVariables[varIdx];
							orTrackers[varIdx].Record(sol.getVariableValue(orVar));
						}

						// With or-variables present, one infeasible sampled solution abandons the
						// fit. A feasible but invalid one throws.
						if (sol.isFeasible())
						{
							if (!sol.isValidSolution())
							{
								throw new COptQuestException(-10000, "OQRegression() Solution is not valid.");
							}
						}
						else
						{
							return false;
						}
					}

					solIdx++;
				}
			}

			LinearAlgebra.Matrix X = new LinearAlgebra.Matrix(matX);
			LinearAlgebra.Matrix y = (new LinearAlgebra.Matrix(new double[][]{vecY})).Transpose();

			double[] interceptAndCoefficients = X.Solve(y).Transpose().GetArray()[0];

			// Entry 0 of the result is dropped, so coefficients[0] is the intercept and
			// coefficients[k] belongs to the k-th variable.
			Array.Copy(interceptAndCoefficients, 1, coefficients, 0, interceptAndCoefficients.Length - 1);

			return true;
		}


		internal class OrVariableTracker
		{
			private readonly RegressionSolver owner;
			internal double[] levels;

			internal int[] counts;

			internal OrVariableTracker(RegressionSolver outerInstance, OrConstraintVariable orVar)
			{
				this.owner = outerInstance;
				levels = new double[orVar.GetValueCount()];
				counts = new int[orVar.GetValueCount()];
				int idx = 0;
				// Levels run from the lower bound in steps up to the upper bound, with a 1e-05
				// allowance so accumulated rounding keeps the last level. There are at most
				// GetValueCount levels; 0 to 1 in steps of 0.25 gives 5.
				for (double dbl = orVar.GetLowerBound(); dbl <= orVar.GetUpperBound() + 1e-05; dbl += orVar.GetStepSize())
				{
					if (idx < levels.Length)
					{
						levels[idx++] = dbl;
					}
				}
			}

			internal virtual void Record(double Value)
			{
				for (int i = 0; i < levels.Length; i++)
				{
					// A value must match a level within 1e-05; any other value throws.
					if (System.Math.Abs(Value - levels[i]) < 1e-05)
					{
						counts[i]++;
						return;
					}
				}
				throw new COptQuestException(-10000, "Regression: Or variable value incorrect");
			}

			internal virtual double GetMostFrequent()
			{
				int iMaxIdx = 0;
				int max = counts[iMaxIdx];
				for (int i = 0; i < levels.Length; i++)
				{
					// Ties keep the lowest level, and with all counts zero the first level is
					// returned.
					if (counts[i] > max)
					{
						iMaxIdx = i;
						max = counts[i];
					}
				}

				return levels[iMaxIdx];
			}

		}
	}

}
