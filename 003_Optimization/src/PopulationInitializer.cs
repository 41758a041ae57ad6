namespace Optimization
{
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

	/// <summary>
	/// This class is internal to OptQuest and supports the implementation of the
	/// population methods.
	/// </summary>
	internal class PopulationInitializer : SolutionGenerator
	{
		private readonly int populationSize;
		private readonly int solutionSetSize;
		/// <summary>
		/// The data passed to the populate method, which can affect the
		/// conditions under which this method is called.
		/// </summary>
		private PopulationData _population;

		/// <summary>
		/// Constructs an instance of this population method based on the
		/// current definition.
		/// </summary>
		/// <param name="def">
		///          the definition used by this instance </param>
		/// <param name="poolSize">
		///          the number of candidate solutions that can be created </param>
		/// <param name="setSize">
		///          the number of solutions to be collected </param>
		/// <param name="varPrecision">
		///          the precision of the variables </param>
		/// <param name="populateData">
		///          the structure containing the sampling information </param>
		internal PopulationInitializer(SearchEngine def, int poolSize, int setSize, double varPrecision, PopulationData populateData) : base(def, varPrecision)
		{
			this.populationSize = poolSize;
			this.solutionSetSize = setSize;
			this._population = populateData;
			// initialize the sampler
			if (populateData.Sampler == null)
			{
				// The sampler is only created when absent, so a shared PopulationData keeps its
				// sequence instead of restarting it. Its dimension is the count of real variables.
				populateData.Sampler = new RecurrenceSequence(definition.CountRealVariables());
			}
		}

		/// <summary>
		/// Checks to see if these methods are ready to produce an initial point.
		/// </summary>
		/// <returns> true iff the Population method is ready
		/// </returns>
		protected internal override bool IsEnabled()
		{
			return true;
		}

		/// <summary>
		/// This method collects Solutions using a Population method algorithm
		/// for later use by other OptQuest routines.
		/// </summary>
		public override void Generate()
		{
			if (!this.IsEnabled())
			{
				return;
			}

			// The count includes solutions already waiting for evaluation, so populating stops
			// once the set is full.
			if (definition.GetUnevaluatedSolutions().GetCount() < solutionSetSize)
			{
				PopulateInitialSolutions();
			}
		}



		internal virtual void PopulateInitialSolutions()
		{
			// determine starting time
			long startTime = Clock.CurrentTimeMillis();

			if (traceEnabled)
			{
				DebugLog.WriteText(" ");
				DebugLog.WriteText("CPopulate ================================================");
				DebugLog.WriteText(" ");
			}
			int iSolutionCounter = definition.GetUnevaluatedSolutions().GetCount();
			// populationSize caps the attempts and solutionSetSize caps the successes; a rejected
			// candidate still uses up an attempt.
			for (int i = 0; i < populationSize; i++)
			{
				// if all solutions are collected, exit loop
				if (iSolutionCounter >= solutionSetSize)
				{
					break;
				}

				// grab random values
				double[] ranArray = _population.Sampler.NextPoint();
				// create new solution
				Solution newSol = new Solution(definition);

				// set the variable values according to their bounds
				int counter = 0;
				SolutionInfo solutionInformation;

				foreach (COptQuestVariable var in definition.GetUserModel().GetDecisionVariables())
				{
					 double LB = var.GetLowerBound();
					double UB = var.GetUpperBound();
					 // Maps each sample coordinate linearly onto [LB, UB], e.g. LB 2, UB 6, sample
					 // 0.25 gives 3.
					 double value = LB + ((UB - LB) * ranArray[counter++]);
					newSol.setVariableValue(var, value);
				}

				solutionInformation = new SolutionInfo(SolutionInfo.Populate, definition.CurrentIteration, solutionPool.GetSolutions());
				newSol.setSolutionInfo(solutionInformation);

				// These adjustments run after sampling and overwrite the sampled values of switch
				// and permutation variables.
				if (problemVariables.HasExclusiveVariables())
				{
					FixSwitchVariables(newSol);
				}

				// create permutation value
				if (problemVariables.HasPermutationVariables())
				{
					solutionInformation.SetPartialAlgorithm(SolutionInfo.RandomOrder);
					SolutionOperators.AssignRandomValues(definition, newSol);
				}

				// add this solution
				if (TryAddSolution(newSol))
				{
					iSolutionCounter++;
				}
				else if (TryAddSolution(newSol))
				{
					iSolutionCounter++;
				}
			}
			// accumulate the time spent
			definition.SolutionStatistics.StepTimings[SolutionInfo.Populate] += Clock.CurrentTimeMillis() - startTime;
		}
	}
}
