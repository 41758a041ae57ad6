/*
 * Generates candidate solutions for the diversification stage. Each begin either continues an
 * enumeration already under way, or seeds boundary solutions once and then calls a population
 * initializer with a growing size until unevaluated solutions appear. If none appear and all
 * variables are valid, it switches to enumeration.
 */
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
			if (isEnumerating) {
				new EnumerationSearch(definition, variablePrecision, enumerationState).Generate();
				return;
			}

			variablePrecision = searchParameters.ENDING_VARIABLE_PRECISION;
			if (!isSeeded) {
				isSeeded = true;
				new BoundarySeedHeuristic(definition, variablePrecision).Generate();
			}

			int maxSize = searchParameters.DIVERSITY_MEGA_INIT;
			// Size grows geometrically, e.g. an initial size of 100 with factor 2 tries 100, 200,
			// 400, and so on, stopping once it exceeds the maximum.
			while (definition.GetUnevaluatedSolutions().GetCount() <= 0) {
				if (maxSize > searchParameters.DIVERSITY_MEGA_MAX) {
					break;
				}
				new PopulationInitializer(definition, maxSize, searchParameters.DIVERSITY_NUMSOLUTIONS, variablePrecision, populationData).Generate();
				maxSize = (int)(maxSize * searchParameters.DIVERSITY_EXPANSION_FACTOR);
			}
			// End diversification if we can't find any solutions
			if (definition.GetUnevaluatedSolutions().GetCount() <= 0 && AreAllVariablesValid()) {
				EnumerationSearch search = new EnumerationSearch(definition, variablePrecision, enumerationState);
				// Set so later begins resume this enumeration at the top instead of reseeding.
				isEnumerating = true;
				search.Generate();
				return;
			}
		}
	}
}
