using System;
using System.Collections.Generic;

namespace Optimization {
	/// <summary>
	/// Design-of-experiments stage. It generates one batch of designed solutions per call until
	/// finished.
	/// </summary>
	internal class ExperimentalDesignStage : SearchAlgorithm {
		/// <summary>
		/// Whether or not we are done </summary>
		private bool finished;
		/// <summary>
		/// The factorial set of experiments
		/// </summary>
		private IList<Solution> experiments;
		/// <summary>
		/// Number of factorial levels to make </summary>
		private int factorialLevels = 2;

		private int lastPoint = -1;

		internal ExperimentalDesignStage(SearchEngine optQuestDef) : base(optQuestDef) {
			searchParameters = optQuestDef.SearchParameters;
			objectivePrecision = searchParameters.STARTING_OBJECTIVE_PRECISION;
			variablePrecision = searchParameters.STARTING_VARIABLE_PRECISION;
			// Used by other generators to pick up upper and lower values
			searchParameters.bDOE = true;
		}

		/// <summary>
		/// Generate solutions to send to the evaluator </summary>
		protected internal override void OnBegin() {
			FractionalFactorialDesign factorial = null;
			// DOE_TYPE 1 uses the best two-level template, 2 a full factorial in chunks, and 3 an
			// orthogonal array. Any other value generates nothing and leaves finished false.
			int doeType = searchParameters.DOE_TYPE;
			if (doeType == 1)
			{
				Template experimentSet = new ExperimentSource(definition).FindBest(2);
				// Without a template the stage stays unfinished and experiments is unchanged.
				if (experimentSet == null) {
					return;
				}
				factorial = new FractionalFactorialDesign(definition, variablePrecision);
				factorial.AddExperiments(experimentSet);
				experiments = factorial.GetGeneratedSolutions();
				finished = true;
			} else if (doeType == 2)
			{
				factorial = new FractionalFactorialDesign(definition, variablePrecision);
				// Type 2 resumes after lastPoint on every call. It finishes once the last index
				// L^k - 1 is reached; for example, 2 levels and 3 factors finish at index 7.
				lastPoint = factorial.GenerateUniformPoints(factorialLevels, lastPoint);
				if (lastPoint >= Math.Pow(factorialLevels, factorial.GetFactorCount()) - 1) {
					finished = true;
				}
				experiments = factorial.GetGeneratedSolutions();
			} else if (doeType == 3)
			{
				factorial = new FractionalFactorialDesign(definition, variablePrecision);
				factorial.BuildOrthogonalArray(false);
				finished = true;
				experiments = factorial.GetGeneratedSolutions();
			}
		}

		/// <summary>
		/// Makes sure this generator is finished </summary>
		protected internal override bool IsFinished() {
			return finished;
		}

		/// <summary>
		/// Checks to see if we have evaluated all DOE solutions </summary>
		/// <returns> whether or not we have evaluated all of the solutions </returns>
		protected internal override bool IsStalled() {
			// True only when every generated experiment is evaluated. An empty list counts as
			// evaluated.
			for (int i = 0; i < experiments.Count; i++) {
				if (!experiments[i].isEvaluated()) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// No mapping needed for DOE
		/// </summary>
		internal override void ProcessSolution(Solution sol) {
		}
	}
}
