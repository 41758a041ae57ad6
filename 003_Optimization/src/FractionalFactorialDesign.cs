using System;
using System.Collections.Generic;

using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

//
//     Builds the design of experiment solutions: full factorial designs,
//     two-level fractional factorial designs and main-effect analysis.
//

namespace Optimization {
	/// <summary>
	/// Builds DOE solutions from the DOE bounds of the non-ID variables: templates, full
	/// factorials, two-level orthogonal arrays, and main-effect solutions.
	/// </summary>
	internal class FractionalFactorialDesign : SolutionGenerator {
		/// <summary>
		/// All of the variables
		/// </summary>
		private IList<COptQuestVariable> factors;

		internal const int DesignFullFactorial = 1;
		internal const int DesignFractional = 2;
		internal const int DesignCentral = 3;

		/// <summary>
		/// Interaction columns of the fractional design
		/// </summary>
		private int[][] interactionColumns;

		/// <summary>
		/// Max number of solutions to create per round
		/// </summary>
		internal int MaxAttempts = 8192;

		internal FractionalFactorialDesign(SearchEngine def, double varPrecision) : base(def, varPrecision) {
			factors = def.GetVariablesByType(VariableClassifier.NonIdVariables);
		}

		protected internal override bool IsEnabled() {
			return searchParameters.bDOE;
		}

		internal virtual void AddExperiments(Template exp) {
			if (!IsEnabled()) {
				return;
			}
			for (int i = 0; i < exp.GetRowCount(); i++) {
				Solution sol = new Solution(definition);
				sol.setSolutionInfo(new SolutionInfo(SolutionInfo.Doe));
				// Each row character is one factor's level, in factor order. Spaces are removed
				// from delimited rows first, and factors past the row length keep their values.
				int[] levels = GetLevels(exp, i);
				for (int j = 0; j < levels.Length; j++) {
					COptQuestVariable var = factors[j];
					double rVal = GetLevelValue(var, levels[j], exp.LevelCount);
					sol.setVariableValue(var, rVal);
				}
				TryAddSolution(sol);
			}
		}

		private int[] GetLevels(Template exp, int experiementId) {
			String binStr = exp.GetRow(experiementId);
			if (exp.IsDelimited) {
				binStr = TextUtil.RemoveSpaces(binStr);
			}
			int[] result = new int[binStr.Length];
            for (int j = 0; j < binStr.Length; j++)
                result[j] = (int)char.GetNumericValue(binStr[j]);
			return result;
		}

