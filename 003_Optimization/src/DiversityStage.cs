namespace Optimization {
	internal class DiversityStage : SearchAlgorithm {
		/// <summary>
		/// Constructor for the diversification generator </summary>
		internal DiversityStage(SearchEngine optQuestDef) : base(optQuestDef) {
			solutionPool.GetReferenceSet().SetSortType(SolutionManager.SortType.SORT_TAIL);

		}

		/// <summary>
		/// Tries to evaluate many solutions </summary>
		protected internal override void OnBegin() {
			// END_DIVERSIFICATION
			if (isPendingRestart) {
				new EnumerationSearch(definition, variablePrecision, moveTracker).Generate();
				return;
			}

			variablePrecision = searchParameters.ENDING_VARIABLE_PRECISION;
			if (!isSuspended) {
				isSuspended = true;
				new BoundarySeedHeuristic(definition, variablePrecision).Generate();
			}

			int maxSize = searchParameters.DIVERSITY_MEGA_INIT;
			while (definition.GetUnevaluatedSolutions().GetCount() <= 0) {
				if (maxSize > searchParameters.DIVERSITY_MEGA_MAX) {
					break;
				}
				new PopulationInitializer(definition, maxSize, searchParameters.DIVERSITY_NUMSOLUTIONS, variablePrecision, sequenceGenerator).Generate();
				maxSize = (int)(maxSize * searchParameters.DIVERSITY_EXPANSION_FACTOR);
			}
			// End diversification if we can't find any solutions
			if (definition.GetUnevaluatedSolutions().GetCount() <= 0 && AreAllVariablesValid()) {
				EnumerationSearch search = new EnumerationSearch(definition, variablePrecision, moveTracker);
				isPendingRestart = true;
				search.Generate();
				return;
			}
		}
	}
}
