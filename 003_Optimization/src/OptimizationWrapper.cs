/*
 * Builds an optimization problem on a SearchEngine context and drives its runs for a host
 * COptQuestOptimization, which evaluates each solution and receives status and frontier callbacks.
 * Model calls register variables, objectives, constraints and requirements on both Context and a
 * ProblemModel. Initialize validates and prepares all of this once. RunLoop then repeatedly
 * dequeues a solution, has the host evaluate it, records the result and applies any model changes,
 * until the stop checks end the run. Change flags, pending extra iterations or seconds, and the
 * timer are shared across these steps, so the expected order is: build the model, Run or Begin,
 * then OptimizeAdditional or ContinueOptimization.
 */
using System;
using System.Collections.Generic;

using com.qualavan.optquest;

namespace Optimization
{
	using Evaluation;
	
	internal class OptimizationWrapper
	{
		/// <summary>
		/// Host object that evaluates solutions (Evaluate), takes status reports (MonitorStatus)
		/// and rebuilds the efficient frontier; the wrapper calls back into it from the run loop.
		/// </summary>
		private COptQuestOptimization optimization;
		/// <summary>
		/// Engine state that almost every method here reads or changes: variables, constraints,
		/// pools, search parameters, limits and the termination reason.
		/// </summary>
		protected SearchEngine Context;
		/// <summary>
		/// Stays null until EnableLogging; every logging call checks for null first, so logging is
		/// optional.
		/// </summary>
		protected internal ProblemXmlLogger Logger = null;
		
		/// <summary>
		/// Second record of the user's variables, objective, constraints and requirements;
		/// Initialize passes it to Context.SetUserModel.
		/// </summary>
		private ProblemModel model = new ProblemModel();
		/// <summary>
		/// Set when a variable string constraint is moved to its next bound; ApplyModelChanges
		/// reads it, resets it and counts it as a constraint change, which forces reclassification.
		/// </summary>
		private bool stringConstraintsChanged = false;
		/// <summary>
		/// Once any moved string constraint reports itself linear, this stays true for the life of
		/// the wrapper.
		/// </summary>
		private bool hasLinearStringConstraint = false;
		/// <summary>
		/// Set only after Initialize, when Context really removed a constraint; ApplyModelChanges
		/// clears it after re-finalizing the model.
		/// </summary>
		private bool constraintRemoved = false;
		/// <summary>
		/// Set when constraints are added after a run has set a termination reason, so the next
		/// ApplyModelChanges revalidates pools even if no other flag changed.
		/// </summary>
		private bool requirementsOrderChanged = false;
		
		/// <summary>
		/// Default license id. The license constructor or SetLicense replaces it; CheckLicense
		/// tests it in Initialize and CheckStopCriteria tests it on every pass.
		/// </summary>
		protected internal int LicenseId = 999999999;
		
		/// <summary>
		/// Created by Initialize and PrepareAdditional*, paused at the end of RunLoop and resumed
		/// by PrepareContinuation; until it exists, GetElapsedSeconds reports 0.
		/// </summary>
		private ElapsedTimer timer = null;
		/// <summary>
		/// Extra iterations and seconds requested through AddIterations and AddSeconds. They are -1
		/// after StopOptimization, 0 once consumed or after FinishRun, and positive only while a
		/// request is pending.
		/// </summary>
		private int additionalIterations = - 1;
		private int additionalSeconds = - 1;
		/// <summary>
		/// Guards Initialize so it does its work once. FinalizeModel failures reset it so the next
		/// call tries again.
		/// </summary>
		private bool initialized = false;
		/// <summary>
		/// Limits the Context.Reset fallback in EnsureSolutionAvailable to one attempt; nothing in
		/// this class sets it back to false.
		/// </summary>
		private bool restartAttempted = false;
		
		/// <summary>
		/// Uses default search parameters. LicenseId keeps its field default and, unlike the
		/// license constructor, is not passed to Context.
		/// </summary>
		internal OptimizationWrapper(COptQuestOptimization optQuest)
		{
			Context = new SearchEngine(new COptQuestSearchParameters());
			optimization = optQuest;
		}
		
		/// <summary>
		/// The license is kept in two places: locally for CheckLicense and the stop checks, and on
		/// Context for engine use.
		/// </summary>
		internal OptimizationWrapper(COptQuestOptimization optQuest, int license)
		{
			LicenseId = license;
			Context = new SearchEngine(new COptQuestSearchParameters());
			Context.SetLicenseId(license);
			optimization = optQuest;
		}
		
		/// <summary>
		/// Caller-supplied search parameters; LicenseId keeps its field default and Context gets no
		/// license id here.
		/// </summary>
		internal OptimizationWrapper(COptQuestOptimization optQuest, COptQuestSearchParameters search)
		{
			Context = new SearchEngine(search);
			optimization = optQuest;
		}
		
		internal virtual void ReportStatus(COptQuestSolution oqSol)
		{
			optimization.MonitorStatus(oqSol);
		}
		
		/// <summary>
		/// Turning direct-only mode on disables the semaphore and also clears the kriging generator
		/// flag; SetKrigingGenerator then refuses to turn that flag back on while the semaphore is
		/// disabled.
		/// </summary>
		internal virtual void SetDirectOnly(bool onOff)
		{
			Context.SetSemaphoreDisabled(onOff);
			Context.SearchParameters.bKRIG_GENERATOR = ! onOff;
		}
		
		internal virtual bool IsDirectOnly()
		{
			return Context.IsSemaphoreDisabled();
		}
		
		internal virtual void SetBatchMode(bool onOff)
		{
			Context.SetBatchMode(onOff);
		}
		
		internal virtual bool IsBatchMode()
		{
			return Context.IsBatchMode();
		}
		
		/// <summary>
		/// Applies any pending variable, constraint, requirement or objective changes first, then
		/// invalidates the elite pool sort so rankings are recomputed against the changed model.
		/// </summary>
		internal virtual void ResetModel()
		{
			ApplyModelChanges();
			Context.GetElitePool().InvalidateSort();
		}
		
		internal virtual void SetRunName(System.String name)
		{
			Context.RunName = name;
		}
		
		internal virtual System.String GetRunName()
		{
			return Context.RunName;
		}
		
		internal virtual void SetCrossEntropy(bool useCrossEntropy)
		{
			Context.SearchParameters.bCROSSENTROPY = useCrossEntropy;
		}
		
		internal virtual bool UsesCrossEntropy()
		{
			return Context.SearchParameters.bCROSSENTROPY;
		}
		
		internal virtual void SetDesignOfExperiments(bool useDOE)
		{
			Context.SearchParameters.bDOE = useDOE;
		}

		internal virtual int GetSolutionCount()
		{
			// No solution source is selected until Initialize, so the count is 0 before then
			// rather than a read from the elite pool.
			if (Context.GetSolutionSource() == null)
				return 0;
			
			return Context.GetElitePool().GetTotalCount();
		}
		
		internal virtual bool IsRunFinished()
		{
			return Context.IsTerminating();
		}
		
		/// <summary>
		/// The host rebuilds the frontier first, then Context finalizes the archive. Callers run
		/// this before moving a constraint bound so the archive reflects feasibility under the old
		/// bound.
		/// </summary>
		private void  UpdateEfficientFrontier()
		{
			optimization.EfficientFrontier();
			Context.FinalizeArchive();
		}
		
		internal virtual int GetArchiveCount()
		{
			return this.Context.GetArchiveCount();
		}
		
		internal virtual COptQuestSolution GetEfficientFrontierSolution(int n)
		{
			return this.Context.GetSolution(n);
		}
		
		internal virtual bool IsArchivedSolutionFeasible(int n)
		{
			return this.Context.IsArchivedSolutionFeasible(n);
		}
		
		/// <summary>
		/// Hands a solution back to the solution source. Null solutions and solutions already
		/// flagged as evaluated are ignored, and nothing is passed on once the stop flag is set.
		/// </summary>
		internal virtual void RecordSolution(COptQuestSolution solution)
		{
			if (solution == null)
				return ;
			
			if (solution.IsEvaluated())
				return ;
			
			if (! Context.IsStopFlagSet())
				Context.GetSolutionSource().ReceiveEvaluatedSolution(solution, this);
		}
		
		internal virtual void SetMaxIterations(int numberOfIterations)
		{
			Context.SetIterationLimit(numberOfIterations);
		}
		
		internal virtual int GetMaxIterations()
		{
			return Context.GetIterationLimit();
		}
		
		internal virtual void  SetMaxSeconds(int NumberOfSeconds)
		{
			Context.MaximumTime = NumberOfSeconds;
		}
		
		internal virtual int GetMaxSeconds()
		{
			return Context.MaximumTime;
		}
		
		/// <summary>
		/// Reports 0 before Initialize creates the timer, so the time check in CheckStopCriteria
		/// cannot fire before a run.
		/// </summary>
		internal virtual int GetElapsedSeconds()
		{
			if (timer == null)
				return 0;
			
			return timer.GetElapsedSeconds();
		}
		
		internal virtual void  SetUserControlledStop(bool stop)
		{
			Context.UserControlledStop = stop;
		}
		
		internal virtual bool IsUserControlledStop()
		{
			return Context.UserControlledStop;
		}
		
