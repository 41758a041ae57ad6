using System;

namespace Optimization
{
	/// <summary>
	/// The LP steps that SolveMip calls: the set-up, the inversion, the dual and the primal simplex.
	/// Tableau row r reads x_B + sum over c of T[r][c] * x_N(c) = T[r][1]; row 1 reads z + sum d_c * x_N(c) = T[1][1],
	/// z the maximized objective, so the basis is optimal when every d_c &gt;= 0.
	/// </summary>
	internal partial class SimplexSolver
	{
		/// <summary>Set-up: bounds, integer marks and the slack basis of the model, then the tableau.</summary>
		private void InitializeFromModel()
		{
			int n = structuralCount;
			integerCount = 0;
			for (int v = 1; v <= totalVariableCount; v++)
			{
				if (v <= n)
				{
					bool original = v <= variableCount;
					originalLowerBounds[v] = currentLowerBounds[v] = original ? lowerLimits[v] : 0.0;
					originalUpperBounds[v] = original ? upperLimits[v] : PositiveInfinity;
					variableStates[v] = original && integerMarks[v] ? 2 : 1;
					if (variableStates[v] == 2)
					{
						integerVariableList[++integerCount] = v;
					}
				}
				else
				{
					currentLowerBounds[v] = 0.0;
					originalUpperBounds[v] = v - n <= constraintCount && constraintTypes[v - n] == 1 ? 0.0 : PositiveInfinity;
					variableStates[v] = 1;
				}
				currentRanges[v] = originalUpperBounds[v] - currentLowerBounds[v];
			}
			basisIndex[1] = 0;
			for (int row = 2; row <= rowLimitPlusOne; row++)
			{
				basisIndex[row] = n + row - 1;
				variablePositions[n + row - 1] = row;
			}
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				columnIndex[col] = col - 1;
				variablePositions[col - 1] = -col;
			}
			RebuildTableau();
		}

		/// <summary>Inversion: the tableau of the current basis afresh from the model, the bounds and variableStates.</summary>
		private void RebuildTableau()
		{
			int rows = rowLimitPlusOne - 1, vars = totalVariableCount, n = structuralCount, stride = tableauStride;
			double[][] w = new double[rows + 1][];
			double[] rowSign = new double[rows + 1];
			for (int i = 0; i <= rows; i++)
			{
				// a >= row is turned into a <= row, so that every slack lies in [0, infinity) or [0, 0]
				rowSign[i] = i >= 1 && i <= constraintCount && constraintTypes[i] == 2 ? -1.0 : 1.0;
				w[i] = new double[vars + 1];
				w[i][0] = i == 0 ? (maximize ? objectiveConstant : -objectiveConstant) : rowSign[i] * RhsAt(i);
			}
			for (int v = 1; v <= vars; v++)
			{
				double sign = variableStates[v] < 0 ? -1.0 : 1.0;
				double anchor = variableStates[v] < 0 ? currentLowerBounds[v] + currentRanges[v] : currentLowerBounds[v];
				for (int i = 1; i <= rows; i++)
				{
					double a = v <= n ? rowSign[i] * CoefficientAt(i, v) : v - n == i ? 1.0 : 0.0;
					w[i][v] = a * sign;
					w[i][0] -= a * anchor;
				}
				if (v <= n)
				{
					w[0][v] = -CostAt(v) * sign;
					w[0][0] += CostAt(v) * anchor;
				}
			}
			int[] source = new int[rowLimitPlusOne + 1];
			bool[] used = new bool[rows + 1];
			for (int row = 2; row <= rowLimitPlusOne; row++)
			{
				int v = basisIndex[row], p = 0;
				for (int i = 1; i <= rows; i++)
				{
					if (!used[i] && (p == 0 || Math.Abs(w[i][v]) > Math.Abs(w[p][v])))
					{
						p = i;
					}
				}
				used[p] = true;
				source[row] = p;
				double pivot = w[p][v];
				for (int j = 0; j <= vars; j++)
				{
					w[p][j] /= pivot;
				}
				for (int i = 0; i <= rows; i++)
				{
					double factor = w[i][v];
					if (i != p && factor != 0.0)
					{
						for (int j = 0; j <= vars; j++)
						{
							w[i][j] -= factor * w[p][j];
						}
					}
				}
			}
			for (int row = 1; row <= rowLimitPlusOne; row++)
			{
				double[] from = w[row == 1 ? 0 : source[row]];
				tableauCells[row * stride + 1] = from[0];
				for (int col = 2; col <= colLimitPlusOne; col++)
				{
					tableauCells[row * stride + col] = from[columnIndex[col]];
				}
			}
		}

		/// <summary>Dual simplex (DUALA) from a dual feasible basis: phase 2 when optimal, 0 when infeasible.</summary>
		private void RunDualSimplex()
		{
			phase = DualSteps(selectedRow, pivotCountLimit - pivotCount);
		}