		internal virtual void AnalyzeMainEffects() {
			if (!IsEnabled()) {
				return;
			}
			if (problemVariables.HasDesignVariables() || problemVariables.HasPermutationVariables()) {
				return;
			}
			int varCount = factors.Count;
			double[] avgUpperObj = new double[varCount];
			int[] cntUpperObj = new int[varCount];
			double[] avgLowerObj = new double[varCount];
			int[] cntLowerObj = new int[varCount];
			for (int i = 0; i < historyPool.GetSolutionCount(); i++) {
				Solution sol = historyPool.GetSolutionAt(i);
				SolutionInfo solInfo = sol.getSolutionInfo();
				if (solInfo == null) {
					continue;
				} else if (solInfo.GetAlgorithm() != 30) {
					continue;
				}
				// FACTORIAL CALCULATIONS
				for (int j = 0; j < factors.Count; j++) {
					COptQuestVariable var = factors[j];
					double val = sol.getVariableValue(var);
					// Upper
					if (SearchEngine.IsNear(val, var.GetDOEUpperBound())) {
						// A value within IsNear of both bounds counts toward both averages.
						avgUpperObj[j] += sol.getPenalizedObjectiveValue();
						cntUpperObj[j]++;
					}
					// Lower
					if (SearchEngine.IsNear(val, var.GetDOELowerBound())) {
						avgLowerObj[j] += sol.getPenalizedObjectiveValue();
						cntLowerObj[j]++;
					}
				}
			}
			Solution factSolUpper = new Solution(definition);
			factSolUpper.setSolutionInfo(new SolutionInfo(SolutionInfo.DoeRuleOne));
			Solution factSolLower = new Solution(definition);
			factSolLower.setSolutionInfo(new SolutionInfo(SolutionInfo.DoeRuleTwo));
			Solution factSolAvg = new Solution(definition);
			factSolAvg.setSolutionInfo(new SolutionInfo(SolutionInfo.DoeRuleThree));
			// FACTORIAL CALCULATIONS
			double avgEffectAvg = 0;
			double[] lAvg = new double[varCount];
			double[] uAvg = new double[varCount];
			for (int i = 0; i < factors.Count; i++) {
				COptQuestVariable var = factors[i];
				// A factor never seen at a bound keeps an average of 0 for that bound.
				if (cntUpperObj[i] != 0) {
					uAvg[i] = avgUpperObj[i] / cntUpperObj[i];
				}
				if (cntLowerObj[i] != 0) {
					lAvg[i] = avgLowerObj[i] / cntLowerObj[i];
				}
				double difAvg_d = uAvg[i] - lAvg[i];
				avgEffectAvg += difAvg_d;
				// factSolUpper takes each factor's better-averaging bound and factSolLower the
				// worse one. Ties put factSolUpper at the upper bound.
				if (definition.GetObjective().IsMinimize()) {
					if (lAvg[i] < uAvg[i]) {
						factSolUpper.setVariableValue(var, var.GetDOELowerBound());
						factSolLower.setVariableValue(var, var.GetDOEUpperBound());
					} else {
						factSolUpper.setVariableValue(var, var.GetDOEUpperBound());
						factSolLower.setVariableValue(var, var.GetDOELowerBound());
					}
				} else {
					if (lAvg[i] > uAvg[i]) {
						factSolUpper.setVariableValue(var, var.GetDOELowerBound());
						factSolLower.setVariableValue(var, var.GetDOEUpperBound());
					} else {
						factSolUpper.setVariableValue(var, var.GetDOEUpperBound());
						factSolLower.setVariableValue(var, var.GetDOELowerBound());
					}
				}
			}

			// Use statistics to create a middle median to compare other results too
			double stdDevDiffAvg = 0;
			// Mean and sample standard deviation of the effects (upper average - lower average).
			// Example: effects 6, 0 and -3 give mean 1 and deviation about 4.58, so only the first
			// factor goes to its upper bound and the others to the midpoint. With a single factor,
			// the division by zero yields NaN, and every factor goes to the midpoint.
			double sum1 = varCount;
			double meanDiffAvg = avgEffectAvg / sum1;
			for (int j = 0; j < sum1; j++) {
				double dif_avg = uAvg[j] - lAvg[j];
				stdDevDiffAvg += ((dif_avg - meanDiffAvg) * (dif_avg - meanDiffAvg));
			}
			stdDevDiffAvg = stdDevDiffAvg / (sum1 - 1);
			stdDevDiffAvg = Math.Sqrt(stdDevDiffAvg);
			// Get the greater and lesser values
			for (int j = 0; j < factors.Count; j++) {
				COptQuestVariable var = factors[j];
				double dif_avg = uAvg[j] - lAvg[j];
				if (dif_avg > (meanDiffAvg + stdDevDiffAvg)) {
					factSolAvg.setVariableValue(var, var.GetDOEUpperBound());
				} else if (dif_avg < (meanDiffAvg - stdDevDiffAvg)) {
					factSolAvg.setVariableValue(var, var.GetDOELowerBound());
				} else {
					factSolAvg.setVariableValue(var, GetMidValue(var));
				}
			}
			TryAddSolution(factSolUpper);
			TryAddSolution(factSolLower);
			TryAddSolution(factSolAvg);
		}

		/// <summary>
		/// Do a two level fractional factorial design
		/// </summary>
		public override void Generate() {
			if (!IsEnabled()) {
				return;
			}
			BuildOrthogonalArray(false);
		}

		/// <summary> </summary>
		/// <param name="numFactorialLevels">  The L in R_k and L^k, 2 is the default  </param>
		/// <param name="lastPoint">   The last solution used </param>
		/// 
		/// <returns> The last solution created, if too many points, return the last point we were looking at </returns>
		internal virtual int GenerateUniformPoints(int numFactorialLevels, int lastPoint) {
			// Number of experiments we create per round

			// Suppose that we have an optimization problem that involves k factors and we wish to use
			// full factorial designs. Furthermore, we are going to start with all factors at L = 2 levels
			// (initially the lower and upper level settings). This experiment involves 2^k runs.
			int i = 0;
			// Only solutions that TryAddSolution accepts count toward MaxAttempts. Rejected points
			// still advance lastPoint.
			while (i < MaxAttempts) {
				// Last point, but get next solution in list
				int point = lastPoint + 1;
				Solution sol = new Solution(definition);
				sol.setSolutionInfo(new SolutionInfo(SolutionInfo.Doe));
				foreach (COptQuestVariable var in variables) {
					int val = point % numFactorialLevels;
					double rVal = GetLevelValue(var, val, numFactorialLevels);
					sol.setVariableValue(var, rVal);
					point = point / numFactorialLevels;
				}
				if (TryAddSolution(sol)) {
					i++;
				}
				lastPoint++;
				// The caller passes the returned index back in to resume from the next point.
				if (lastPoint >= Math.Pow(numFactorialLevels, factors.Count) - 1) {
					return lastPoint;
				}
			}
			return lastPoint;
		}

