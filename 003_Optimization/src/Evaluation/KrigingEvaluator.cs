using System;
using System.Collections.Generic;
using System.Linq;
using com.qualavan.optquest;
using com.qualavan.optquest.heatmap;
using Optimization;

namespace Evaluation
{
	/// <summary>
	/// Solution generator based on kriging: fits the kriging model to the evaluated solutions (the
	/// replication manager reports each one) and queues the sampled candidate with the lowest bound
	/// (prediction less its error) on the objective.
	/// </summary>
	internal class KrigingEvaluator : SolutionGenerator
	{
		/// <summary>
		/// Number of candidates sampled on each Generate call. At most one of them, the best, is
		/// queued.
		/// </summary>
		private const int CandidateCount = 200;
		/// <summary>
		/// Keyed by iteration, so the replications of one solution count once. TryAdd keeps the
		/// first entry stored under a key.
		/// </summary>
		private IDictionary<int, Solution> evaluated = new Dictionary<int, Solution>();

		/// <summary>
		/// Constructor. </summary>
		/// <param name="candidates"> Candidate points </param>
		/// <param name="revisitCriterias"> Criteria for revisiting points </param>
		/// <param name="evaluators"> Kriging evaluators </param>
		/// <param name="dimIdxs"> Dimension indexes </param>
		/// <param name="def"> Optimization definition </param>
		/// <param name="varPrecision"> Precision to use for floating point variables. </param>
		internal KrigingEvaluator(CandidatePoints candidates, RevisitCriteria revisitCriterias, COptQuestKrigEvaluator[] evaluators, IList<int> dimIdxs, SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}

		/// <summary>
		/// Should this solver be called? </summary>
		/// <returns> Always true </returns>
		protected internal override bool IsEnabled()
		{
			return true;
		}

		/// <summary>
		/// Generate solutions. </summary>
		public override void Generate()
		{
			List<Solution> data = new List<Solution>(evaluated.Values);
			// With fewer than two evaluated solutions there is no model to fit, and no candidate
			// is queued.
			if (data.Count < 2)
			{
				return;
			}
			// Maximised objectives are negated so that lower is better throughout. The best point
			// and the lowest bound then both mean the most promising one.
			double sign = definition.GetObjective().IsMinimize() ? 1 : -1;
			double[][] x = new double[data.Count][];
			double[] y = new double[data.Count];
			for (int i = 0; i < data.Count; i++)
			{
				x[i] = Scale(data[i]);
				y[i] = sign * data[i].getObjectiveValue();
			}
			// a small error estimate, as KrigingObjective gives it, keeps the equations solvable
			double[] errors = Enumerable.Repeat((y.Max() - y.Min()) * 0.0001, data.Count).ToArray();
			// The model works on scaled points, so distances are comparable across variables
			// whatever their units.
			KrigingModel model = new KrigingModel(x, y, errors, new PowerVariogram(x, y, new EuclideanDistance(), 1.5, 0));

			// candidates: half uniform over the bounds, half near the best solution
			Solution best = data[Array.IndexOf(y, y.Min())], chosen = null;
			double chosenBound = double.PositiveInfinity;
			for (int n = 0; n < CandidateCount; n++)
			{
				Solution sol = new Solution(definition);
				foreach (COptQuestVariable var in variables)
				{
					double range = var.GetUpperBound() - var.GetLowerBound();
					// Even n draws uniformly within the bounds. Odd n draws from a normal centred
					// on the best value with a deviation of a tenth of the range; bounds 0..50
					// give a deviation of 5.
					double value = n % 2 == 0 ? definition.RandomSource.NextDoubleInRange(var.GetLowerBound(), var.GetUpperBound()) : definition.RandomSource.NextNormal(best.getVariableValue(var), 0.1 * range);
					// Normal draws can leave the bounds, so each value is clamped; 53 on 0..50
					// becomes 50.
					sol.setVariableValue(var, Math.Min(var.GetUpperBound(), Math.Max(var.GetLowerBound(), value)));
				}
				sol = PrepareSolution(sol);
				// Candidates that PrepareSolution turns into null, and duplicates, are skipped.
				// Fewer than 200 may be scored, and chosen can stay null.
				if (sol == null || IsDuplicate(sol))
				{
					continue;
				}
				PredictionResult prediction = model.PredictWithError(Scale(sol));
				// A lower prediction or a larger error both favour a candidate, so poorly known
				// regions can win. The strict comparison keeps the earlier candidate on ties.
				if (prediction.GetValue() - prediction.GetError() < chosenBound)
				{
					chosenBound = prediction.GetValue() - prediction.GetError();
					chosen = sol;
				}
			}
			// When every candidate was skipped, nothing is stored this round.
			if (chosen != null)
			{
				chosen.setSolutionInfo(new SolutionInfo(SolutionInfo.Krig));
				StoreSolution(chosen);
			}
		}

		/// <summary>
		/// The variable values of a solution scaled to [0, 1] </summary>
		private double[] Scale(Solution sol)
		{
			double[] point = new double[variables.Count];
			for (int j = 0; j < point.Length; j++)
			{
				double range = variables[j].GetUpperBound() - variables[j].GetLowerBound();
				// Maps each value onto 0..1 of its bounds; with bounds 10..30, a value of 15 gives
				// 0.25. Ranges below 0.00001 divide by 1 instead, so a variable with bounds 5..5
				// maps to 0.
				point[j] = (sol.getVariableValue(variables[j]) - variables[j].GetLowerBound()) / (range < 0.00001 ? 1 : range);
			}
			return point;
		}

		/// <summary>
		/// Called when a solution was evaluated. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnEvaluated(Solution s)
		{
		}

		/// <summary>
		/// Called when a solution was revisited. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnRevisited(Solution s)
		{
			// its first replication gathers the others
			evaluated.TryAdd(s.getIteration(), s);
		}

		/// <summary>
		/// Called when a solution was rejected. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnRejected(Solution s)
		{
		}
	}
}
