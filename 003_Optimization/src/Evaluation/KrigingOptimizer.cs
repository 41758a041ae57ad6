using Optimization;

namespace Evaluation
{
	/// <summary>
	/// Search algorithm based on kriging: an initial design as the diversity search makes it,
	/// then each new point is the one the kriging model of the evaluated solutions rates best.
	/// </summary>
	internal class KrigingOptimizer : SearchAlgorithm
	{
		private KrigingEvaluator evaluator;

		/// <summary>
		/// Constructor. </summary>
		/// <param name="optQuestDef"> Optimization definition </param>
		public KrigingOptimizer(SearchEngine optQuestDef) : base(optQuestDef)
		{
		}

		/// <summary>
		/// Prepare the algorithm. </summary>
		public virtual void Initialize()
		{
			variablePrecision = searchParameters.ENDING_VARIABLE_PRECISION;
		}

		/// <summary>
		/// Called when the algorithm begins. </summary>
		protected internal override void OnBegin()
		{
			// The first call seeds boundary solutions and the initial diverse population. Every
			// later call asks the kriging evaluator for one candidate.
			if (!isSeeded)
			{
				isSeeded = true;
				new BoundarySeedHeuristic(definition, variablePrecision).Generate();
				new PopulationInitializer(definition, searchParameters.DIVERSITY_MEGA_INIT, searchParameters.DIVERSITY_NUMSOLUTIONS, variablePrecision, populationData).Generate();
			}
			else
			{
				GetKrigingEvaluator().Generate();
			}
			// the model found nothing new: a diverse solution, or the rest of a small discrete space
			if (definition.GetUnevaluatedSolutions().GetCount() <= 0)
			{
				// Only one extra diverse solution is asked for here.
				new PopulationInitializer(definition, searchParameters.DIVERSITY_MEGA_INIT, 1, variablePrecision, populationData).Generate();
			}
			// Enumeration runs only if the diverse fill also left nothing unevaluated and every
			// variable is valid.
			if (definition.GetUnevaluatedSolutions().GetCount() <= 0 && AreAllVariablesValid())
			{
				new EnumerationSearch(definition, variablePrecision, enumerationState).Generate();
			}
		}

		/// <summary>
		/// Whether the algorithm is done. </summary>
		/// <returns> Never: it runs until the run's limits </returns>
		protected internal override bool IsFinished()
		{
			return false;
		}

		/// <summary>
		/// Create the kriging evaluator. </summary>
		/// <returns> The evaluator the algorithm and the replication manager share </returns>
		public virtual KrigingEvaluator GetKrigingEvaluator()
		{
			// Created once and then reused, so the solutions it has collected carry over between
			// OnBegin calls.
			if (evaluator == null)
			{
				evaluator = new KrigingEvaluator(null, null, null, null, definition, variablePrecision);
			}
			return evaluator;
		}
	}
}