		/// <summary>
		/// Do one experiment as designed by this method </summary>
		/// <param name="bCheck"> if we're checking for feasibility only    </param>
		/// <returns> whether or not this works </returns>
		internal virtual bool BuildOrthogonalArray(bool bCheck) {
			int numvars = factors.Count;
			// An orthogonal array needs at least 2 and at most DOE_MAX_VAR factors.
			if (numvars < 2) {
				return false;
			}
			if (numvars > searchParameters.DOE_MAX_VAR) {
				return false;
			}
			// Check number of columns
			int numcol1 = 1;
			double dVal;
			double nCol;
			// Finds numcol, the smallest n with 2^n > numvars. Example: 5 factors give numcol 3
			// and 8 runs.
			do {
				dVal = 2;
				nCol = numcol1;
				numcol1++;
			} while (Math.Pow(dVal, nCol) <= numvars);
			int numcol = numcol1 - 1;
			// Check number of runs
			int numruns = (int)(Math.Pow(2, numcol));
			int numruns1 = numruns + 1;
			// Arrays are sized one past numruns because row and column indexes start at 1.
			interactionColumns = new int[numruns1][];
			for (int i = 0; i < numruns1; i++) {
				interactionColumns[i] = new int[numruns1];
			}
			int[][] binaryCodeMatrix = new int[numruns1][];
			for (int i = 0; i < numruns1; i++) {
				binaryCodeMatrix[i] = new int[numruns1];
			}
			int[] indexOfRows = new int[numruns1];
			int[] assignCol = new int[numruns1];
			BuildRowIndex(indexOfRows, numcol);
			int rows_done = 1;
			numcol1 = 1;
			// Each run's row holds its bits as +1/-1 at positions 1..numcol. Runs with two or more
			// set bits become interaction columns, grouped by bit count: for numcol 3, rows 4..6
			// hold pairs and row 7 the triple.
			for (; numcol1 <= numruns; numcol1++) {
				int col = ToBinary(numcol1 - 1, binaryCodeMatrix[numcol1], numcol + 1);
				if (col > 1) {
					int numdim1 = 1;
					for (int n1 = 1; n1 <= numcol; n1++) {
						if (binaryCodeMatrix[numcol1][n1] == 1) {
							// Each interaction row lists its factor positions and ends at the
							// first 0, which InteractionSign relies on.
							interactionColumns[indexOfRows[col]][numdim1++] = n1;
						}
					}
					rows_done++;
					indexOfRows[col]++;
				}
			}
			AssignColumns(numcol, numvars, assignCol);
			numcol1 = 1;
			for (; numcol1 <= numruns; numcol1++) {
				Solution sol1 = new Solution(definition);
				sol1.setSolutionInfo(new SolutionInfo(SolutionInfo.Doe));
				Solution sol2 = new Solution(definition);
				sol2.setSolutionInfo(new SolutionInfo(SolutionInfo.Doe));
				int col = 0;
				// The first numcol factors follow the run's bits. Each run also adds sol2 with
				// every factor at the opposite bound, giving 2 * numruns solutions.
				for (int row = 1; row <= numcol; row++) {
					// Solutions added for earlier runs stay when this returns false.
					if (col >= factors.Count) {
						return false;
					}
					COptQuestVariable var = factors[col++];
					if (binaryCodeMatrix[numcol1][row] == 1) {
						sol1.setVariableValue(var, var.GetDOEUpperBound());
						sol2.setVariableValue(var, var.GetDOELowerBound());
					} else {
						sol1.setVariableValue(var, var.GetDOELowerBound());
						sol2.setVariableValue(var, var.GetDOEUpperBound());
					}
				}
				// k covers every interaction row: rows_done is 1 plus the number of runs with two
				// or more bits, which for numcol 3 gives k = 4..7.
				for (int k = numcol + 1; k < numcol + rows_done; k++) {
					if (assignCol[k] == 0) {
						continue;
					}
					if (col >= factors.Count) {
						return false;
					}
					COptQuestVariable var = factors[col++];
					if (InteractionSign(binaryCodeMatrix[numcol1], interactionColumns[k]) == 1) {
						sol1.setVariableValue(var, var.GetDOEUpperBound());
						sol2.setVariableValue(var, var.GetDOELowerBound());
					} else {
						sol1.setVariableValue(var, var.GetDOELowerBound());
						sol2.setVariableValue(var, var.GetDOEUpperBound());
					}
				}
				// In check mode nothing is added, and the first invalid solution stops the check.
				if (bCheck) {
					if (!sol1.isValidSolution()) {
						return false;
					}
					if (!sol2.isValidSolution()) {
						return false;
					}
				} else {
					TryAddSolution(sol1);
					TryAddSolution(sol2);
				}
			}
			return true;
		}