		/// <summary>
		/// Variables cannot be added once suggested solutions are queued, because those solutions
		/// were sized for the earlier variable set.
		/// </summary>
		internal virtual void AddVariable(COptQuestVariable variable)
		{
			if (Context.PendingSuggestedSolutions.Count > 0)
				throw new COptQuestException(-11070);
			System.String name = "";
			name = variable.GetName();
			// Names are compared in lower case, so "Cost" and "cost" count as duplicates; an empty
			// name skips every name check below.
			name = name.ToLower();
			if (name != null && name.Length > 0)
			{
				char ch = name[0];
				// A leading digit is rejected, e.g. "1x"; "x1" passes this test.
				if (ch >= '0' && ch <= '9')
				{
					throw new COptQuestException(-11093, 0, variable.GetName());
				}
				else if (new EquationParser2(Context).IsKnownName(name))
				{
					// Rejects names the equation parser already knows, so string constraints can
					// refer to variables without ambiguity.
					throw new COptQuestException(-11083, 0, variable.GetName());
				}
				// Linear scan over existing variables for a case-insensitive duplicate.
				foreach(COptQuestVariable i_variables in Context.GetVariables())
				{
					if (i_variables.GetName().ToLower().Equals(name))
						throw new COptQuestException(-11081, 0, variable.GetName());
				}
			}
			// The ID equals the count before adding, so IDs are zero-based positions in insertion
			// order: the third variable added gets ID 2.
			variable.setID(Context.GetVariableCount());
			Context.AddVariable(variable);
			this.model.AddVariable(variable);
		}
		
		internal virtual void  AddSelectionGroup(COptQuestSelectionGroup group)
		{
			Context.SelectionGroups.Add(group);
		}


		/// <summary>
		/// Only one objective may be set; a second call to this method or to SetObjectiveFunction
		/// throws. The objective is linked to Context after registration.
		/// </summary>
		internal virtual void SetObjective(COptQuestObjective objective)
		{
			if (Context.GetObjective() != null)
				throw new COptQuestException(-11044);
			Context.SetObjective(objective);
			this.model.SetObjective(objective);
			objective.setEngine(Context);
		}
		
		internal virtual COptQuestObjective GetObjective()
		{
			return Context.GetObjective();
		}
		
		/// <summary>
		/// Only one discount rate variable is allowed. The cast throws InvalidCastException if the
		/// argument is not a COptQuestDiscountRateVariable.
		/// </summary>
		internal virtual void SetDiscountRateVariable(COptQuestVariable discountRate)
		{
			if (Context.HasDiscountRateVariable)
				throw new COptQuestException(-11086);
			Context.DiscountRateVariable = (COptQuestDiscountRateVariable) discountRate;
			Context.HasDiscountRateVariable = true;
		}
		
		internal virtual void AddConstraint(COptQuestConstraint constraint)
		{
			// IDs come from one post-incremented counter on Context that numeric and string
			// constraints share, so IDs are unique across both kinds.
			constraint.setID(Context.NextConstraintID++);
			Context.AddConstraint(constraint);
			this.model.AddConstraint(constraint);
			// A nonzero termination reason means a run has started, so the requirement order must
			// be refreshed on the next model update.
			if (Context.GetTerminationReason() != 0)
			{
				requirementsOrderChanged = true;
			}
		}
		
		internal virtual void AddConstraint(COptQuestStringConstraint constraint)
		{
			// The ID is taken before the equation is checked, so a rejected empty equation still
			// uses up one counter value.
			constraint.setID(Context.NextConstraintID++);
			if (constraint.GetEquation() == null || constraint.GetEquation().Length == 0)
				throw new COptQuestException(-11061);
			constraint.setEngine(Context);
			Context.AddConstraint(constraint);
			this.model.AddStringConstraint(constraint);
			// Before a run, Initialize parses all string constraints through
			// ProcessStringConstraints; one added after a run is parsed right away here.
			if (Context.GetTerminationReason() != 0)
			{
				requirementsOrderChanged = true;
				Context.ProcessStringConstraint(constraint);
			}
		}
		
		/// <summary>
		/// An Or constraint is registered as one unit. A resource constraint is split so each
		/// member constraint is added directly to Context; those members get no ID and are not
		/// added to model.
		/// </summary>
		internal virtual void AddConstraint(COptQuestCompoundConstraint constraint)
		{
			if (constraint is COptQuestOrConstraint)
				Context.AddOrConstraint((COptQuestOrConstraint) constraint);
			if (constraint is COptQuestResourceConstraint)
			{
				foreach(COptQuestConstraint constr in ((COptQuestResourceConstraint) constraint).constraints)
				{
					Context.AddConstraint(constr);
				}
			}
		}
		
		internal virtual void RemoveConstraint(COptQuestConstraint constraint)
		{
			// The removed flag is raised only when Context actually held the constraint and
			// Initialize has run; before that, Initialize finalizes the model anyway. The removal
			// is logged either way.
			if (Context.RemoveConstraint(constraint) && initialized)
			{
				constraintRemoved = true;
			}
			if (Logger != null)
				Logger.LogRemoveConstraint(constraint);
		}
		
		internal virtual void RemoveConstraint(COptQuestStringConstraint constraint)
		{
			if (Context.RemoveConstraint(constraint) && initialized)
			{
				constraintRemoved = true;
			}
			if (Logger != null)
				Logger.LogRemoveConstraint(constraint);
		}
		
		internal virtual void AddRequirement(COptQuestRequirement requirement)
		{
			// Per GetTerminationReason, 1 means a run is in progress, so requirements cannot be
			// added during RunLoop.
			if (Context.GetTerminationReason() == 1)
				throw new COptQuestException(-11073);
			Context.AddRequirement(requirement);
			this.model.AddRequirement(requirement);
		}
		
		/// <summary>
		/// Only the group is registered here. Initialize later adds each member through
		/// AddRequirement, which also places it in model.
		/// </summary>
		internal virtual void AddRequirement(COptQuestOrRequirement requirement)
		{
			if (Context.GetTerminationReason() == 1)
				throw new COptQuestException(-11073);
			Context.AddOrRequirement(requirement);
		}
		
		internal virtual void RemoveRequirement(COptQuestRequirement requirement)
		{
			// The requirement stays in Context and is relaxed rather than deleted, so solution
			// requirement counts keep matching what ValidateBestSolution checks.
			Context.RelaxRequirement(requirement);
		}
		
		/// <summary>
		/// Manual counterpart of the automatic bound schedule; it is allowed only in
		/// user-controlled variable constraint mode. The frontier is refreshed before any bound
		/// moves.
		/// </summary>
		internal virtual void MoveVariableConstraintsToNextBound()
		{
			if (!Context.UserControlledVariableConstraint)
				throw new COptQuestException(-11091);
			UpdateEfficientFrontier();
			foreach(COptQuestStringConstraint constraint in Context.StringConstraints)
			{
				if (constraint.IsVariable())
				{
					constraint.moveToNextBound();
					if (Logger != null)
						Logger.LogChangeVariableConstraint(constraint);
					// The change flag is set for every variable constraint visited, whatever
					// moveToNextBound returned, so the next model update reclassifies constraints.
					stringConstraintsChanged = true;
					if (!hasLinearStringConstraint)
						hasLinearStringConstraint = constraint.IsLinear();
				}
			}
		}
		
		/// <summary>
		/// Each variable copies its own suggested value out of the raw solution. The raw solution
		/// is then queued for loading into the search, and from that point AddVariable refuses new
		/// variables.
		/// </summary>
		internal virtual void ApplySuggestedSolution(COptQuestSolution suggSol)
		{
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				var.SetSuggestedValue(suggSol.GetRawSolution());
			}
			Context.PendingSuggestedSolutions.Add(suggSol.GetRawSolution());
			// Suggestions made before Initialize are not logged here.
			if (Logger != null && initialized)
				Logger.LogSuggestedSolution(suggSol.GetRawSolution());
		}
		
		/// <summary>
		/// Pauses and stops the engine and records reason 8, "stopped by the user". It cancels
		/// extra replications and pending extra iterations or seconds by setting them to -1, then
		/// discards the solution source's queued solutions.
		/// </summary>
		internal virtual void StopOptimization()
		{
			Context.RequestPause();
			Context.RequestStop();
			Context.SetTerminationReason(8);
			Context.GetReplicationSettings().SetAdditionalReplications(- 1);
			additionalIterations = - 1;
			additionalSeconds = - 1;
			if (Logger != null)
				Logger.LogStopOptimization();
			Context.GetSolutionSource().ResetSolutions();
		}
		
		internal virtual void ClearRunState()
		{
			// Unlike StopOptimization, no stop is requested, so the run ends by pause while the
			// solution source can still finish its open work.
			Context.RequestPause();
			Context.SetTerminationReason(8);
		}
		
		/// <summary>
		/// Copies the large-model size thresholds from search parameters into the engine before the
		/// model is prepared.
		/// </summary>
		private void ApplyLargeModelThresholds()
		{
			Context.VariableThreshold = Context.SearchParameters.LARGEVARIABLES;
			Context.ConstraintThreshold = Context.SearchParameters.LARGECONSTRAINTS;
			Context.ProductThreshold = Context.SearchParameters.LARGEPRODUCT;
		}

