using System;


namespace LinearAlgebra
{
	/// <summary>
	/// Cholesky decomposition computing the lower-triangular factor L
	/// with A = L * L'.
	/// </summary>
	internal class CholeskyDecomposition
	{
		/// <summary>
		/// Lower-triangular factor. </summary>

		private double[][] factor;
		/// <summary>
		/// Row and column dimension. </summary>
		private int dimension;
		/// <summary>
		/// Symmetric positive definite flag. </summary>
		private bool isSymmetricPositiveDefinite;

		/// <summary>
		/// Performs the forward substitution and loads the factor array
		/// </summary>
		/// <param name="Arg"> Square, symmetric matrix </param>
		internal CholeskyDecomposition(Matrix Arg)
		{
			// Initialize.
			double[][] A = Arg.GetArray();
			this.dimension = Arg.GetRowCount();
			factor = MathUtil.CreateZeroArray(dimension, dimension);
			// A non-square argument clears the flag at the start. The loops still run over the row
			// count.
			isSymmetricPositiveDefinite = (Arg.GetColumnCount() == dimension);

			// Main loop.
			for (int j = 0; j < dimension; j++)
			{
				double[] lRowj = factor[j];
				double s = 0.0;
				for (int k = 0; k < j; k++)
				{
					double[] lRowk = factor[k];
					double sum = 0.0;
					for (int i = 0; i < k; i++)
					{
						sum += lRowk[i] * lRowj[i];
					}
					// L[j][k] = (A[j][k] - sum over i<k of L[k][i]*L[j][i]) / L[k][k]. Only the
					// lower triangle of A is read here. For A = [[4,2],[2,5]]: L00 = 2, L10 = 1,
					// L11 = 2.
					lRowj[k] = sum = (A[j][k] - sum) / factor[k][k];
					s += sum * sum;

					// Symmetry is checked for every pair the loop visits.
					isSymmetricPositiveDefinite = isSymmetricPositiveDefinite & (A[k][j] == A[j][k]);
				}
				s = A[j][j] - s;
				isSymmetricPositiveDefinite = isSymmetricPositiveDefinite & (s > 0.0);
				// A pivot that is not positive clears the flag. The diagonal is then 0 rather than
				// the root of a negative number.
				factor[j][j] = System.Math.Sqrt(System.Math.Max(s, 0.0));
				for (int k = j + 1; k < dimension; k++)
				{
					factor[j][k] = 0.0;
				}
			}
		}
	}

}
