namespace LinearAlgebra
{
	/// <summary>
	/// A dense matrix held in a jagged array.
	/// </summary>
	internal class Matrix
	{
		private double[][] data;
		private int rows;
		private int columns;

		/// <summary>
		/// Wraps the array itself, not a copy. </summary>
		internal Matrix(double[][] array)
		{
			data = array;
			rows = array.Length;
			columns = array[0].Length;
		}

		internal virtual double[][] GetArray()
		{
			return data;
		}

		internal virtual int GetRowCount()
		{
			return rows;
		}

		internal virtual int GetColumnCount()
		{
			return columns;
		}

		/// <summary>
		/// The transpose. </summary>
		internal virtual Matrix Transpose()
		{
			double[][] t = MathUtil.CreateZeroArray(columns, rows);
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					t[j][i] = data[i][j];
				}
			}
			return new Matrix(t);
		}

		/// <summary>
		/// Solves this * X = B: exactly when this is square, in the least squares sense
		/// (normal equations) otherwise. </summary>
		internal virtual Matrix Solve(Matrix B)
		{
			if (rows == columns)
			{
				return new LUDecomposition(this).Solve(B);
			}
			Matrix t = Transpose();
			return new LUDecomposition(t.Times(this)).Solve(t.Times(B));
		}

		/// <summary>
		/// The inverse of a square matrix. </summary>
		internal virtual Matrix Inverse()
		{
			double[][] identity = MathUtil.CreateZeroArray(rows, rows);
			for (int i = 0; i < rows; i++)
			{
				identity[i][i] = 1;
			}
			return Solve(new Matrix(identity));
		}

		private Matrix Times(Matrix B)
		{
			double[][] b = B.GetArray();
			double[][] product = MathUtil.CreateZeroArray(rows, B.GetColumnCount());
			for (int i = 0; i < rows; i++)
			{
				for (int k = 0; k < columns; k++)
				{
					for (int j = 0; j < B.GetColumnCount(); j++)
					{
						product[i][j] += data[i][k] * b[k][j];
					}
				}
			}
			return new Matrix(product);
		}
	}
}
