/*
 * Fits a Kriging interpolator to sample points, values and per-point error estimates, then
 * predicts values and prediction errors at new points. The constructor builds an (n+1)×(n+1)
 * system of variogram covariances bordered by a row and column of ones. It subtracts each squared
 * error from the diagonal, solves the system once by LU decomposition for the weights, and then
 * restores the diagonal. Prediction dots those weights with the new point's covariance vector, and
 * error estimates reuse the stored LU solver. The summary methods accumulate squared errors into a
 * running mean and return its square root.
 */
using com.qualavan.optquest;
using LinearAlgebra;
using System;

namespace Optimization
{
	internal class KrigingModel
	{
		private double[][] points;
		private double[] values;
		private double[] errors;
		private IVariogram variogram;
		private int count;
		private int dimension;
		private Matrix covariance;
		private LUDecomposition solver;
		private double[] weights;

		internal KrigingModel(double[][] xin, double[] yin, double[] errin, IVariogram variogramin)
		{
			points = xin;
			values = yin;
			errors = errin;
			count = points.Length;
			// points must be non-empty; the dimension comes from the first point, and the public
			// Predict methods check inputs against it.
			dimension = points[0].Length;
			variogram = variogramin;
			covariance = new Matrix(MathUtil.CreateZeroArray(count + 1, count + 1));
			// create LHS of Kriging equation matrix
			double[] rhs = new double[count + 1];

			Matrix rhsAsMatrix;
			for (int i = 0; i < count; i++)
			{
				rhs[i] = yin[i];
				for (int j = i; j < count; j++)
				{
					covariance.GetArray()[i][j] = covariance.GetArray()[j][i] = variogram.GetCovariance(points[i], points[j]);
				}
				// The border of ones with a zero right-hand side forces the first n weights to sum
				// to zero, and the last weight becomes a constant term that Predict adds through
				// the trailing 1.
				covariance.GetArray()[i][count] = covariance.GetArray()[count][i] = 1;
			}
			covariance.GetArray()[count][count] = rhs[count] = 0;

			// The diagonal is changed only for this solve; the loop after it restores covariance
			// to the plain variogram values that GetCrossValidationError reads.
			for (int i = 0; i < count; i++)
			{
				// we want the error on interpolation to be exactly our error estimate
				covariance.GetArray()[i][i] = covariance.GetArray()[i][i] - (errin[i] * errin[i]);
			}

			// solve Kriging equations
			rhsAsMatrix = (new Matrix(new double[][] { rhs })).Transpose();
			solver = new LUDecomposition(covariance);
			// Transposing the (n+1)×1 solution back to a row yields the weights as a flat array.
			weights = (solver.Solve(rhsAsMatrix)).Transpose().GetArray()[0];

			for (int i = 0; i < count; i++)
			{
				// restore original matrix
				covariance.GetArray()[i][i] = covariance.GetArray()[i][i] + (errin[i] * errin[i]);
			}
		}

		/// <summary>
		/// Fills the caller's buffer of length count+1 with the covariances between xout and each
		/// sample plus a trailing 1, then returns its dot product with the weights.
		/// PredictWithError reuses the filled buffer.
		/// </summary>
		private double Predict(double[] xout, double[] vecCov)
		{
			for (int i = 0; i < count; i++)
			{
				vecCov[i] = variogram.GetCovariance(xout, points[i]);
			}
			vecCov[count] = 1;

			double yout = 0;
			for (int i = 0; i <= count; i++)
			{
				yout = yout + (weights[i] * vecCov[i]);
			}
			return yout;
		}

		public virtual double Predict(double[] xout)
		{
			if (xout.Length != dimension)
			{
				throw new COptQuestException(-10000, "Parameter xout is the wrong size.");
			}

			return Predict(xout, new double[count + 1]);
		}

		public virtual PredictionResult PredictWithError(double[] xout)
		{
			if (xout.Length != dimension)
			{
				throw new COptQuestException(-10000, "Parameter xout is the wrong size.");
			}

			double[] vecCov = new double[count + 1];
			double yout = Predict(xout, vecCov);

			Matrix vecCovMatrix = (new Matrix(new double[][] { vecCov })).Transpose();
			// Solving the stored system for the covariance vector and dotting the result with that
			// vector gives the variance estimate; it is clamped at zero before the square root so
			// rounding cannot yield NaN.
			Matrix solveCov = (solver.Solve(vecCovMatrix)).Transpose();
			double[] covAy = solveCov.GetArray()[0];

			double predictedError = 0;
			for (int i = 0; i <= count; i++)
			{
				predictedError = predictedError + (covAy[i] * vecCov[i]);
			}
			predictedError = Math.Sqrt(Math.Max(0, predictedError));

			return new PredictionResult(yout, predictedError);
		}

		/// <summary>
		/// For each sample whose inverse-diagonal entry is nonzero, the loops form the inverse of
		/// the system with sample i removed (each entry minus
		/// invcov[j][i]·invcov[i][k]/invcov[i][i]). From it they rebuild a value at that point
		/// using only the other samples. The squared gap to the full model's prediction is averaged
		/// over the samples, and the root is returned.
		/// </summary>
		public virtual double GetCrossValidationError()
		{
			COptQuestWelfordAccumulator statstools = new COptQuestWelfordAccumulator();

			double[][] invcov = covariance.Inverse().GetArray();

			int[] idxs = new int[count];
			double[] vX0;
			for (int i = 0; i < count; i++)
			{
				if (invcov[i][i] != 0)
				{
					int inc = 0;
					for (int k = 0; k < count; k++)
					{
						if (i != k)
						{
							idxs[inc++] = k;
						}
					}
					// The border index is placed last, so the k loop over count-1 entries covers
					// only the other samples, while the j loop also reaches the border.
					idxs[inc] = count;
					double myhat = 0;
					for (int j = 0; j < count; j++)
					{
						double elem = 0;
						for (int k = 0; k < count - 1; k++)
						{
							elem = elem + ((invcov[idxs[j]][idxs[k]] - (invcov[idxs[j]][i] * invcov[i][idxs[k]] / invcov[i][i])) * values[idxs[k]]);
						}
						myhat = myhat + (covariance.GetArray()[i][idxs[j]] * elem);
					} // note: idxs[count] equals count

					vX0 = new double[count + 1];
					double error = Predict(points[i], vX0) - myhat;
					statstools.update(error * error);
				}
			}

			return Math.Sqrt(statstools.getMean());
		}

		/// <summary>
		/// Root-mean-square of the per-sample error estimates given to the constructor.
		/// </summary>
		public virtual double GetMeanErrorEstimate()
		{
			COptQuestWelfordAccumulator statstools = new COptQuestWelfordAccumulator();

			for (int i = 0; i < count; i++)
			{
				statstools.update(errors[i] * errors[i]);
			}

			return Math.Sqrt(statstools.getMean());
		}

		/// <summary>
		/// Root-mean-square of the predicted errors at the sample points themselves.
		/// </summary>
		public virtual double GetMeanPredictionError()
		{
			COptQuestWelfordAccumulator statstools = new COptQuestWelfordAccumulator();

			for (int i = 0; i < count; i++)
			{
				PredictionResult pred = PredictWithError(points[i]);

				statstools.update(pred.GetError() * pred.GetError());
			}

			return Math.Sqrt(statstools.getMean());
		}
	}
}