		/// <summary>
		/// Dual simplex (DualB) with the negative reduced costs taken as zero; then phase 1 with the true costs, or phase 0 if infeasible.
		/// </summary>
		private void RunDualSimplexOnClippedCosts()
		{
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				tableauCells[tableauStride + col] = Math.Max(tableauCells[tableauStride + col], 0.0);
			}
			phase = DualSteps(selectedRow, pivotCountLimit - pivotCount);
			if (phase != 0)
			{
				RebuildTableau();
				phase = 1;
			}
		}

		/// <summary>
		/// Primal simplex (Primal0C) from a primal feasible basis: phase 2 when optimal, phase 1 (and IsUnbounded) when unbounded.
		/// </summary>
		private void RunPrimalSimplex()
		{
			int stride = tableauStride;
			while (pivotCount < pivotCountLimit)
			{
				int col = 0;
				double best = -feasTolerance;
				for (int c = 2; c <= colLimitPlusOne; c++)
				{
					if (tableauCells[stride + c] < best && currentRanges[columnIndex[c]] >= basisThreshold)
					{
						best = tableauCells[stride + c];
						col = c;
					}
				}
				if (col == 0)
				{
					phase = 2;
					return;
				}
				double step = currentRanges[columnIndex[col]], bestPivot = 0.0;
				int row = 0;
				for (int r = 2; r <= rowLimitPlusOne; r++)
				{
					double a = tableauCells[r * stride + col], value = tableauCells[r * stride + 1], ratio;
					if (a > negativeTolerance)
					{
						ratio = Math.Max(value, 0.0) / a;
					}
					else if (a < -negativeTolerance && currentRanges[basisIndex[r]] < ObjectiveThreshold)
					{
						ratio = Math.Max(UpperLimitOf(basisIndex[r]) - value, 0.0) / -a;
					}
					else
					{
						continue;
					}
					if (ratio < step - ratioTieTolerance || (ratio <= step + ratioTieTolerance && Math.Abs(a) > bestPivot))
					{
						step = ratio;
						row = r;
						bestPivot = Math.Abs(a);
					}
				}
				if (step >= ObjectiveThreshold)
				{
					phase = 1;
					unbounded = true;
					return;
				}
				if (row == 0)
				{
					FlipColumn(col);
				}
				else
				{
					if (tableauCells[row * stride + col] < 0.0)
					{
						FlipRow(row);
					}
					Pivot(row, col);
				}
			}
		}

		/// <summary>
		/// Probe: the first probeStepLimit dual steps from row selectedRow, undone afterwards; probeObjectiveDrops[k] is the fall of the
		/// objective after k steps (PositiveInfinity if stuck), leavingVariables[k]/enteringVariables[k] the leaving/entering variable of step k.
		/// </summary>
		private void ProbeDualSteps(int[] leavingVariables, int[] enteringVariables)
		{
			double[] tableau = (double[])tableauCells.Clone();
			int[] rows = (int[])basisIndex.Clone(), cols = (int[])columnIndex.Clone();
			int[] places = (int[])variablePositions.Clone(), states = (int[])variableStates.Clone();
			int pivots = pivotCount, steps = Math.Min(probeStepLimit, 9), row = selectedRow;
			probeObjectiveDrops[0] = 0.0;
			completedIterations = steps;
			for (int k = 1; k <= steps; k++)
			{
				int status = DualSteps(row, 1);
				row = 0;
				if (status != 1)
				{
					completedIterations = status == 2 ? k - 1 : k;
					probeObjectiveDrops[k] = PositiveInfinity;
					break;
				}
				leavingVariables[k] = columnIndex[selectedColumn];
				enteringVariables[k] = basisIndex[selectedRow];
				probeObjectiveDrops[k] = tableau[tableauStride + 1] - tableauCells[tableauStride + 1];
			}
			tableauCells = tableau;
			basisIndex = rows;
			columnIndex = cols;
			variablePositions = places;
			variableStates = states;
			pivotCount = pivots;
		}

		/// <summary>Re-optimization set-up (LP_REOPT): the current basis under the current bounds, ready for the dual simplex.</summary>
		private void PrepareReoptimization()
		{
			RebuildTableau();
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				if (tableauCells[tableauStride + col] < -feasTolerance && currentRanges[columnIndex[col]] < ObjectiveThreshold)
				{
					FlipColumn(col);
				}
			}
		}

		/// <summary>Reset (RESET): back to the basis of the first optimal tableau, under the current bounds.</summary>
		private void ResetToFirstOptimalBasis()
		{
			for (int row = 2; row <= rowLimitPlusOne; row++)
			{
				basisIndex[row] = firstOptimalBasisRows[row];
				variablePositions[firstOptimalBasisRows[row]] = row;
			}
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				columnIndex[col] = firstOptimalBasisColumns[col];
				variablePositions[firstOptimalBasisColumns[col]] = -col;
			}
			Array.Copy(firstOptimalStates, variableStates, totalVariableCount + 1);
			RebuildTableau();
		}

		/// <summary>Wrap-up report.</summary>
		private void PrintWrapUpReport()
		{
			Console.WriteLine(" WRAPUP: NFEAS = " + phase + "   IPIV = " + pivotCount + "   X0 = " + tableauCells[tableauStride + 1]);
		}

		/// <summary>
		/// Dual simplex steps from the given row (else the row farthest out of its bounds); the last pivot is left in selectedRow
		/// (row) and selectedColumn (column). Returns 2 when every row is within bounds, 0 when no column can enter, 1 after maxSteps.
		/// </summary>
		private int DualSteps(int row, int maxSteps)
		{
			int stride = tableauStride;
			for (int step = 0; step < maxSteps; step++)
			{
				double worst = -boundTolerance;
				if (row > 0 && Math.Min(tableauCells[row * stride + 1], UpperLimitOf(basisIndex[row]) - tableauCells[row * stride + 1]) >= worst)
				{
					row = 0;
				}
				for (int r = 2; row == 0 && r <= rowLimitPlusOne; r++)
				{
					double value = Math.Min(tableauCells[r * stride + 1], UpperLimitOf(basisIndex[r]) - tableauCells[r * stride + 1]);
					if (value < worst)
					{
						worst = value;
						selectedRow = r;
					}
				}
				if (row == 0 && worst >= -boundTolerance)
				{
					return 2;
				}
				row = selectedRow = row > 0 ? row : selectedRow;
				if (tableauCells[row * stride + 1] >= 0.0)
				{
					FlipRow(row);
				}
				int col = 0;
				double best = 0.0, bestCoefficient = 0.0;
				for (int c = 2; c <= colLimitPlusOne; c++)
				{
					double a = tableauCells[row * stride + c];
					if (a < -negativeTolerance && currentRanges[columnIndex[c]] >= basisThreshold)
					{
						double ratio = Math.Abs(tableauCells[stride + c]) / -a;
						if (col == 0 || ratio < best - ratioTieTolerance)
						{
							col = c;
							best = ratio;
							bestCoefficient = a;
						}
						else if (ratio <= best + ratioTieTolerance && a < bestCoefficient)
						{
							col = c;
							bestCoefficient = a;
						}
					}
				}
				if (col == 0)
				{
					return 0;
				}
				selectedColumn = col;
				Pivot(row, col);
				row = 0;
			}
			return 1;
		}

		private void Pivot(int row, int col)
		{
			int stride = tableauStride, pivotOffset = row * stride;
			double pivot = tableauCells[pivotOffset + col];
			for (int c = 1; c <= colLimitPlusOne; c++)
			{
				tableauCells[pivotOffset + c] /= pivot;
			}
			tableauCells[pivotOffset + col] = 1.0 / pivot;
			for (int r = 1; r <= rowLimitPlusOne; r++)
			{
				int offset = r * stride;
				double factor = tableauCells[offset + col];
				if (r != row && factor != 0.0)
				{
					for (int c = 1; c <= colLimitPlusOne; c++)
					{
						tableauCells[offset + c] -= factor * tableauCells[pivotOffset + c];
					}
					tableauCells[offset + col] = -factor / pivot;
				}
			}
			int leaving = basisIndex[row], entering = columnIndex[col];
			basisIndex[row] = entering;
			columnIndex[col] = leaving;
			variablePositions[entering] = row;
			variablePositions[leaving] = -col;
			pivotCount++;
		}

		/// <summary>Turns the basic variable of a row to its other side (t becomes its upper limit minus t).</summary>
		private void FlipRow(int row)
		{
			int offset = row * tableauStride, variable = basisIndex[row];
			for (int c = 2; c <= colLimitPlusOne; c++)
			{
				tableauCells[offset + c] = -tableauCells[offset + c];
			}
			tableauCells[offset + 1] = UpperLimitOf(variable) - tableauCells[offset + 1];
			variableStates[variable] = -variableStates[variable];
		}

		/// <summary>Turns the nonbasic variable of a column to its other side: it moves to its upper limit.</summary>
		private void FlipColumn(int col)
		{
			int variable = columnIndex[col];
			double limit = currentRanges[variable];
			for (int r = 1; r <= rowLimitPlusOne; r++)
			{
				int offset = r * tableauStride;
				tableauCells[offset + 1] -= tableauCells[offset + col] * limit;
				tableauCells[offset + col] = -tableauCells[offset + col];
			}
			variableStates[variable] = -variableStates[variable];
		}
	}
}
