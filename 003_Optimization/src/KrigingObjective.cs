/*
 * Builds a Kriging surrogate of a problem's penalized objective from already evaluated solutions
 * and writes its predictions into other solutions. The constructor scales each decision variable
 * to its bounds and gives every point the same error estimate, a fraction of the observed
 * objective range. It then fits a power variogram with exponent 1.5 and no nugget and builds the
 * model. Both PredictObjective overloads scale a solution the same way before predicting.
 */
using com.qualavan.optquest;
using System.Collections.Generic;

namespace Optimization
{
	internal class KrigingObjective : COptQuestOptimization
	{
		internal System.Collections.Generic.IList<COptQuestVariable> variables;
		internal COptQuestObjective objective;
		internal KrigingModel predictor;

		internal KrigingObjective(System.Collections.Generic.IList<COptQuestVariable> decisionVariables, COptQuestObjective krigObjective, System.Collections.Generic.IList<Solution> solutions, double errorEstimate)
		{
			this.variables = decisionVariables;
			objective = krigObjective;
			int n = solutions.Count;
			int xlen = decisionVariables.Count;
			double[][] x = MathUtil.CreateZeroArray(n, xlen);
			double[] y = new double[n];
			// solutions must be non-empty, because min and max start from the first value.
			double miny = solutions[0].getPenalizedObjectiveValue();
			double maxy = solutions[0].getPenalizedObjectiveValue();
			double[] e = new double[n];

			for (int i = 0; i < n; i++)
			{
				Solution sol = solutions[i];
				for (int j = 0; j < xlen; j++)
				{
					COptQuestVariable var = decisionVariables[j];
					x[i][j] = Scale(sol.getVariableValue(var), var);
				}

				y[i] = sol.getPenalizedObjectiveValue();
				if (y[i] < miny)
				{
					miny = y[i];
				}
				if (y[i] > maxy)
				{
					maxy = y[i];
				}
			}
			// each error from the range of all the values
			for (int i = 0; i < n; i++)
			{
				// Example: values from 10 to 30 with errorEstimate 0.01 give every point an error
				// of 0.2.
				e[i] = (maxy - miny) * errorEstimate;
			}

			IDistanceMetric distancer = new EuclideanDistance(); // symmetric euclidean
			IVariogram variogram = new PowerVariogram(x, y, distancer, 1.5, 0);

			this.predictor = new KrigingModel(x, y, e, variogram);
		}

		/// <summary>
		/// Maps v to (v − lower)/(upper − lower), so the bounds map to 0 and 1. A range under
		/// 0.00001 is replaced by 1 to avoid dividing by zero, so a nearly fixed variable maps to v
		/// minus its lower bound.
		/// </summary>
		private double Scale(double v, COptQuestVariable var)
		{
			v = v - var.GetLowerBound();
			double range = var.GetUpperBound() - var.GetLowerBound();
			if (range < 0.00001)
			{
				range = 1;
			}
			v = v / range;
			return v;
		}

		public virtual void PredictObjective(Solution sol)
		{
			int xlen = variables.Count;
			double[] v1 = new double[xlen];

			for (int i = 0; i < xlen; i++)
			{
				COptQuestVariable var = variables[i];
				v1[i] = Scale(sol.getVariableValue(var), var);
			}

			double yout = predictor.Predict(v1);
			sol.setObjectiveValue(objective, yout);
		}

		/// <summary>
		/// Same as the overload above, but it also returns the model's estimated error through
		/// errorRet.
		/// </summary>
		public virtual void PredictObjective(Solution sol, out double? errorRet)
		{
			int xlen = variables.Count;
			double[] v1 = new double[xlen];

			for (int i = 0; i < xlen; i++)
			{
				COptQuestVariable var = variables[i];
				v1[i] = Scale(sol.getVariableValue(var), var);
			}

			PredictionResult results = predictor.PredictWithError(v1);
			double yout = results.GetValue();
			errorRet = results.GetError();

			sol.setObjectiveValue(objective, yout);
		}
	}
}