		protected internal virtual void Initialize()
		{
			if (initialized)
				return ;
			// The flag is raised before validation, so a throw from any step other than
			// FinalizeModel leaves it set, and later Initialize calls return immediately.
			initialized = true;
			Context.SetUserModel(model);
			// Time limits count from here, not from the first evaluation.
			timer = new ElapsedTimer();
			ApplyLargeModelThresholds();
			// Value 15 is the case that builds a KrigingOptimizer in CreateSearchAlgorithm; it
			// also forces replications with a replication range.
			if (Context.SearchParameters.META_DEFAULT == 15)
			{
				SetReplicated(true);
				Context.GetReplicationSettings().SetUseReplicationRange(true);
			}
			// The model needs at least one real variable and an objective, and a frontier
			// multi-objective needs at least two objectives, e.g. one objective fails with -11046.
			if (Context.CountRealVariables() == 0)
				throw new COptQuestException(-11071);
			if (Context.GetObjective() == null)
				throw new COptQuestException(-11045);
			if (Context.GetObjective() is COptQuestFrontierMultiObjective && ((COptQuestFrontierMultiObjective) Context.GetObjective()).GetObjectiveCount() < 2)
				throw new COptQuestException(-11046);
			ValidateSearchParameters();
			Context.PrepareVariables();
			Context.CollectObjectives();
			Context.CurrentIteration = 0;
			Context.ResetFlags();
			// Members of Or requirements are marked, then added as ordinary requirements, before
			// variables are reset and string constraints parsed.
			foreach(COptQuestOrRequirement orRequirement in Context.GetOrRequirements())
			{
				foreach(COptQuestRequirement requirement in orRequirement.GetRequirements())
				{
					requirement.markInOrRequirement();
					AddRequirement(requirement);
				}
			}
			Context.ResetVariables();
			Context.ProcessStringConstraints();
			// Replication statistics and settings are prepared only when replications are on, and
			// the same flag then picks the starting run phase.
			if (Context.UseReplications)
			{
				Context.ReplicateStatistics();
				Context.GetReplicationSettings().ValidateReplications();
			}
			RunPhase phase = RunPhase.Search;
			if (Context.UseReplications)
				phase = RunPhase.Replications;
			Context.SelectSolutionSource(phase);
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
				((COptQuestFrontierMultiObjective) Context.GetObjective()).StartFrontierSearch();
			// Steps from here on build on each other: exclusive range constraints, objective
			// preparation, evaluator, license check, Or constraint variables, permutation groups,
			// then constraint classification before FinalizeModel.
			Context.AddExclusiveRangeConstraints();
			Context.GetObjective().prepareForRun(Context);
			Context.Evaluator = new ObjectiveEvaluator(Context);
			Context.Evaluator.Prepare();
			// The license is checked only after the evaluator exists and before the algorithm and
			// pools are created; a failure throws -5000 out of Initialize.
			CheckLicense(LicenseId);
			Context.CreateOrConstraintVariables();
			Context.AssignPermutationGroups();
			Context.ClassifyConstraints();
			// If finalizing fails, the run is marked as stopped by an exception (reason 10) and
			// initialized is reset so a corrected model can be initialized again.
			try
			{
				Context.FinalizeModel();
			}
			catch (COptQuestException ex)
			{
				Context.SetTerminationReason(10);
				initialized = false;
				throw ex;
			}
			// Changes made while building the model are cleared so the first UpdateModel pass does
			// not treat them as edits.
			Context.ClearChangedFlags();
			// The algorithm must exist before the pools are created, and the pools must exist
			// before seed solutions are reloaded into them.
			CreateSearchAlgorithm();
			Context.CreatePools();
			ReloadSeedSolutions();
		}
		
		/// <summary>
		/// The id is compared by its decimal text: ids whose text begins with "7" or "6" use
		/// LicenseValidator, and every other id, including negatives whose text starts with "-",
		/// uses LicenseValidator2.
		/// </summary>
		private void CheckLicense(int licenseID)
		{
			System.String license = licenseID.ToString();
			if (license.StartsWith("7", StringComparison.Ordinal) || license.StartsWith("6", StringComparison.Ordinal))
			{
				if (!LicenseValidator.ValidateLicense(Context, licenseID))
					throw new COptQuestException(-5000);
			}
			else if (!LicenseValidator2.IsLicensed(Context, licenseID))
			{
				throw new COptQuestException(-5000);
			}
			// Whichever validator passed, a special license also has its iteration count clamped
			// on Context.
			if (LicenseValidator2.IsSpecialLicense(licenseID))
				Context.ClampIterations();
		}
		
		/// <summary>
		/// Suggested solutions queued before Initialize are rebuilt against the finished Context.
		/// Each copy keeps its user-controlled values, iteration and replication id, replaces the
		/// original in place, and then all are flushed into the search.
		/// </summary>
		private void ReloadSeedSolutions()
		{
			// With nothing queued, no loader is created.
			int count = Context.PendingSuggestedSolutions.Count;
			if (count == 0)
				return ;
			InitialSolutionLoader loader = new InitialSolutionLoader(Context, Context.SearchParameters.ENDING_VARIABLE_PRECISION);
			for (int i = 0; i < count; i++)
			{
				Solution original = Context.PendingSuggestedSolutions[i];
				Solution copy = new Solution(Context, original);
				copy.copyUserControlledFrom(original);
				copy.setIteration(original.getIteration());
				copy.setReplicationId(original.getReplicationId());
				Context.PendingSuggestedSolutions[i] = copy;
			}
			loader.FlushPendingSolutions();
		}

		internal virtual void AddPermutationGroup(COptQuestPermutationGroup group)
		{
			this.Context.PermutationGroups.Add(group);
		}
		
		/// <summary>
		/// Gives the search algorithm one chance to queue solutions. It returns true as soon as
		/// anything is queued and false otherwise, so the loop body runs at most once: e.g. an
		/// empty queue that OnBegin fills with three solutions exits the loop and returns true.
		/// </summary>
		private bool BuildNewSolutions()
		{
			SearchAlgorithm algorithm = this.Context.GetSearchAlgorithm();
			
			//Loop building new algorithms until a solution is found, and we can create a new solution
			while (GetQueuedSolutionCount() <= 0)
			{
				// A finished algorithm is not restarted; the stop flag is checked right after
				// OnBegin so a stop during generation ends the attempt.
				if (! algorithm.IsFinished())
				{
					algorithm.OnBegin();
					if (this.Context.IsStopFlagSet())
						return false;
				}
				// Stored for SetFinalTerminationReason and RunLoop, which turn it into termination
				// reason 11.
				this.Context.IsSearchAlgorithmFinished = this.Context.GetSearchAlgorithm().IsFinished();
				// A finished, stalled algorithm gets one more iteration, and the run is paused
				// with reason 8 through ClearRunState.
				if (algorithm.IsFinished() && algorithm.IsStalled())
				{
					algorithm.OnIterate();
					ClearRunState();
				}
				if (GetQueuedSolutionCount() <= 0)
					return false;
			}
			
			//At this point, we have created a new solution (GetQueuedSolutionCount() > 0)
			return true;

		}
		
		/// <summary>
		/// Suggested solutions are flushed into the queue first, so they are dequeued ahead of
		/// newly generated ones.
		/// </summary>
		protected internal virtual COptQuestSolution NextSolution()
		{
			if (this.Context.GetObjective() is COptQuestFrontierMultiObjective)
			{
				((COptQuestFrontierMultiObjective) this.Context.GetObjective()).CheckPhaseEnd();
			}
			FinishPendingSolutions();
			// Generation is only attempted while the solution source expects more iterations;
			// otherwise whatever the source holds is dequeued directly.
			if (this.Context.GetSolutionSource().HasMoreIterations() && ! EnsureSolutionAvailable())
			{
				//If an infinite optimization has not put a new solution in the queue, just return null
				this.Context.RequestPause();    //stop infinite optimization
				return null;
			}
			return this.Context.GetSolutionSource().GetNewSolution();    //dequeue a solution
		}
		
		/// <summary>
		/// Loads queued suggested solutions into the search; nothing happens when none are queued.
		/// </summary>
		protected internal virtual void FinishPendingSolutions()
		{
			if (this.Context.PendingSuggestedSolutions.Count > 0)
			{
				InitialSolutionLoader loader = new InitialSolutionLoader(this.Context, this.Context.SearchParameters.ENDING_VARIABLE_PRECISION);
				loader.FlushPendingSolutions();
			}
		}
		
		private int GetQueuedSolutionCount()
		{
			// Solutions waiting to be handed out: unevaluated plus suggested, e.g. 2 + 1 gives 3.
			return Context.GetUnevaluatedSolutions().GetCount() + Context.GetSuggestedSolutions().GetCount();
		}
		
		/// <summary>
		/// Tries ways to get a queued solution in turn: normal generation, then a single
		/// Context.Reset for the wrapper's lifetime, then moving variable string constraints to
		/// their next bounds and updating the model. When no bound can move, it records the final
		/// termination reason, pauses the run and returns false.
		/// </summary>
		protected internal virtual bool EnsureSolutionAvailable()
		{
			//Loop building new algorithms until a solution is found, and we can create a new solution
			while (GetQueuedSolutionCount() <= 0)
			{
				BuildNewSolutions();
				
				//At this point, we have tried to create a new solution
				if (GetQueuedSolutionCount() <= 0 && !restartAttempted && !Context.SolvedByLinearProgram && !Context.IsEnumerationComplete)
				{
					Context.Reset();
					//Only give this a shot once
					BuildNewSolutions();      //Try building a solution
					restartAttempted = true;
				}
				
				if (GetQueuedSolutionCount() <= 0)
				{
					if (UpdateVariableConstraints())      //try updating all constraints
					{
						UpdateModel();
					}
					else
					{
						// Completed solutions are flushed before the final reason is chosen so
						// that reason sees the final pool counts.
						this.Context.GetSolutionSource().FlushCompleted();
						SetFinalTerminationReason();  //end the optimization
						this.Context.RequestPause();
						return false;  //no new solutions are available.  Exit!
					}
				}
			}
			return true;  //New solutions are available, so keep going
		}
		
