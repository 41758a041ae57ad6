using System.Collections;
using System.Collections.Generic;

namespace Optimization
{

	using COptQuestException = com.qualavan.optquest.COptQuestException;
	using COptQuestFrontierMultiObjective = com.qualavan.optquest.COptQuestFrontierMultiObjective;
	using COptQuestOptimization = com.qualavan.optquest.COptQuestOptimization;
	using COptQuestSearchParameters = com.qualavan.optquest.COptQuestSearchParameters;
	using COptQuestSolution = com.qualavan.optquest.COptQuestSolution;

	/// <summary>
	/// This class handles step by step optimization control API.
	/// </summary>
	internal class OptimizationRunner : OptimizationWrapper
	{
		/// <summary>
		/// Stores newly evaluated solutions </summary>
		private IList<COptQuestSolution> evaluatedSolutions = new List<COptQuestSolution>();

		/// <summary>
		/// Constructor. Step by step optimization instance is created. </summary>

		internal OptimizationRunner() : base(null)
		{
		}

		/// <summary>
		/// Constructor </summary>
		/// <param name="license"> License type </param>

		internal OptimizationRunner(int license) : base(null, license)
		{
		}

		/// <summary>
		/// Constructor. </summary>
		/// <param name="search"> search parameters </param>

		internal OptimizationRunner(COptQuestSearchParameters search) : base(null, search)
		{
		}

		/// <summary>
		/// Set up the step by step optimization. </summary>
		internal virtual void Start()
		{
			try
			{
				SolutionStatistics optSettings;

				// Logging is optional. When present, the problem is logged before Initialize
				// validates it.
				if (Logger != null)
				{
					Logger.LogProblem();
				}

				// Validate all settings.
				Initialize();

				// Validate optimization settings.
				optSettings = Context.SolutionStatistics;

				// Reached only when Initialize succeeded. A COptQuestException on the way sets
				// reason 10 instead.
				optSettings.AllocateCounterArrays();
				Context.SetTerminationReason(1);
				Context.SetEvaluatorCount(1000);
			}
			catch (COptQuestException oqe)
			{
				// Records the termination reason and passes the exception on to the caller.
				Context.SetTerminationReason(10);
				throw oqe;
			}
		}

		/// <summary>
		/// Suggest the next solution. </summary>
		/// <returns> A suggested solution. </returns>
		internal virtual COptQuestSolution GetNextSolution()
		{
			// It could be null if the optimization has ended
			return NextSolution();
		}

		/// <summary>
		/// Submit the next solution.
		/// Store the evaluated solution into a container. </summary>
		/// <param name="oqSol"> An evaluated solution.
		///   @oq_searchengine step-by-step </param>
		internal override void ReportStatus(COptQuestSolution oqSol)
		{
			// Only buffers the solution. Callers collect the buffered ones through DrainSolutions.
			evaluatedSolutions.Add(oqSol);
		}

		/// <summary>
		/// Return the stored solutions.
		/// Empty the container that stores solutions. </summary>
		/// <returns> The SolutionList type where it stored all evaluated solutions.
		///   @oq_searchengine step-by-step </returns>
		internal virtual IList<COptQuestSolution> DrainSolutions()
		{
			IList<COptQuestSolution> tempList;

			// Every call returns a new list owned by the caller, including when nothing is
			// buffered.
			if (evaluatedSolutions.Count == 0)
			{
				return new List<COptQuestSolution>();
			}
			// Copied before Clear, so the returned list keeps the drained entries.
			tempList = new List<COptQuestSolution>(evaluatedSolutions);
			// Empty the IList
			evaluatedSolutions.Clear();
			return tempList;
		}

		/// <summary>
		/// End the optimization if it is not done yet. </summary>
		internal virtual void Stop()
		{
			// Only the termination reason changes. Solutions already buffered stay until drained.
			Context.SetTerminationReason(8); // Mark optimization as done
		}

		/// <summary>
		/// This method will suggest the next solution to evaluate.
		/// For the step-by-step optimization where the optimization process
		///  will be done outside OptQuest.
		/// </summary>
		/// <returns> The trial solution that should be simulated
		///  @oq_searchengine step_by_step </returns>
		protected internal override COptQuestSolution NextSolution()
		{
			// Look for next solution
			if (LicenseValidator2.IsSpecialLicense(LicenseId))
			{
				// Under a special license the run is capped at the default limit, and reaching it
				// throws -15200.
				if (Context.CurrentIteration >= Context.GetDefaultLimit())
				{
					throw new COptQuestException(-15200);
				}
			}
	
			// For a frontier multi-objective, the phase check runs before pending solutions are
			// finished.
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
			{
				((COptQuestFrontierMultiObjective) Context.GetObjective()).CheckPhaseEnd();
			}
	
			FinishPendingSolutions();
	
			// A solution is ensured only while iterations remain. Otherwise GetNewSolution may
			// return null, and GetNextSolution passes that on.
			if (Context.GetSolutionSource().HasMoreIterations())
			{
				// No solution found
				EnsureSolutionAvailable();
			}
			// return current solution
			return Context.GetSolutionSource().GetNewSolution();
		}
	}
}
