using System;

namespace LinearAlgebra
{
	/// <summary>
	/// LU decomposition with partial pivoting of a copy of a square matrix, brought to row echelon form.
	/// A column with no pivot larger than 1e-12 times the largest entry (a singular matrix) is skipped:
	/// its unknown is 0 in every solution and the equations left over are dropped.
	/// </summary>
	internal class LUDecomposition
	{
		private double[][] lu;
		private int[] rowOrder;
		private int[] pivotColumns;
		private int rank;
		private int n;

		internal LUDecomposition(Matrix A)
		{
			n = A.GetRowCount();
			lu = MathUtil.CreateZeroArray(n, n);
			double largest = 0;
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < n; j++)
				{
					lu[i][j] = A.GetArray()[i][j];
					largest = Math.Max(largest, Math.Abs(lu[i][j]));
				}
			}
			double tolerance = 1e-12 * largest;
			rowOrder = new int[n];
			for (int i = 0; i < n; i++)
			{
				rowOrder[i] = i;
			}
			pivotColumns = new int[n];

			for (int k = 0; k < n && rank < n; k++)
			{
				int p = rank;
				for (int i = rank + 1; i < n; i++)
				{
					if (Math.Abs(lu[i][k]) > Math.Abs(lu[p][k]))
					{
						p = i;
					}
				}
				if (Math.Abs(lu[p][k]) <= tolerance)
				{
					continue;
				}
				double[] row = lu[p];
				lu[p] = lu[rank];
				lu[rank] = row;
				int index = rowOrder[p];
				rowOrder[p] = rowOrder[rank];
				rowOrder[rank] = index;

				for (int i = rank + 1; i < n; i++)
				{
					double factor = lu[i][k] /= lu[rank][k];
					for (int j = k + 1; j < n; j++)
					{
						lu[i][j] -= factor * lu[rank][j];
					}
				}
				pivotColumns[rank++] = k;
			}
		}

		/// <summary>
		/// Solves A * X = B. </summary>
		internal virtual Matrix Solve(Matrix B)
		{
			int nx = B.GetColumnCount();
			double[][] y = MathUtil.CreateZeroArray(n, nx);
			for (int i = 0; i < n; i++)
			{
				Array.Copy(B.GetArray()[rowOrder[i]], y[i], nx);
			}
			for (int r = 0; r < rank; r++)
			{
				int k = pivotColumns[r];
				for (int i = r + 1; i < n; i++)
				{
					for (int c = 0; c < nx; c++)
					{
						y[i][c] -= lu[i][k] * y[r][c];
					}
				}
			}

			double[][] x = MathUtil.CreateZeroArray(n, nx);
			for (int r = rank - 1; r >= 0; r--)
			{
				int k = pivotColumns[r];
				for (int c = 0; c < nx; c++)
				{
					double sum = y[r][c];
					for (int j = k + 1; j < n; j++)
					{
						sum -= lu[r][j] * x[j][c];
					}
					x[k][c] = sum / lu[r][k];
				}
			}
			return new Matrix(x);
		}
	}
}