		private int InteractionSign(int[] x, int[] y) {
			int j = 1;
			int val = 1;
			// The sign is the product of the listed +1/-1 entries.
			while (y[j] != 0) {
				val = val * x[y[j++]];
			}
			return val;
		}

		private int ToBinary(int num, int[] array, int size) {
			int j;
			int sum = 0;
			// Fills positions 0..size with -1, sets 1 at each set bit (bit 0 at position 1) and
			// returns the number of set bits.
			for (j = 0; j <= size; j++) {
				array[j] = -1;
			}
			if (num == 0) {
				return 0;
			}
			j = 1;
			while (num != 0) {
				if ((num & 1) != 0) {
					sum++;
					array[j] = 1;
				}
				if (j > size) {
					return sum;
				}
				num = num >> 1;
				j++;
			}
			return sum;
		}

		private int AssignColumns(int base_num, int vars_tested, int[] assignCol) {
			// Build the generators of the fractional design, such as I=ABCD,
			// and assign the interaction columns to the remaining variables
			int numruns = (int)(Math.Pow(2, base_num)) - 1;
			int numruns1 = numruns;
			int[][] X = new int[numruns + 2][];
			for (int i = 0; i < numruns + 2; i++) {
				X[i] = new int[numruns + 2];
			}
			{
				for (int j = 1; j <= numruns1; j++) {
					assignCol[j] = 0;
				}
			}
			for (int j = 1; j <= base_num; j++) {
				assignCol[j] = j;
			}
			// When the extra factors fit within the binomial limits, the assignment starts one
			// interaction column lower.
			if (base_num <= 4 && numruns > vars_tested) {
				if (vars_tested - base_num <= Binomial(base_num + 1, base_num - 1)) {
					numruns--;
				}
			} else if (base_num > 2 && vars_tested - base_num <= Binomial(base_num + 1, 4)) {
				numruns--;
			}
			// Extra factors are assigned to interaction columns from the highest index downward.
			for (int j = vars_tested; j >= (base_num + 1); j--) {
				int row = 1;
				while (interactionColumns[numruns][row] != 0) {
					X[j - base_num][row] = interactionColumns[numruns][row];
					row++;
				}
				X[j - base_num][row++] = j;
				X[j - base_num][row] = -1;
				assignCol[numruns] = j;
				numruns--;
			}
			return vars_tested - base_num;
		}

		private double GetLevelValue(com.qualavan.optquest.COptQuestVariable variable, int level, int totalLevels) {
			// Levels are evenly spaced between the DOE bounds. Example: bounds 0 and 10 with 3
			// levels give 0, 5 and 10.
			double dVal = (variable.GetDOEUpperBound() - variable.GetDOELowerBound()) / (totalLevels - 1);
			dVal = dVal * level;
			return variable.GetDOELowerBound() + dVal;
		}

		private double GetMidValue(com.qualavan.optquest.COptQuestVariable variable) {
			return GetLevelValue(variable, 1, 3);
		}

		/// <summary>
		/// The int factorials overflow past 12!, so n must stay at or below 12.
		/// </summary>
		private int Binomial(int n, int k) {
			return Factorial(n) / (Factorial(k) * Factorial(n - k));
		}

		private int Factorial(int n) {
			if (n == 0) {
				return 1;
			}
			return n * Factorial(n - 1);
		}

		private void BuildRowIndex(int[] index, int size) {
			index[0] = 0;
			// index[j] is the first row for interactions of j bits. Example for size 3: 1, 4, 7.
			index[1] = 1;
			for (int j = 2; j <= size; j++) {
				index[j] = index[j - 1] + Binomial(size, j - 1);
			}
		}

		/// <summary>
		/// Return the right observation for the count of variables </summary>
		/// <returns> The size of the variable array or vector </returns>
		internal virtual double GetFactorCount() {
			// Returned as a double for comparison with Math.Pow.
			return factors.Count;
		}
	}
}