		/// <summary>
		/// Picks the termination reason by priority, and the first match wins: no feasible solution
		/// (12, then throws -1201), enumeration complete (5), algorithm finished (11), linear
		/// program (3), cannot generate (13), stop requested (8), generation off (11). Otherwise
		/// -14000, which GetTerminationReason reports as unknown.
		/// </summary>
		private void SetFinalTerminationReason()
		{
			if (HasNoFeasibleSolution())
			{
				Context.SetTerminationReason(12);
				throw new COptQuestException(-1201);
			}
			if (Context.IsEnumerationComplete)
			{
				this.Context.SetTerminationReason(5);
				this.Context.RequestPause();
				return ;
			}
			if ((this.Context.IsSearchAlgorithmFinished))
			{
				this.Context.SetTerminationReason(11);
				return ;
			}
			if (Context.SolvedByLinearProgram)
			{
				this.Context.SetTerminationReason(3);
				return ;
			}
			if (Context.CannotGenerateAsTerminationReason)
			{
				this.Context.SetTerminationReason(13);
				return ;
			}
			if (Context.IsStopRequested())
			{
				this.Context.SetTerminationReason(8);
				return ;
			}
			if (! this.Context.SearchParameters.generateNewSolutions)
			{
				this.Context.SetTerminationReason(11);
				return ;
			}
			this.Context.SetTerminationReason(- 14000);
		}
		
		private bool HasNoFeasibleSolution()
		{
			// True only when enumeration is complete, the elite pool holds no solutions and none
			// are still active.
			if (Context.IsEnumerationComplete && Context.GetElitePool().GetTotalCount() <= 0 && ! Context.GetSolutionSource().HasActiveSolutions())
				return true;
			
			return false;
		}
		
		internal virtual void  SetCannotGenerateAsTerminationReason(bool set)
		{
			Context.CannotGenerateAsTerminationReason = set;
		}
		
		/// <summary>
		/// Moves every variable string constraint to its next bound and returns true if at least
		/// one moved. It returns false without moving anything when a stop is requested, there are
		/// no variable strings, or bounds are under user control, where
		/// MoveVariableConstraintsToNextBound is used instead.
		/// </summary>
		private bool UpdateVariableConstraints()
		{
			if (Context.IsStopRequested())
				return false;
			if (! Context.HasVariableStrings())
				return false;
			if (IsUserControlledVariableConstraint())
				return false;
			
			bool updated = false;

			// First pass: if any constraint still has a next bound, the frontier is rebuilt once,
			// before any bound changes.
			foreach(COptQuestStringConstraint constraint in Context.StringConstraints)
			{
				if (constraint.IsVariable() && constraint.hasNextBound())
					updated = true;
			}
			if (updated)
				UpdateEfficientFrontier();  //Reconstruct the penalty in case is_feasible changed
			
			bool anyMoved;
			anyMoved = false;
			foreach(COptQuestStringConstraint constraint in Context.StringConstraints)
			{
				if (constraint.IsVariable())
				{
					if (constraint.moveToNextBound())
						anyMoved = true;
					if (!hasLinearStringConstraint)
						hasLinearStringConstraint = constraint.IsLinear();
				}
			}
			return anyMoved;
		}
		
