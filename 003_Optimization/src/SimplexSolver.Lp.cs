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
		private void ags()
		{
			int n = numConstraints;
			unboundedCount = 0;
			for (int v = 1; v <= auxRowCount; v++)
			{
				if (v <= n)
				{
					bool original = v <= variableCount;
					basicValues[v] = residuals[v] = original ? lowerLimits[v] : 0.0;
					thresholds[v] = original ? upperLimits[v] : PositiveInfinity;
					rowState[v] = original && integerMarks[v] ? 2 : 1;
					if (rowState[v] == 2)
					{
						auxPivotIndex[++unboundedCount] = v;
					}
				}
				else
				{
					residuals[v] = 0.0;
					thresholds[v] = v - n <= constraintCount && constraintTypes[v - n] == 1 ? 0.0 : PositiveInfinity;
					rowState[v] = 1;
				}
				limitValues[v] = thresholds[v] - residuals[v];
			}
			basisIndex[1] = 0;
			for (int row = 2; row <= rowLimitPlusOne; row++)
			{
				basisIndex[row] = n + row - 1;
				artificialIndex[n + row - 1] = row;
			}
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				columnIndex[col] = col - 1;
				artificialIndex[col - 1] = -col;
			}
			agp();
		}

		private void agx() { ags(); }
		private void agz() { ags(); }

		/// <summary>Inversion: the tableau of the current basis afresh from the model, the bounds and rowState.</summary>
		private void agp()
		{
			int rows = rowLimitPlusOne - 1, vars = auxRowCount, n = numConstraints, stride = tableauStride;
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
				double sign = rowState[v] < 0 ? -1.0 : 1.0;
				double anchor = rowState[v] < 0 ? residuals[v] + limitValues[v] : residuals[v];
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
				reducedCosts[row * stride + 1] = from[0];
				for (int col = 2; col <= colLimitPlusOne; col++)
				{
					reducedCosts[row * stride + col] = from[columnIndex[col]];
				}
			}
		}

		/// <summary>Dual simplex (DUALA) from a dual feasible basis: phase 2 when optimal, 0 when infeasible.</summary>
		private void agl()
		{
			phase = DualSteps(enteringColumn, aco - boundCheckIndex);
		}

		/// <summary>
		/// Dual simplex (DualB) with the negative reduced costs taken as zero; then phase 1 with the true costs, or phase 0 if infeasible.
		/// </summary>
		private void agm()
		{
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				reducedCosts[tableauStride + col] = Math.Max(reducedCosts[tableauStride + col], 0.0);
			}
			phase = DualSteps(enteringColumn, aco - boundCheckIndex);
			if (phase != 0)
			{
				agp();
				phase = 1;
			}
		}

		/// <summary>
		/// Primal simplex (Primal0C) from a primal feasible basis: phase 2 when optimal, phase 1 (and afi) when unbounded.
		/// </summary>
		private void agn()
		{
			int stride = tableauStride;
			while (boundCheckIndex < aco)
			{
				int col = 0;
				double best = -feasTolerance;
				for (int c = 2; c <= colLimitPlusOne; c++)
				{
					if (reducedCosts[stride + c] < best && limitValues[columnIndex[c]] >= basisThreshold)
					{
						best = reducedCosts[stride + c];
						col = c;
					}
				}
				if (col == 0)
				{
					phase = 2;
					return;
				}
				double step = limitValues[columnIndex[col]], bestPivot = 0.0;
				int row = 0;
				for (int r = 2; r <= rowLimitPlusOne; r++)
				{
					double a = reducedCosts[r * stride + col], value = reducedCosts[r * stride + 1], ratio;
					if (a > negativeTolerance)
					{
						ratio = Math.Max(value, 0.0) / a;
					}
					else if (a < -negativeTolerance && limitValues[basisIndex[r]] < ObjectiveThreshold)
					{
						ratio = Math.Max(UpperLimitOf(basisIndex[r]) - value, 0.0) / -a;
					}
					else
					{
						continue;
					}
					if (ratio < step - baseObjective || (ratio <= step + baseObjective && Math.Abs(a) > bestPivot))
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
					if (reducedCosts[row * stride + col] < 0.0)
					{
						FlipRow(row);
					}
					Pivot(row, col);
				}
			}
		}

		/// <summary>
		/// Probe: the first auxTargetIndex dual steps from row enteringColumn, undone afterwards; tolCheckA[k] is the fall of the
		/// objective after k steps (PositiveInfinity if stuck), probeA[k]/probeB[k] the leaving/entering variable of step k.
		/// </summary>
		private void ago(int[] probeA, int[] probeB)
		{
			double[] tableau = (double[])reducedCosts.Clone();
			int[] rows = (int[])basisIndex.Clone(), cols = (int[])columnIndex.Clone();
			int[] places = (int[])artificialIndex.Clone(), states = (int[])rowState.Clone();
			int pivots = boundCheckIndex, steps = Math.Min(auxTargetIndex, 9), row = enteringColumn;
			tolCheckA[0] = 0.0;
			completedIterations = steps;
			for (int k = 1; k <= steps; k++)
			{
				int status = DualSteps(row, 1);
				row = 0;
				if (status != 1)
				{
					completedIterations = status == 2 ? k - 1 : k;
					tolCheckA[k] = PositiveInfinity;
					break;
				}
				probeA[k] = columnIndex[leavingRow2];
				probeB[k] = basisIndex[enteringColumn];
				tolCheckA[k] = tableau[tableauStride + 1] - reducedCosts[tableauStride + 1];
			}
			reducedCosts = tableau;
			basisIndex = rows;
			columnIndex = cols;
			artificialIndex = places;
			rowState = states;
			boundCheckIndex = pivots;
		}

		/// <summary>Re-optimization set-up (LP_REOPT): the current basis under the current bounds, ready for the dual simplex.</summary>
		private void agw()
		{
			agp();
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				if (reducedCosts[tableauStride + col] < -feasTolerance && limitValues[columnIndex[col]] < ObjectiveThreshold)
				{
					FlipColumn(col);
				}
			}
		}

		/// <summary>Reset (RESET): back to the basis of the first optimal tableau, under the current bounds.</summary>
		private void agt()
		{
			for (int row = 2; row <= rowLimitPlusOne; row++)
			{
				basisIndex[row] = columnCost[row];
				artificialIndex[columnCost[row]] = row;
			}
			for (int col = 2; col <= colLimitPlusOne; col++)
			{
				columnIndex[col] = rowBasicCount[col];
				artificialIndex[rowBasicCount[col]] = -col;
			}
			Array.Copy(cycleGuard, rowState, auxRowCount + 1);
			agp();
		}

		private void agy() { agt(); }

		/// <summary>Wrap-up report.</summary>
		private void agu()
		{
			Console.WriteLine(" WRAPUP: NFEAS = " + phase + "   IPIV = " + boundCheckIndex + "   X0 = " + reducedCosts[tableauStride + 1]);
		}

		/// <summary>
		/// Dual simplex steps from the given row (else the row farthest out of its bounds); the last pivot is left in enteringColumn
		/// (row) and leavingRow2 (column). Returns 2 when every row is within bounds, 0 when no column can enter, 1 after maxSteps.
		/// </summary>
		private int DualSteps(int row, int maxSteps)
		{
			int stride = tableauStride;
			for (int step = 0; step < maxSteps; step++)
			{
				double worst = -boundTolerance;
				if (row > 0 && Math.Min(reducedCosts[row * stride + 1], UpperLimitOf(basisIndex[row]) - reducedCosts[row * stride + 1]) >= worst)
				{
					row = 0;
				}
				for (int r = 2; row == 0 && r <= rowLimitPlusOne; r++)
				{
					double value = Math.Min(reducedCosts[r * stride + 1], UpperLimitOf(basisIndex[r]) - reducedCosts[r * stride + 1]);
					if (value < worst)
					{
						worst = value;
						enteringColumn = r;
					}
				}
				if (row == 0 && worst >= -boundTolerance)
				{
					return 2;
				}
				row = enteringColumn = row > 0 ? row : enteringColumn;
				if (reducedCosts[row * stride + 1] >= 0.0)
				{
					FlipRow(row);
				}
				int col = 0;
				double best = 0.0, bestCoefficient = 0.0;
				for (int c = 2; c <= colLimitPlusOne; c++)
				{
					double a = reducedCosts[row * stride + c];
					if (a < -negativeTolerance && limitValues[columnIndex[c]] >= basisThreshold)
					{
						double ratio = Math.Abs(reducedCosts[stride + c]) / -a;
						if (col == 0 || ratio < best - baseObjective)
						{
							col = c;
							best = ratio;
							bestCoefficient = a;
						}
						else if (ratio <= best + baseObjective && a < bestCoefficient)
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
				leavingRow2 = col;
				Pivot(row, col);
				row = 0;
			}
			return 1;
		}

		private void Pivot(int row, int col)
		{
			int stride = tableauStride, pivotOffset = row * stride;
			double pivot = reducedCosts[pivotOffset + col];
			for (int c = 1; c <= colLimitPlusOne; c++)
			{
				reducedCosts[pivotOffset + c] /= pivot;
			}
			reducedCosts[pivotOffset + col] = 1.0 / pivot;
			for (int r = 1; r <= rowLimitPlusOne; r++)
			{
				int offset = r * stride;
				double factor = reducedCosts[offset + col];
				if (r != row && factor != 0.0)
				{
					for (int c = 1; c <= colLimitPlusOne; c++)
					{
						reducedCosts[offset + c] -= factor * reducedCosts[pivotOffset + c];
					}
					reducedCosts[offset + col] = -factor / pivot;
				}
			}
			int leaving = basisIndex[row], entering = columnIndex[col];
			basisIndex[row] = entering;
			columnIndex[col] = leaving;
			artificialIndex[entering] = row;
			artificialIndex[leaving] = -col;
			boundCheckIndex++;
		}

		/// <summary>Turns the basic variable of a row to its other side (t becomes its upper limit minus t).</summary>
		private void FlipRow(int row)
		{
			int offset = row * tableauStride, variable = basisIndex[row];
			for (int c = 2; c <= colLimitPlusOne; c++)
			{
				reducedCosts[offset + c] = -reducedCosts[offset + c];
			}
			reducedCosts[offset + 1] = UpperLimitOf(variable) - reducedCosts[offset + 1];
			rowState[variable] = -rowState[variable];
		}

		/// <summary>Turns the nonbasic variable of a column to its other side: it moves to its upper limit.</summary>
		private void FlipColumn(int col)
		{
			int variable = columnIndex[col];
			double limit = limitValues[variable];
			for (int r = 1; r <= rowLimitPlusOne; r++)
			{
				int offset = r * tableauStride;
				reducedCosts[offset + 1] -= reducedCosts[offset + col] * limit;
				reducedCosts[offset + col] = -reducedCosts[offset + col];
			}
			rowState[variable] = -rowState[variable];
		}
	}
}
