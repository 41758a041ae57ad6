/*
 * Produces candidate solutions by fitting Kriging surrogates to a given solution set, optimizing
 * each surrogate, and offering its best results to the search. Generate sets up an inner
 * optimization at the generator's variable precision and switches the engine into Kriging
 * sub-search mode. It runs one pass with a small error estimate and, when refinements are enabled,
 * three more with larger estimates. Finally it returns the engine to standard mode.
 */
using System.Collections.Generic;

namespace Optimization
{
	internal class KrigingSearch : SolutionGenerator
	{
		protected internal KrigingData krigData;
		protected internal IList<Solution> useSolutions;
		protected internal bool runRefinements = true;

		internal KrigingSearch(SearchEngine def, double varPrecision, IList<Solution> useSolutions, KrigingData krigData) : base(def, varPrecision)
		{
			this.useSolutions = useSolutions;
			this.krigData = krigData;
			// Refinement passes run only when the replication count is zero or negative.
			if (krigData.replicationCount <= 0)
			{
				runRefinements = true;
			}
			else
			{
				runRefinements = false;
			}
		}

		protected internal override bool IsEnabled()
		{
			return true;
		}

		/// <summary>
		/// Rebuilds the surrogate and reoptimizes, then walks the inner results from best downward.
		/// It stops once KRIG_TOP_N_SOLUTIONS have been accepted by TryAddSolution or no more
		/// results exist; rejected candidates do not count toward the goal.
		/// </summary>
		protected internal virtual void AddTopSolutions(KrigingOptimization krigOptimization)
		{
			krigOptimization.CreateObjective();
			krigOptimization.Optimize();
			Solution newSol;

			int found = 0;
			int tried = 0;

			int goal = KrigingSettings.KRIG_TOP_N_SOLUTIONS;
			while (found < goal)
			{
				tried++;
				com.qualavan.optquest.COptQuestSolution sol = krigOptimization.GetNthBestSolution(tried);
				if (sol == null)
				{
					break;
				}

				// Each accepted candidate is tagged as Kriging-generated.
				newSol = new Solution(definition, sol.GetRawSolution());
				newSol.setSolutionInfo(new SolutionInfo(SolutionInfo.Krig));

				if (TryAddSolution(newSol))
				{
					found++;
				}
			}
		}

		public override void Generate()
		{
			if (!IsEnabled())
			{
				return;
			}

			com.qualavan.optquest.COptQuestSearchParameters sp = new com.qualavan.optquest.COptQuestSearchParameters();
			// The inner search has Kriging generation and nonlinear handling turned off.
			sp.bKRIG_GENERATOR = false;
			sp.bHANDLE_NONLINEAR = false;
			sp.STARTING_VARIABLE_PRECISION = variablePrecision;
			sp.ENDING_VARIABLE_PRECISION = variablePrecision;
			sp.bAUTOSTOPCYCLES = true;

			definition.SearchMode = SearchEngine.SearchModeKind.KrigingSubSearch;

			KrigingOptimization krigingOptimization = new KrigingOptimization(sp, krigData.licenseId);

			krigingOptimization.SetModel(definition.GetUserModel(), useSolutions);

			// Each pass rebuilds the surrogate with an error estimate ten times the previous one,
			// from 0.0001 up to 0.1.
			krigingOptimization.SetErrorEstimate(0.0001);
			AddTopSolutions(krigingOptimization);
			if (runRefinements == true)
			{
				krigingOptimization.SetErrorEstimate(0.001);
				AddTopSolutions(krigingOptimization);
				krigingOptimization.SetErrorEstimate(0.01);
				AddTopSolutions(krigingOptimization);
				krigingOptimization.SetErrorEstimate(0.1);
				AddTopSolutions(krigingOptimization);
			}

			definition.SearchMode = SearchEngine.SearchModeKind.Standard;
		}
	}
}