		/// <summary>
		/// Moves variable string constraints on a schedule during a run. With a non-default
		/// iteration limit the schedule follows iterations; with the default limit it follows
		/// elapsed seconds against MaximumTime. Each due move rebuilds the frontier first and sets
		/// the change flag.
		/// </summary>
		private void  UpdateScheduledConstraints()
		{
			if (Context.IsStopRequested())
				return ;
			if (! Context.HasVariableStrings())
				return ;
			if (IsUserControlledVariableConstraint())
				return ;
			
			foreach(COptQuestStringConstraint constraint in Context.StringConstraints)
			{
				if (constraint.IsVariable())
				{
					if (Context.GetIterationLimit() != SearchEngine.DefaultMaxIterations)
					{
						if (constraint.isNextBoundDueByIteration(Context.CurrentIteration, Context.GetIterationLimit()))
						{
							UpdateEfficientFrontier();  //Reconstruct the penalty in case is_feasible changed
							constraint.moveToNextBound();
							stringConstraintsChanged = true;
							if (! hasLinearStringConstraint)
								hasLinearStringConstraint = constraint.IsLinear();
						}
					}
					else
					{
						int elapsedSeconds = GetElapsedSeconds();
						if (constraint.isNextBoundDueByTime(elapsedSeconds, Context.MaximumTime))
						{
							UpdateEfficientFrontier();  //Reconstruct the penalty in case is_feasible changed
							constraint.moveToNextBound();
							stringConstraintsChanged = true;
							if (! hasLinearStringConstraint)
								hasLinearStringConstraint = constraint.IsLinear();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs before every loop pass and only pauses the run and records a reason; the loop sees
		/// the pause through ShouldContinue. The order is: demo limit (14), iteration limit (6),
		/// time (7), auto-stop on cycles (4), auto-stop on improvement (4).
		/// </summary>
		internal virtual void CheckStopCriteria()
		{
			// During extra replications no limit is checked at all; that phase ends only when its
			// source runs out.
			if (this.Context.GetSolutionSource().GetSearchMode() == RunPhase.AdditionalReplications)    //Don't check termination criteria while running additional replications
				return ;

			if (LicenseValidator2.IsSpecialLicense(LicenseId) && Context.CurrentIteration >= Context.GetDefaultLimit())
			{
				Context.RequestPause();
				Context.SetTerminationReason(14);
				Context.GetSolutionSource().LogDebugState("Stopping on max demo iterations");
				return ;
			}
			
			// The limit is compared with the number of solutions in the elite pool, not with
			// CurrentIteration; a limit of -1 switches this check off.
			if (Context.GetIterationLimit() >= 0 && Context.GetElitePool().GetTotalCount() >= Context.GetIterationLimit())    // -1: no iteration limit (additional time only)
			{
				this.Context.RequestPause();
				this.Context.SetTerminationReason(6);
				Context.GetSolutionSource().LogDebugState("Stopping on max iterations");
				return ;
			}
			
			// Only a positive MaximumTime is enforced; 0 and -1 both mean no time limit.
			if (Context.MaximumTime > 0 && GetElapsedSeconds() >= Context.MaximumTime)
			{
				this.Context.RequestPause();
				this.Context.SetTerminationReason(7);
				return ;
			}
		
			// Both auto-stop checks also require AllowAutoStop, which PrepareAdditional* clear, so
			// extra runs never auto-stop.
			if (Context.SearchParameters.bAUTOSTOPCYCLES && Context.AllowAutoStop && Context.GetSearchAlgorithm().HasReachedAutoStop())
			{
				this.Context.RequestPause();
				this.Context.SetTerminationReason(4);
				return ;
			}
			
			if (this.Context.SearchParameters.bAUTOSTOPPERCENTIMPROVE && this.Context.AllowAutoStop && Context.IsSingleObjective())
			{
				// Compares the best objective with the objective recorded AUTOSTOPNUMSOLUTIONS
				// solutions earlier, relative to the best-to-worst-feasible range. E.g. 500
				// solutions, 100 back gives solution 400 with objective 90; best 100, worst 60
				// gives range 40; 10/40 = 0.25, so the run stops if the threshold is at least
				// 0.25.
				int earlierIteration = GetSolutionCount() - Context.SearchParameters.AUTOSTOPNUMSOLUTIONS;
				if (earlierIteration > 0)
				{
					double earlierObjective = Context.GetObjectiveAtIteration(earlierIteration);
					// Double.Equals treats NaN as equal to NaN, unlike ==, so this skips solutions
					// with no recorded objective.
					if (!earlierObjective.Equals(double.NaN))
					{
						// A zero range makes the ratio infinite or NaN, and neither passes the <=
						// test, so a flat pool never triggers this stop.
						double objectiveRange = Math.Abs(Context.GetEliteBest().getObjectiveValue() - Context.GetWorstFeasible().getObjectiveValue());
						if (Math.Abs(Context.GetEliteBest().getObjectiveValue() - earlierObjective) / objectiveRange <= Context.SearchParameters.AUTOSTOPPERCENTIMPROVE)
						{
							this.Context.RequestPause();
							this.Context.SetTerminationReason(4);
							return ;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Prepares a fresh extra run after a finished one. It throws -15100 when nothing extra was
		/// requested, the stop is not user-controlled and the old limit is below the current
		/// iteration.
		/// </summary>
		private void  PrepareAdditionalOptimization()
		{
			if (additionalIterations <= 0 && additionalSeconds <= 0 && !Context.UserControlledStop && Context.GetIterationLimit() < Context.CurrentIteration)
			{
				throw new COptQuestException(-15100);
			}
			// The new limit counts from the current iteration: current 500 plus 200 extra gives
			// 700. With no extra iterations the limit becomes -1, which means none.
			if (additionalIterations > 0)
				Context.SetIterationLimit(Context.CurrentIteration + additionalIterations);
			else
				Context.SetIterationLimit(- 1);
			
			// Extra seconds replace the time limit rather than adding to it, because the timer is
			// restarted below.
			if (additionalSeconds > 0)
				Context.MaximumTime = additionalSeconds;
			else
				Context.MaximumTime = - 1;
			
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
				((COptQuestFrontierMultiObjective) Context.GetObjective()).RestartPhases();
			// Auto-stop is disabled so the extra run uses only the requested limits, and the
			// pending amounts are consumed.
			Context.AllowAutoStop = false;
			Context.ResetFlags();
			additionalIterations = 0;
			additionalSeconds = 0;
			Context.SetTerminationReason(0);
			timer = new ElapsedTimer();
			Context.GetSearchAlgorithm().ResetPrecision();
			UpdateModel();
		}
		
		/// <summary>
		/// Switches the solution source to extra replications; the cast requires Context to have
		/// installed a ReplicationSolutionsManager for that phase. Iteration and time limits are
		/// removed, and CheckStopCriteria ignores them in this phase anyway.
		/// </summary>
		private void  PrepareAdditionalReplications()
		{
			Context.SelectSolutionSource(RunPhase.AdditionalReplications);
			((ReplicationSolutionsManager) Context.GetSolutionSource()).InitializeReplications();
			Context.SetIterationLimit(- 1);
			Context.MaximumTime = - 1;
			Context.AllowAutoStop = false;
			Context.ResetFlags();
			Context.SetTerminationReason(0);
			timer = new ElapsedTimer();
			Context.GetSearchAlgorithm().ResetPrecision();
			UpdateModel();
		}
		
		/// <summary>
		/// Resumes a stopped run by extending its limits instead of resetting them: a limit of 1000
		/// plus 200 extra becomes 1200, and seconds add to MaximumTime. The timer is resumed, not
		/// replaced, so it must already exist from Initialize.
		/// </summary>
		private void  PrepareContinuation()
		{
			if (additionalIterations > 0)
				Context.SetIterationLimit(Context.GetIterationLimit() + additionalIterations);
			
			if (additionalSeconds > 0)
				Context.MaximumTime += additionalSeconds;
			Context.GetSearchAlgorithm().ResetStopCycles();
			Context.ResetFlags();
			additionalIterations = 0;
			additionalSeconds = 0;
			Context.ClearTerminationReason();    // the reason of the stopped run would stay (SetTerminationReason keeps it)
			timer.Resume();
			UpdateModel();
		}
		
		internal virtual void SetMetaHeuristic(int meta)
		{
			Context.SearchParameters.META_DEFAULT = meta;
		}
		
		internal virtual void SetGenerateNewSolutions(bool onOff)
		{
			Context.SearchParameters.generateNewSolutions = onOff;
		}
		
		internal virtual void SetOption(System.String key, System.Object value)
		{
			Context.SetUserData(key, value);
		}
		
		internal virtual void SetDoeType(int type)
		{
			Context.SearchParameters.DOE_TYPE = type;
		}
		
		/// <summary>
		/// Maps META_DEFAULT to an algorithm; 0 and 1 build the same strategy. Any value not listed
		/// returns early and leaves Context's algorithm as it was.
		/// </summary>
		private void  CreateSearchAlgorithm()
		{
			// Assign current meta-heuristic to the data structure
			SearchAlgorithm algorithm = null;
			switch (Context.SearchParameters.META_DEFAULT)
			{
				
				case 0: 
					algorithm = new MetaHeuristicStrategy(this.Context, this.LicenseId);
					break;
				
				
				case 1: 
					algorithm = new MetaHeuristicStrategy(this.Context, this.LicenseId);
					break;
				
				
				case 8: 
					algorithm = new ExperimentalDesignStage(this.Context);
					break;
				
				
				case 15: 
					algorithm = new KrigingOptimizer(Context);
					// The kriging optimizer is registered on Context before its own Initialize
					// runs, and it is registered again after the switch.
					Context.SetSearchAlgorithm(algorithm);
					((KrigingOptimizer)algorithm).Initialize();
					break;
				
				
				case 2: 
					algorithm = new DiversityStage(this.Context);
					break;
				
				
				default: 
					return ;
				
			}
			this.Context.SetSearchAlgorithm(algorithm);
		}
		
		/// <summary>
		/// Prepares the model without running it, so the problem can be checked before Run.
		/// </summary>
		internal virtual void  Begin()
		{
			Initialize();
			if (Logger != null)
				Logger.LogCheckOptimization();
		}
		
		/// <summary>
		/// Each path through here logs the problem, initializes, runs and finishes; any engine
		/// exception records reason 10, "stopped due to an exception", and is rethrown.
		/// </summary>
		internal virtual void  Run()
		{
			try
			{
				if (Logger != null)
					Logger.LogProblem();
				Initialize();
				if (Logger != null)
					Logger.LogOptimizationStarted();
				RunLoop();
				FinishRun();
			}
			catch (COptQuestException ex)
			{
				Context.SetTerminationReason(10);
				throw ex;
			}
		}
		
		/// <summary>
		/// In search and replication phases the next solution may be generated on demand through
		/// NextSolution; extra replications dequeue straight from the replication manager. A
		/// returned solution is marked as being evaluated.
		/// </summary>
		private COptQuestSolution DequeueSolution()
		{
			COptQuestSolution temp = null;
			switch (Context.GetSolutionSource().GetSearchMode())
			{
				
				case RunPhase.Search: 
				case RunPhase.Replications: 
					temp = NextSolution();
					break;
				
				
				case RunPhase.AdditionalReplications: 
					temp = ((ReplicationSolutionsManager)Context.GetSolutionSource()).GetNewSolution();
					break;
				}
			if (temp != null)
				temp.GetRawSolution().setBeingEvaluated(true);
			return temp;
		}
		
		private void  RunLoop()
		{
			// Reason 1 marks the run as in progress, which makes AddRequirement throw until the
			// run ends.
			optimization.testMonitorInitialization();
			Context.SolutionStatistics.AllocateCounterArrays();
			Context.SetTerminationReason(1);
			while (ShouldContinue())
			{
				COptQuestSolution nextSoln = DequeueSolution();
				// With no open slot in the solution source, the host's Evaluate is called even
				// when no solution was dequeued.
				if (nextSoln != null || !Context.GetSolutionSource().HasOpenSlots())
				{
					optimization.Evaluate(nextSoln);
					// Results are not recorded once the source is finalized or the stop flag is
					// set.
					if (! Context.GetSolutionSource().IsFinalized() && ! Context.IsStopFlagSet())
					{
						RecordSolution(nextSoln);
					}
				}
				// Model changes, including scheduled bound moves, are applied after every pass, so
				// edits made during evaluation take effect before the next dequeue.
				UpdateModel();
			}
			// A finished algorithm overrides whatever reason the stop checks set with 11.
			if (this.Context.IsSearchAlgorithmFinished)
			{
				this.Context.SetTerminationReason(11);
				SearchAlgorithm algorithm = Context.GetSearchAlgorithm();
				if (algorithm.IsFinished() && algorithm.IsStalled())
					algorithm.OnIterate();
			}
			// Paused rather than discarded so ContinueOptimization can resume counting from the
			// same elapsed time.
			this.timer.Pause();

			if (this.Context.HasVariableStrings())
				optimization.EfficientFrontier();
		}
		
		/// <summary>
		/// Ends a run and resets state for follow-up runs. Pending extra iterations, seconds and
		/// replications are cleared. It then yields the thread until Context's gate is free, and
		/// only then marks the engine as terminating, which IsRunFinished reports.
		/// </summary>
		private void  FinishRun()
		{
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
			{
				((COptQuestFrontierMultiObjective) Context.GetObjective()).ReturnToDistancePhase();
				Context.GetElitePool().RevalidateSolutions();
			}
			if (Logger != null)
				Logger.LogPostOptimization();
			additionalIterations = 0;
			additionalSeconds = 0;
			Context.GetReplicationSettings().ResetAddedReplications();
			while (! Context.IsGateAvailable())
			{
				System.Threading.Thread.Yield();
			}
			Context.SetTerminating();
		}
		
		/// <summary>
		/// Scheduled bound moves come first so ApplyModelChanges sees them; changed flags are
		/// cleared afterwards so the same edits are not applied again on the next pass.
		/// </summary>
		private void  UpdateModel()
		{
			UpdateScheduledConstraints();
			ApplyModelChanges();
			Context.ClearChangedFlags();
		}
		
		/// <summary>
		/// Collects change flags from variables, constraints, Or constraints, string constraints,
		/// requirements and the objective. Structural changes (variables, constraints, removals,
		/// string bounds) re-classify and re-finalize the model. Any change, including an
		/// objective-only one, revalidates the pools and resets the search. The objective must
		/// already be set.
		/// </summary>
		private void  ApplyModelChanges()
		{
			bool changed = false;
			// The two stored flags are copied and reset at once, so each is acted on only once.
			bool constr_changed = stringConstraintsChanged;
			stringConstraintsChanged = false;
			bool reqm_changed = false;
			bool obj_changed = false;
			bool needNewAlgs = false;
			bool reqmsOrderChanged = requirementsOrderChanged;
			requirementsOrderChanged = false;
			
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				if (var.getChanged())
				{
					changed = true;
				}
			}
			foreach(COptQuestConstraint constr in Context.GetConstraints())
			{
				if (constr.getChanged())
				{
					constr_changed = true;
				}
			}
			foreach(COptQuestOrConstraint con in Context.GetOrConstraints())
			{
				for (int j = 0; j < con.GetNumberOfConstraints(); j++)
				{
					if (con.GetConstraintAt(j).getChanged())
					{
						constr_changed = true;
					}
				}
			}

			foreach(COptQuestStringConstraint con in Context.StringConstraints)
			{
				// A changed string constraint recomputes its bounds here and forces the model to
				// be re-finalized.
				if (con.getChanged())
				{
					con.updateBounds();
					needNewAlgs = true;
				}
			}
			
			foreach(COptQuestRequirement req in Context.GetRequirements())
			{
				if (req.getChanged())
				{
					reqm_changed = true;
					// Requirement flags are cleared one by one here; flags on Or requirement
					// members are left to ClearChangedFlags.
					req.setChanged(false);
				}
			}
			foreach(COptQuestOrRequirement orreq in Context.GetOrRequirements())
			{
				for (int j = 0, size = orreq.GetNumberOfRequirements(); j < size; j++)
				{
					if (orreq.GetRequirementAt(j).getChanged())
					{
						reqm_changed = true;
					}
				}
			}
			
			obj_changed = Context.GetObjective().getChanged();
			bool any_changed = (changed | constr_changed | reqm_changed | constraintRemoved | needNewAlgs | reqmsOrderChanged);

			// Nothing changed: the pools and search are left untouched.
			if (!any_changed && !obj_changed)
				return ;
			
			// Requirement-only or order-only changes skip reclassification and only revalidate
			// below.
			if (changed | constr_changed | constraintRemoved | needNewAlgs)
			{
				Context.ClassifyConstraints();
				Context.FinalizeModel();
				constraintRemoved = false;
			}
			Context.GetElitePool().RevalidateSolutions();
			Context.GetUnevaluatedSolutions().RemoveInvalidSolutions();
			Context.GetSearchAlgorithm().ResetPoolKeepingBest();
			// any_changed is false for an objective-only change, so the search is reset without
			// the structural flag.
			Context.ResetSearch(any_changed);
		}
		
		/// <summary>
		/// Runs the stop checks, ends at once on a stop flag, and otherwise goes on while not
		/// paused. A paused run still continues until the solution source reports open slots.
		/// </summary>
		private bool ShouldContinue()
		{
			CheckStopCriteria();
			if (Context.IsStopFlagSet())
				return false;
			return !Context.IsPauseFlagSet() || !Context.GetSolutionSource().HasOpenSlots();
		}
		
		internal virtual void SetParallelEvaluators(int numberOfParallelEvaluators)
		{
			// Accepts 1 to 5000 inclusive.
			if (numberOfParallelEvaluators < 1 || numberOfParallelEvaluators > 5000)
				throw new COptQuestException(-11100);
			
			Context.SetEvaluatorCount(numberOfParallelEvaluators);
		}
		
		internal virtual int GetParallelEvaluators()
		{
			return Context.GetEvaluatorCount();
		}
		
		internal virtual void SetLicense(int license)
		{
			LicenseId = license;
			Context.SetLicenseId(license);
		}
		
		internal virtual void SetRegressionAnalysis(bool Value)
		{
			Context.SearchParameters.bREGRESSIONANALYSIS = Value;
		}
		
		internal virtual void SetGradientAnalysis(bool Value)
		{
			Context.SearchParameters.bGRADIENTANALYSIS = Value;
		}
		
		internal virtual void SetStartingObjectivePrecision(double precision)
		{
			Context.SearchParameters.STARTING_OBJECTIVE_PRECISION = precision;
		}
		
		internal virtual void SetStartingVariablePrecision(double precision)
		{
			Context.SearchParameters.STARTING_VARIABLE_PRECISION = precision;
		}
		
		internal virtual void SetEndingVariablePrecision(double precision)
		{
			Context.SearchParameters.ENDING_VARIABLE_PRECISION = precision;
		}
		
		internal virtual void SetDuplicatesAllowed(bool checkDup)
		{
			Context.SearchParameters.bDUPLICATESALLOWED = checkDup;
		}
		
		internal virtual void SetAutoStopOnCycles(bool stop)
		{
			Context.SearchParameters.bAUTOSTOPCYCLES = stop;
		}
		
		internal virtual void SetAutoStopOnImprovement(bool stop)
		{
			Context.SearchParameters.bAUTOSTOPPERCENTIMPROVE = stop;
		}

		internal virtual void SetAutoStopCycleCount(int frequency)
		{
			Context.SearchParameters.AUTOSTOPCYCLES = frequency;
		}
		
		internal virtual void SetAutoStopSolutionCount(int numberSolutions)
		{
			Context.SearchParameters.AUTOSTOPNUMSOLUTIONS = numberSolutions;
		}
		
		internal virtual void SetAutoStopPercentImprove(double percentImprove)
		{
			Context.SearchParameters.AUTOSTOPPERCENTIMPROVE = percentImprove;
		}
		
		internal virtual void SetNonlinearHandling(bool onOff)
		{
			Context.SearchParameters.bHANDLE_NONLINEAR = onOff;
		}
		
		internal virtual void SetUserControlledVariableConstraint(bool Value)
		{
			Context.UserControlledVariableConstraint = Value;
		}
		
		internal virtual void SetRandomSeed(int seed)
		{
			// A fresh generator is built from the seed, so later random draws start from the seed
			// instead of continuing the old sequence.
			Context.RandomSeed = seed;
			Context.RandomSource = new RandomGenerator(seed);
		}
		
		internal virtual bool GetRegressionAnalysis()
		{
			return Context.SearchParameters.bREGRESSIONANALYSIS;
		}
		
		internal virtual bool GetGradientAnalysis()
		{
			return Context.SearchParameters.bGRADIENTANALYSIS;
		}
		
		internal virtual double GetStartingObjectivePrecision()
		{
			return Context.SearchParameters.STARTING_OBJECTIVE_PRECISION;
		}
		
		internal virtual double GetStartingVariablePrecision()
		{
			return Context.SearchParameters.STARTING_VARIABLE_PRECISION;
		}
		
		internal virtual double GetEndingVariablePrecision()
		{
			return Context.SearchParameters.ENDING_VARIABLE_PRECISION;
		}
		
		internal virtual bool GetDuplicatesAllowed()
		{
			return Context.SearchParameters.bDUPLICATESALLOWED;
		}
		
		internal virtual bool GetAutoStopOnCycles()
		{
			return Context.SearchParameters.bAUTOSTOPCYCLES;
		}
		
		internal virtual int GetAutoStopCycleCount()
		{
			return Context.SearchParameters.AUTOSTOPCYCLES;
		}
		
		internal virtual bool GetAutoStopOnImprovement()
		{
			return Context.SearchParameters.bAUTOSTOPPERCENTIMPROVE;
		}
		
		internal virtual double GetAutoStopPercentImprove()
		{
			return Context.SearchParameters.AUTOSTOPPERCENTIMPROVE;
		}
		
		internal virtual int GetAutoStopSolutionCount()
		{
			return Context.SearchParameters.AUTOSTOPNUMSOLUTIONS;
		}
		
		internal virtual bool GetNonlinearHandling()
		{
			return Context.SearchParameters.bHANDLE_NONLINEAR;
		}
		
		internal virtual bool IsUserControlledVariableConstraint()
		{
			return Context.UserControlledVariableConstraint;
		}
		
		internal virtual int GetStatusCode()
		{
			return Context.GetTerminationReason();
		}
		
		internal virtual System.String GetTerminationReason()
		{
			return GetTerminationReason(Context.GetTerminationReason());
		}
		
		/// <summary>
		/// Turns termination codes into text. Codes that are not listed, such as 14 from the demo
		/// limit or -14000 from SetFinalTerminationReason, yield the default text.
		/// </summary>
		private System.String GetTerminationReason(int reason)
		{
			switch (reason)
			{
				
				case 0: 
					return "The optimization has not been started.";
				
				
				case 1: 
					return "The optimization is still running.";
				
				
				case 3: 
					return "The optimization was solved using an " + "Linear/Integer/Mixed Integer Program.";
				
				
				case 4: 
					return "The optimization stopped due to the " + "Auto Stop feature";
				
				
				case 5: 
					return "All solutions have been generated.";
				
				
				case 6: 
					return "The optimization stopped when the " + "maximum number of iterations was reached.";
				
				
				case 7: 
					return "The optimization stopped when the " + "maximum time was reached.";
				
				
				case 8: 
					return "The optimization was stopped by the user.";
				
				
				case 10: 
					return "The optimization stopped due to an exception.";
				
				
				case 11: 
					return "The Meta-Heuristic factories have completed.";
				
				
				case 12: 
					return "There are no solutions that satisfy the constraints.";
				
				
				case 13: 
					return "New (different) solutions cannot be " + "generated.";
				
				
				default: 
					return "Unknown termination reason.";
				
			}
		}
		
		// statics for converting reasons for replications
		internal static System.String GetReplicationReason(int reason)
		{
			// Replication reasons use their own code numbering, separate from the termination
			// reasons above.
			switch (reason)
			{
				case 0: 
					return "More replications are needed.";
				
				case 1: 
					return "The maximum number of replications has been reached.";
				
				case 2: 
					return "The objective value has met the confidence level.";
				
				case 3: 
					return "The objective value is not near the best.";
				
				default: 
					return "Unknown termination reason.";
				
			}
		}
		
		internal virtual void SetReplicated(bool Value)
		{
			Context.UseReplications = Value;
		}
		
		internal virtual bool IsReplicated()
		{
			return Context.UseReplications;
		}
		
		internal virtual void SetMinReplications(int minimum)
		{
			Context.GetReplicationSettings().SetMinReplications(minimum);
		}
		
		internal virtual int GetMinReplications()
		{
			return Context.GetReplicationSettings().GetMinReplications();
		}
		
		internal virtual void SetMaxReplications(int maximum)
		{
			Context.GetReplicationSettings().SetMaxReplications(maximum);
		}
		
		internal virtual int GetMaxReplications()
		{
			return Context.GetReplicationSettings().GetMaxReplications();
		}
		
		internal virtual void SetMinPrecisionReplications(int minimum)
		{
			Context.GetReplicationSettings().SetMinPrecisionReplications(minimum);
		}
		
		internal virtual int GetMinPrecisionReplications()
		{
			return Context.GetReplicationSettings().GetMinPrecisionReplications();
		}
		
		internal virtual void SetMaxPrecisionReplications(int maximum)
		{
			Context.GetReplicationSettings().SetMaxPrecisionReplications(maximum);
		}
		
		internal virtual int GetMaxPrecisionReplications()
		{
			return Context.GetReplicationSettings().GetMaxPrecisionReplications();
		}
		
		internal virtual void SetBestNSolutions(int Value)
		{
			// Only valid when replications are on; the same rule holds for
			// CheckReplicationIteration and AddReplications.
			if (!Context.UseReplications)
				throw new COptQuestException(-11092);
			Context.GetReplicationSettings().SetBestNSolutions(Value);
		}
		
		internal virtual void CheckReplicationIteration(int iteration)
		{
			if (!Context.UseReplications)
				throw new COptQuestException(-11092);

			// Throws -13107 when the elite pool has no solution recorded for that iteration.
			if (Context.GetElitePool().GetByIteration(iteration) == null)
				throw new COptQuestException(-13107);
		}
		
		internal virtual bool IsReplicationFinished()
		{
			return Context.GetReplicationSettings().IsComplete();
		}
		
		internal virtual void ResetCounters()
		{
			Context.ResetPools();
		}

		internal virtual void AddReplications(int MoreReplications)
		{
			if (! Context.UseReplications)
				throw new COptQuestException(-11092);
			// A positive count makes OptimizeAdditional take the replication path instead of an
			// extra search.
			Context.GetReplicationSettings().SetAdditionalReplications(MoreReplications);
			if (Logger != null)
				Logger.LogSetAdditionalReplications(MoreReplications);
		}
		
		/// <summary>
		/// Only stores the request; OptimizeAdditional or ContinueOptimization uses it. A second
		/// call overwrites the first rather than adding to it.
		/// </summary>
		internal virtual void  AddIterations(int MoreIterations)
		{
			additionalIterations = MoreIterations;
			if (Logger != null)
				Logger.LogSetAdditionalIterations(MoreIterations);
		}
		
		internal virtual void  AddSeconds(int NumberOfSeconds)
		{
			additionalSeconds = NumberOfSeconds;
			if (Logger != null)
				Logger.LogSetAdditionalTime(NumberOfSeconds);
		}
		
		/// <summary>
		/// Runs more after a finished run: extra replications when some were requested, otherwise
		/// an extra search bounded by the pending iterations and seconds. The best solution is
		/// checked against the current model first, and any engine exception records reason 10.
		/// </summary>
		internal virtual void  OptimizeAdditional()
		{
			try
			{
				if (Logger != null)
				{
					Logger.Reopen();
					Logger.LogOptimizeAdditional();
				}
				Context.ClearTerminationReason();
				ValidateBestSolution();
				if (Context.GetReplicationSettings().GetAdditionalReplications() > 0)
				{
					PrepareAdditionalReplications();
					RunLoop();
				}
				else
				{
					PrepareAdditionalOptimization();
					RunLoop();
				}
				FinishRun();
			}
			catch (COptQuestException ex)
			{
				Context.SetTerminationReason(10);
				throw ex;
			}
		}
		
		/// <summary>
		/// Resumes a stopped run by extending the existing limits, unlike OptimizeAdditional, which
		/// replaces them.
		/// </summary>
		internal virtual void ContinueOptimization()
		{
			try
			{
				if (Logger != null)
					Logger.LogContinueOptimize();
				ValidateBestSolution();
				PrepareContinuation();
				RunLoop();
				FinishRun();
			}
			catch (COptQuestException ex)
			{
				Context.SetTerminationReason(10);
				throw ex;
			}
		}
		
		/// <summary>
		/// Checks that the stored best solution still fits the model: adding variables or
		/// requirements after a run gives it the wrong sizes, and the method then throws.
		/// </summary>
		private void  ValidateBestSolution()
		{
			if (Context.GetEliteBest() == null)
				return ;
			
			Solution temp = Context.GetEliteBest();
			if (temp != null)
			{
				if (temp.getVarValueLength() != this.Context.GetVariableCount())
					throw new COptQuestException(-11072);
				if (temp.getNumberOfRequirements() != this.Context.GetRequirements().Count)
					throw new COptQuestException(-11073);
			}
		}

		internal virtual void SetPortfolioAlgorithms(bool Value)
		{
			this.Context.SearchParameters.bPORTFOLIOALGORITHMS = Value;
		}
		
		internal virtual void  SetObjectiveFunction(COptQuestObjectiveFunction objectiveFunction)
		{
			if (Context.GetObjective() != null)
				throw new COptQuestException(-11044);
			Context.SetObjective(objectiveFunction);
			model.SetObjective(objectiveFunction);
			objectiveFunction.setEngine(Context);
		}
		
		/// <summary>
		/// Any earlier logger is closed before the new one replaces it.
		/// </summary>
		internal virtual void  EnableLogging(System.String logFilePath)
		{
			FlushLog();
			Logger = new ProblemXmlLogger(Context, logFilePath);
		}
		
		internal virtual void  FlushLog()
		{
			if (Logger != null)
				Logger.Close();
		}
		
		internal virtual void  EnableSolutionLog(System.String logFilePath)
		{
			Context.SolutionLogger = new CsvSolutionLogger(Context, logFilePath);
		}
		
		internal virtual void CloseSolutionLog()
		{
			if (Context.SolutionLogger != null)
				Context.SolutionLogger.Close();
		}
		
		/// <summary>
		/// Returns true or lets the search-parameter exception through to Initialize.
		/// </summary>
		private bool ValidateSearchParameters()
		{
			try
			{
				Context.SearchParameters.validateSearchParameters();
			}
			catch (COptQuestException err)
			{
				throw err;
			}
			return true;
		}
		
		internal virtual int CountVariablesOfType(System.Type variableClass)
		{
			int numVars = 0;
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				// IsInstanceOfType also counts subclasses of the given type.
				if (variableClass.IsInstanceOfType(var))
					numVars++;
			}
			return numVars;
		}
		
		internal virtual int CountConstraintsOfType(System.Type constraintClass)
		{
			int numConstrs = 0;
			for (int i = 0; i < Context.GetConstraintCount(); i++)
			{
				if (constraintClass.IsInstanceOfType(Context.GetConstraint(i)))
					numConstrs++;
			}
			return numConstrs;
		}
		
		internal virtual int CountRequirementsOfType(System.Type requirementClass)
		{
			int numReqs = 0;
			for (int i = 0; i < Context.GetRequirements().Count; i++)
			{
				if (requirementClass.IsInstanceOfType(Context.GetRequirements()[i]))
					numReqs++;
			}
			return numReqs;
		}
		
		internal virtual COptQuestVariable FindVariable(System.String Name)
		{
			foreach(COptQuestVariable variable in Context.GetVariables())
			{
				// Case-sensitive exact match returning the first hit, while AddVariable rejects
				// duplicates case-insensitively; no match returns null.
				if (variable.GetName().Equals(Name))
					return variable;
			}
			return null;
		}
		
		internal virtual COptQuestRequirement FindRequirement(System.String Name)
		{
			foreach(COptQuestRequirement requirement in Context.GetRequirements())
			{
				if (requirement.GetName().Equals(Name))
					return requirement;
			}
			return null;
		}
		
		internal virtual List<COptQuestVariable> GetUserVariables()
		{
			List<COptQuestVariable> results = new List<COptQuestVariable>();
			
			foreach(COptQuestVariable variable in Context.GetVariables())
			{
				// Leaves out the variables Context creates for Or constraints during Initialize,
				// so only the caller's own variables are returned.
				if (!(variable is OrConstraintVariable))
					results.Add(variable);
			}
			
			return results;
		}
		
		internal virtual int GetStringConstraintCount()
		{
			return Context.StringConstraints.Count;
		}
		
		internal virtual COptQuestStringConstraint GetStringConstraintAt(int index)
		{
			// Only the upper bound is checked here; a negative index is not.
			if (index >= Context.StringConstraints.Count)
				return null;
			return Context.StringConstraints[index];
		}
		
		internal virtual COptQuestSolution GetBestSolution()
		{
			return GetNthSolution(1);
		}
		
		internal virtual COptQuestSolution GetWorstFeasibleSolution()
		{
			if (Context.GetWorstFeasible() == null)
				return null;
			return new COptQuestSolution(Context.GetWorstFeasible());
		}
		
		internal virtual COptQuestSolution GetNthSolution(int nth)
		{
			// Ranks are 1-based and 1 is best; before any iteration, or when the rank is outside 1
			// to the pool total, the result is null.
			if (Context.CurrentIteration <= 0)
				return null;
			if (nth > Context.GetElitePool().GetTotalCount() || nth < 1)
				return null;
			
			Solution solution = this.Context.GetElitePool().GetNthBest(nth);
			if (solution == null)
				return null;
			return new COptQuestSolution(solution);
		}
		
		internal virtual COptQuestSolution GetSolutionAtIteration(int iteration)
		{
			try
			{
				// A missing iteration, or any engine exception from the lookup, comes back as null
				// instead of an exception.
				Solution soln = Context.GetElitePool().GetByIteration(iteration);
				if (soln == null)
					throw new COptQuestException(-12001);
				return new COptQuestSolution(soln);
			}
			catch (COptQuestException)
			{
				return null;
			}
		}
		
		internal virtual int GetFeasibleCount()
		{
			return Context.GetElitePool().GetFeasibleCount();
		}
		
		internal virtual int GetInfeasibleCount()
		{
			return Context.GetElitePool().GetInfeasibleCount();
		}
		
		internal virtual int GetRejectedCount()
		{
			return Context.GetElitePool().GetRejectedCount();
		}
		
		internal virtual bool IsDiscreteModel()
		{
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				// One continuous, non-fixed variable makes the model non-discrete; a model with no
				// variables counts as discrete.
				if ((!(var is COptQuestPermutationVariable) && !(var is COptQuestEnumerationVariable)) && !(var.isZeroOne()) &&
				    !(var is COptQuestDiscreteVariable) && !(var.isFixed()) && !(var is OrConstraintVariable))
				{
					return false;
				}
			}
			return true;
		}
		
		internal virtual int GetCombinationCount()
		{
			// Returns -1 when diagnostics are hidden or the algorithm reports its variable set as
			// no longer valid.
			if (SearchEngine.DiagnosticsHidden)
				return - 1;
			//The set of variables must be unchanged
			if (!Context.GetSearchAlgorithm().AreAllVariablesValid())
				return - 1;
			return Context.GetCombinationCount();
		}
		
		internal virtual COptQuestSolution CreateSuggestedSolution()
		{
			Solution solution = new Solution(Context);
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				// Builds a solution from each variable's current suggested value, as set by
				// ApplySuggestedSolution.
				solution.setVariableValue(var, var.GetSuggestedValue());
			}
			return new COptQuestSolution(solution);
		}
		
		internal virtual COptQuestSolutionSet GetSolutionSet()
		{
			return new COptQuestSolutionSet(Context);
		}
		
		internal virtual List<COptQuestSolution> GetFrontierSolutions()
		{
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
				return ((COptQuestFrontierMultiObjective) Context.GetObjective()).GetFrontierSolutions();
			else
				return new List<COptQuestSolution>();
		}
		
		internal virtual List<COptQuestSolution> GetFrontierSolutions(COptQuestSingleObjective obj)
		{
			if (Context.GetObjective() is COptQuestFrontierMultiObjective)
				return ((COptQuestFrontierMultiObjective) Context.GetObjective()).GetFrontierSolutions(obj);
			else
				throw new COptQuestException(-11045);
		}
		
		internal virtual void  SetStopOnSuccessfulMILP(bool stop)
		{
			Context.StopOnSuccessfulMILP = stop;
		}
		
		internal virtual void SetInfeasibilityIndexUsed(bool use)
		{
			Context.SetInfeasibilityIndexUsage(use);
		}
		
		internal virtual bool IsInfeasibilityIndexUsed()
		{
			return Context.IsInfeasibilityIndexUsed();
		}
		
		internal virtual void SetRandomStart(bool use)
		{
			if (SearchEngine.DiagnosticsHidden)
				return ;
			Context.HasPendingRestart = use;
		}
		
		internal virtual SolutionStatistics GetSolutionStatistics()
		{
			Context.ComputeBucketStatistics();
			return Context.SolutionStatistics;
		}
		
		internal virtual void SetEnglishOnly(bool onOff)
		{
			Context.UseEnglishOnly = onOff;
		}
		
		internal virtual System.String GetSearchMethodName()
		{
			// Checks run in priority order and the first true flag names the method; a constrained
			// model matching no heuristic reports "MIP".
			if (SearchEngine.DiagnosticsHidden)
				return "";
			else if (!Context.HasConstraints())
				return "None";
			else if (Context.UsePickNHeuristic)
				return "M pick N";
			else if (Context.UseSelectionHeuristic)
				return "Selection";
			else if (Context.UseResourceMapping)
				return "Resource";
			else if (Context.UseTabuHeuristic)
				return "Tabu";
			return "MIP";
		}
		
		internal virtual bool IsAllBinary()
		{
			return Context.AllBinary;
		}
		
		/// <summary>
		/// Estimates bytes per stored solution from fixed type sizes. E.g. 10 variables, 3
		/// requirements, single objective: 16 + 80 + 80 + 24 + 16 + 16 = 232. A frontier objective
		/// adds 48 plus one per objective.
		/// </summary>
		internal virtual int GetMemoryEstimate()
		{
			int solutionSize = 0;
			
			int sizeOfDouble = 8;
			int sizeOfInt = 4;
			int sizeOfCompl = 8;
			int sizeOfCPtr = 8;
			
			solutionSize += 2 * sizeOfDouble;
			solutionSize += Context.GetVariableCount() * sizeOfDouble;
			solutionSize += Context.GetVariableCount() * sizeOfDouble;
			solutionSize += Context.GetRequirements().Count * sizeOfDouble;
			solutionSize += 2 * sizeOfInt + sizeOfCPtr;
			if (Context.GetObjective() != null && Context.IsFrontierMultiObjective())
			{
				solutionSize += 2 * sizeOfInt + 5 * sizeOfDouble;
				solutionSize += ((COptQuestFrontierMultiObjective)Context.GetObjective()).GetObjectiveCount();
			}
			solutionSize += sizeOfCompl;
			solutionSize += sizeOfCompl;
			return solutionSize;
		}
		
		/// <summary>
		/// Suggests a minimum and maximum evaluation count. Per-variable rates grow in three size
		/// bands, are scaled by the number of objective pairs plus objectives, then rounded up to
		/// two significant digits.
		/// </summary>
		internal virtual IList<int> GetSampleSizes()
		{
			if (Context.GetObjective() == null)
				throw new COptQuestException(-11045);
			
			int numVars = Context.GetVariableCount();
			if (numVars < 1)
				throw new COptQuestException(-11071);
			
			int numObjs = 1;
			
			if (Context.IsFrontierMultiObjective())
				numObjs = ((COptQuestFrontierMultiObjective) Context.GetObjective()).GetObjectiveCount();
			
			double minEval;
			double maxEval;
			
			// Bands: under 40, under 200, and 200 or more variables. E.g. 10 variables give 67 and
			// 80; 100 variables give 420 and 670.
			if (numVars < 40)
			{
				minEval = 50.0 + 1.7 * numVars;
				maxEval = 50.0 + 3.0 * numVars;
			}
			else if (numVars < 200)
			{
				minEval = 120.0 + 3.0 * numVars;
				maxEval = 170.0 + 5.0 * numVars;
			}
			else
			{
				minEval = 720.0 + 6.0 * numVars;
				maxEval = 1170.0 + 8.0 * numVars;
			}
			
			
			//This assumes the minimal pay-off matrix is calculated
			double triangularNumber = (double) (numObjs * (numObjs - 1)) / 2.0 + numObjs;
			
			// Scaling factor n(n-1)/2 + n: 1 objective gives 1, 2 objectives give 3, 3 give 6.
			minEval = minEval * triangularNumber;
			maxEval = maxEval * triangularNumber;
			
			// Add iterations per additional objective
			minEval = minEval + 100 * (numObjs - 1);
			maxEval = maxEval + 200 * (numObjs - 1);
			
			//Round to significant digits
			List<int> temp = new List<int>(2);

			// Values of 100 or more are rounded up to two significant digits: 100 variables and 2
			// objectives give 1360 and 2210, which become 1400 and 2300. Smaller values stay as
			// computed.
			int pow = (int) Math.Log10(minEval);
			if (pow > 1)
			{
				minEval = minEval / Math.Pow(10, pow - 1);
				minEval = Math.Ceiling(minEval);
				minEval = minEval * Math.Pow(10, pow - 1);
			}
			temp.Add((int) minEval);
			
			pow = (int) Math.Log10(maxEval);
			if (pow > 1)
			{
				maxEval = maxEval / Math.Pow(10, pow - 1);
				maxEval = Math.Ceiling(maxEval);
				// The cap is applied only when rounding happened, i.e. for values of 100 or more.
				maxEval = maxEval * Math.Pow(10, pow - 1);
				
				//Cap at the default maximum number of iterations
				maxEval = Math.Min((double) SearchEngine.DefaultMaxIterations, maxEval);
			}
			
			temp.Add((int) maxEval);
			
			return temp;
		}
		
		/// <summary>
		/// Starts from a population of 20, doubles it if any counted variable is zero-one, doubles
		/// again if all are, then multiplies by the objective count. E.g. 5 zero-one variables and
		/// 2 objectives give 160. User-controlled variables are not counted; with none left, 0
		/// equals 0 and the result is 40.
		/// </summary>
		internal virtual int? GetDefaultIterationLimit()
		{
			if (Context.GetObjective() == null)
				throw new COptQuestException(-11045);
			if (Context.GetVariableCount() < 1)
				throw new COptQuestException(-11071);

			int numObjs = 1;
			if (Context.IsFrontierMultiObjective())
				numObjs = ((COptQuestFrontierMultiObjective) Context.GetObjective()).GetObjectiveCount();
			int pop = 20;
			int numVars = 0;
			int numDis = 0;
			
			foreach(COptQuestVariable var in Context.GetVariables())
			{
				if (!(var is COptQuestUserControlledVariable))
				{
					numVars++;
					if (var.isZeroOne())
						numDis++;
				}
			}
			
			if (numDis > 0)
				pop = pop * 2;
			if (numDis == numVars)
				pop = pop * 2;
			
			pop = pop * numObjs;
			return pop;
		}
		
		internal virtual void SetKrigingGenerator(bool onOff)
		{
			// While the semaphore is disabled (direct-only mode), the generator is kept off
			// whatever the argument.
			if (Context.IsSemaphoreDisabled())
				Context.SearchParameters.bKRIG_GENERATOR = false;
			else
				Context.SearchParameters.bKRIG_GENERATOR = onOff;
		}
		
		internal virtual void SetBatchSize(int batchSize)
		{
			// Setting a batch size also switches batch mode on.
			Context.GetReplicationSettings().SetBatchSize(batchSize);
			SetBatchMode(true);
		}

		/// <summary>
		/// Phase of the solution source. Initialize picks Search or Replications,
		/// OptimizeAdditional can switch to AdditionalReplications, and stop checks are skipped in
		/// that last phase.
		/// </summary>
		internal enum RunPhase
		{
			Search = 0,
			Replications = 1,
			AdditionalReplications = 2
		}
	}
}
