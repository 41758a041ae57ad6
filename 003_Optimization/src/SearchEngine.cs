namespace Optimization {
	
	using com.qualavan.optquest;

	
	internal class SearchEngine
	{

	    /// <summary>
	    /// Seed used to create the random source.
	    /// </summary>
	    internal int RandomSeed = 13171191;

	    internal static System.String Version = "9.1.1.5";
	    internal static bool DiagnosticsHidden = true;
	    private bool gateCreated = false;
	    private ProblemModel userModel = null;
	    private System.Int32 evaluatorCount = - 1;
	    internal SearchEngine.SearchModeKind SearchMode;
	    private bool evaluatorCountSet = false;
	    private bool semaphoreDisabled = false;
	    private bool batchMode = false;
	    internal long TabuRepairMilliseconds;
	    private bool terminating;
	    private bool stopRequested;
	    private bool pauseRequested;

	    private System.Collections.Generic.List<SearchEngine.SolutionRecord> solutionRecords = new System.Collections.Generic.List<SearchEngine.SolutionRecord>();

	    internal System.Int32 NextConstraintID = 1;

	    internal bool UserControlledStop = false;

	    /// <summary>
	    /// A structure to hold the selection groups from your problem.
	    /// </summary>
	    internal System.Collections.Generic.List<COptQuestSelectionGroup> SelectionGroups = new System.Collections.Generic.List<COptQuestSelectionGroup>();

	    /// <summary>
	    /// A structure to hold the permutation groups found in your problem.
	    /// </summary>
	    internal System.Collections.Generic.List<COptQuestPermutationGroup> PermutationGroups = new System.Collections.Generic.List<COptQuestPermutationGroup>();

	    /// <summary>
	    /// The structure that holds the variables in your problem.
	    /// </summary>
	    private System.Collections.Generic.List<COptQuestVariable> variableList = new System.Collections.Generic.List<COptQuestVariable>();

	    /// <summary>
	    /// The structure that holds the constraints in your problem.
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestConstraint> linearConstraints = new System.Collections.Generic.List<COptQuestConstraint>();

	    /// <summary>
	    /// A structure to hold temporary constraints.
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestConstraint> temporaryConstraints = new System.Collections.Generic.List<COptQuestConstraint>();

	    /// <summary>
	    /// A structure to hold the Or constraints in the optimization.
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestOrConstraint> orConstraintList = new System.Collections.Generic.List<COptQuestOrConstraint>();

	    /// <summary>
	    /// The structure that holds the requirements in your problem
	    /// (constraints on requirements).
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestRequirement> requirementList = new System.Collections.Generic.List<COptQuestRequirement>();

	    /// <summary>
	    /// A structure to hold the Or requirements in the optimization.
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestOrRequirement> orRequirementList = new System.Collections.Generic.List<COptQuestOrRequirement>();

	    /// <summary>
	    /// The structure that holds the string constraints in your problem
	    /// </summary>
	    internal System.Collections.Generic.IList<COptQuestStringConstraint> StringConstraints = new System.Collections.Generic.List<COptQuestStringConstraint>();

	    /// <summary>
	    /// A structure holding the string objectives in your problem
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestStringObjective> stringObjectiveList = new System.Collections.Generic.List<COptQuestStringObjective>();

	    /// <summary>
	    /// A structure holding the single objectives in your problem
	    /// </summary>
	    private System.Collections.Generic.IList<COptQuestSingleObjective> singleObjectiveList = new System.Collections.Generic.List<COptQuestSingleObjective>();

	    /// <summary>
	    /// A structure to hold the suggested solutions that wait to be loaded.
	    /// </summary>
	    internal System.Collections.Generic.IList<Solution> PendingSuggestedSolutions = new System.Collections.Generic.List<Solution>();

	    /// <summary>
	    /// The number of iterations to perform.  The
	    /// default is 250000.
	    /// </summary>
	    private System.Int32 iterationLimit = DefaultMaxIterations;
	    /// <summary>
	    /// This is a mutable static, so changing it affects the initial limit of later instances
	    /// and the "unset" test in GetEffectiveIterations.
	    /// </summary>
	    public static System.Int32 DefaultMaxIterations = (250000);

	    internal System.Int32 MaximumTime = - 1;

	    internal VariableClassifier VariableGroups;

	    /// <summary>
	    /// Indices of the variables that the search controls.
	    /// </summary>
	    internal System.Int32[] FreeVariableIndices;
	    internal System.Collections.Generic.IList<COptQuestVariable> AllVariables;

	    /// <summary>
	    /// The objective (single or multi) to use in the optimization.
	    /// </summary>
	    private COptQuestObjective objective;

	    internal COptQuestDiscountRateVariable DiscountRateVariable;

	    internal bool HasDiscountRateVariable = false;

	    internal bool UserControlledVariableConstraint = false;

	    internal bool AllowAutoStop = true;

	    private SolutionManager2 suggestedSolutions;

	    /// <summary>
	    /// Another solutions list for unevaluated solutions.
	    /// </summary>
	    private SolutionManager2 unevaluatedSolutions;
	    private EvaluatedSolutionManager elitePool;
	    internal SolutionMapper SolutionMapper;
	    private Solution currentBest;
	    private Solution worstFeasible;

	    public RandomGenerator RandomSource;

	    public bool UseRandomStart;

	    public const double Tolerance = 0.000010d;
	    // Value used when difference from zero taken into account (for equalities mostly)

	    internal System.Int32 InfeasibleSolutionCount;

	    /// <summary>
	    /// Holds the information about the search in use.
	    /// </summary>
	    public COptQuestSearchParameters SearchParameters = new COptQuestSearchParameters();

	    public System.Int32 CurrentIteration = - 1;

	    internal System.Boolean IsSearchAlgorithmFinished;
	    internal System.Boolean IsEnumerationComplete;
	    private System.Boolean linearChecked;
	    private System.Boolean isLinear;

	    /// <summary>
	    /// An Integer to hold the cardinality of the problem.  Essentially, it is
	    /// the product of the range of integer variables, or -1 if there are
	    /// continuous variables.
	    /// </summary>
	    internal System.Int32 CachedCombinationCount = - 1;
	    private System.Int32 terminationReason;

	    internal CsvSolutionLogger SolutionLogger;
	    internal System.Int32 PermutationSeed = 21212;
	    internal const int PriorityLevels = 2;
	    internal bool UseReplications;

	    private ReplicationSettings replicationSettings;
	    private int licenseId;
	    private int completionOrder;
	    internal SolutionStatistics SolutionStatistics = new SolutionStatistics();
	    internal System.String RunName;
	    private bool hasEqualityConstraint = false;
	    private System.Collections.Generic.IDictionary<string, object> userData = new System.Collections.Generic.Dictionary<string, object>(0);
	    private bool useInfeasibilityIndex = false;
	    internal bool UseSelectionHeuristic = false;
	    internal bool UsePickNHeuristic = false;
	    internal bool UseTabuHeuristic = false;
	    internal bool IsFixedRange = false;
	    internal int LowerBound = - 1;
	    internal int UpperBound = - 1;
	    private SelectionRepairState selectionRepairState;
	    private const int defaultLimit = 50;
	    private SolutionManagerBase solutionManager;
	    private SearchAlgorithm searchAlgorithm;
	    internal SolutionHistory Archive;
	    internal ObjectiveEvaluator Evaluator;
	    internal bool IsRefreshed;
	    public bool SolvedByLinearProgram = false;
	    public bool StopOnSuccessfulMILP = false;
	    internal bool UseGreedy = false;
	    internal bool AllowNonEnumeration = true;
	    internal bool UseResourceMapping = false;
	    internal bool AllBinary = false;
	    internal bool CannotGenerateAsTerminationReason = false;
	    internal bool UseEnglishOnly = false;

	    internal System.Int32 VariableThreshold = - 1;

	    internal System.Int32 ConstraintThreshold = - 1;

	    internal System.Int32 ProductThreshold = - 1;

	    internal bool HasPendingRestart;
	    private int gateCapacity = 1;
	    private System.Threading.SemaphoreSlim gate = null;

	    internal SearchEngine(COptQuestSearchParameters search)
		{
			// gateCreated is still false here from its initializer, so every instance starts with
			// a gate of gateCapacity permits.
			if (!gateCreated)
			{
				CreateGate();
				gateCreated = true;
			}
			SearchParameters = search;
			replicationSettings = new ReplicationSettings(this);
			// Field initializers run before this constructor body, so the generator always gets
			// the initializer seed. Assigning RandomSeed afterwards does not reseed RandomSource.
			RandomSource = new RandomGenerator(RandomSeed);
			selectionRepairState = new SelectionRepairState();
		}

	    private void CreateGate()
		{
			gate = new System.Threading.SemaphoreSlim(gateCapacity, gateCapacity);
	    }
	    internal virtual int GetDefaultLimit()
		{
			return defaultLimit;
	    }
	    internal virtual void SetUserModel(ProblemModel userModel)
		{
			this.userModel = userModel;
		}
		internal virtual ProblemModel GetUserModel()
		{
			return userModel;
		}

	    public virtual SolutionManager2 GetSuggestedSolutions()
		{
			return suggestedSolutions;
		}
		public virtual SolutionManager2 GetUnevaluatedSolutions()
		{
			return unevaluatedSolutions;
		}
		public virtual EvaluatedSolutionManager GetElitePool()
		{
			return elitePool;
		}
		internal virtual void SetEvaluatorCount(int numEvaluators)
		{
			evaluatorCount = numEvaluators;
			evaluatorCountSet = true;
			// Without a solution manager the count is only stored. With one, its slots are
			// expanded and it is marked finalized.
			if (solutionManager != null)
			{
				solutionManager.ExpandSlots(numEvaluators);
				solutionManager.MarkFinalized();
			}
		}
		internal virtual int GetEvaluatorCount()
		{
			return evaluatorCount;
		}
		internal virtual bool IsEvaluatorCountSet()
		{
			return evaluatorCountSet;
		}
		internal virtual void SetSemaphoreDisabled(bool onOff)
		{
			semaphoreDisabled = onOff;
			// Re-enabling builds a fresh semaphore at full capacity. Any permit taken on the
			// previous instance is no longer counted by the new one.
			gate = onOff ? null : new System.Threading.SemaphoreSlim(gateCapacity, gateCapacity);
		}
		internal virtual bool IsSemaphoreDisabled()
		{
			return semaphoreDisabled;
		}
		internal virtual void SetBatchMode(bool onOff)
		{
			batchMode = onOff;
		}
		internal virtual bool IsBatchMode()
		{
			return batchMode;
		}
		public virtual ReplicationSettings GetReplicationSettings()
		{
			return replicationSettings;
		}
		internal virtual bool HasEqualityConstraint()
		{
			return hasEqualityConstraint;
		}
		internal virtual SelectionRepairState GetSelectionRepairState()
		{
			return selectionRepairState;
		}
		internal virtual SolutionManagerBase GetSolutionSource()
		{
			return solutionManager;
		}
		internal virtual int GetSourceSize()
		{
			return solutionManager.GetSlotCount();
		}

		public virtual System.Collections.Generic.IList<COptQuestVariable> GetVariablesByType(int varType)
		{
			return VariableGroups.GetVariables(varType);
        }

		internal virtual bool IsInfeasibilityIndexUsed()
		{
			return useInfeasibilityIndex;
        }
		internal virtual void SetInfeasibilityIndexUsage(bool useInfeasibilityIndex)
		{
			this.useInfeasibilityIndex = useInfeasibilityIndex;
		}

		/// <summary> Determines if a problem has <code>COptQuestRequirement</code>s.  This can be used
		/// to determine if a problem will require a resource evaluation or not.
		/// </summary>
		/// <returns> True if the problem has requirements, false otherwise.
		/// </returns>
		public virtual bool HasRequirements()
		{
			return requirementList.Count > 0;
		}
		internal virtual void AddRequirement(COptQuestRequirement req)
		{
			// The ID is set before the add, so it equals the requirement's index in the list.
			req.setID(requirementList.Count);
			requirementList.Add(req);
		}
		internal virtual System.Collections.Generic.IList<COptQuestRequirement> GetRequirements()
		{
			return requirementList;
		}

		internal virtual bool HasVariableStrings()
		{
			System.Collections.IEnumerator it = StringConstraints.GetEnumerator();
			COptQuestStringConstraint stringCon;

			while (it.MoveNext())
			{
				stringCon = (COptQuestStringConstraint) it.Current;
				if (stringCon.IsVariable())
					return true;
			}
			return false;
		}
		internal virtual bool IsLinearProblem()
		{
			// The answer is computed once and cached. No method in this class clears
			// linearChecked, so changes made to the model after the first call do not alter the
			// result. The first call needs VariableGroups and objective to be set.
			if (linearChecked)
				return isLinear;
			 
			linearChecked = true;
			isLinear = true;

			// Any design, permutation or enumeration variable makes the problem nonlinear. So does
			// any requirement, any Or requirement, a non-exclusive-range Or, or a nonlinear
			// objective.
			if ((!VariableGroups.HasDesignVariables()) && (VariableGroups.HasPermutationVariables() == false) && (VariableGroups.HasEnumerationVariables() == false))
			{
				if (requirementList.Count > 0)
				{
					isLinear = false;
				}
				else if (orRequirementList.Count > 0)
				{
					isLinear = false;
				}
				else if (AreOrConstraintsExclusiveRanges() == false)
				{
					isLinear = false;
				}
				else if (objective.IsLinear() == false)
				{
					isLinear = false;
				}
			}
			else
			{
				isLinear = false;
			}
			return isLinear;
		}

		private bool RequiresBoundTightening()
		{
			if (IsLinearProblem() && StopOnSuccessfulMILP)
				return false;
			return true;
		}

		/// <summary>
		/// Only Or constraints with exactly two members are inspected. An Or with any other member
		/// count passes this test unchanged.
		/// </summary>
		private  bool AreOrConstraintsExclusiveRanges()
		{
			//if there are none, it is okay.
			if (GetOrConstraintCount() <= 0)
				return true;

			for (int i = 0; i < GetOrConstraintCount(); i++)
			{
				COptQuestOrConstraint orCon = orConstraintList[i];
				if (orCon.GetNumberOfConstraints() == 2)
				{
					COptQuestConstraint exclRangeCon1 = orCon.GetConstraintAt(0);
					COptQuestConstraint exclRangeCon2 = orCon.GetConstraintAt(1);

					if (!exclRangeCon1.isCreatedByExclusiveRange())
						return false;
					// A pair counts as an exclusive range only if its first member was created
					// from an exclusive range, its first RHS is near 0 and its second RHS is near
					// 1.
					if (!IsNear(exclRangeCon1.GetRHS(), 0d))
						return false;
					if (!IsNear(exclRangeCon2.GetRHS(), 1d))
						return false;
				}
			}
			return true;
		}


		/// <summary> Returns the cardinality of the problem.
		/// </summary>
		/// <returns> The number of combinations or permutations in the solution space,
		/// or -1 if there are continuous variables.
		/// </returns>
		internal virtual System.Int32 GetCombinationCount()
		{
			// A value of -1 marks the count as not yet computed. The continuous-variable case
			// returns -1 without caching it, so that case is recomputed on every call. ResetSearch
			// sets the cache back to -1.
			if (CachedCombinationCount == - 1)
			{
				// here we have variables in the problem
				System.Int64 prodCount = (System.Int64) 1;
				System.Collections.Generic.IList<COptQuestVariable> vars = GetVariablesByType(VariableClassifier.NonUserVariables);
				foreach (COptQuestVariable var in vars)
				{
					// Or variables are left out of the product. Permutation variables are counted
					// separately below through CappedPermutationCount.
					if (var is OrConstraintVariable)
						continue;
					if (var is COptQuestPermutationVariable)
						continue;

					if ((var is COptQuestDiscreteVariable) || (var is COptQuestEnumerationVariable) || var.isFixed())
					{
						// The product is checked after every factor, so it never exceeds the
						// iteration limit times one value count before the cap applies. That keeps
						// the Int64 from overflowing. For example, three variables with 10 values
						// each give 1000. If the limit were 500, the third factor would cap the
						// result at Int32.MaxValue.
						prodCount *= var.GetValueCount();
						// the number of combinations could be enormous; no need to continue
						if (prodCount > GetIterationLimit())
						{
							CachedCombinationCount = System.Int32.MaxValue;
							return CachedCombinationCount;
						}
					}
					else
					{
						// a continuous variable without restrictions
						return - 1;
					}
				}
				// The cast cannot truncate, because prodCount is at most the int iteration limit
				// at this point.
				CachedCombinationCount = (System.Int32) prodCount;

				// now add in the permutations
				if (VariableGroups.HasPermutationVariables() == true)
				{
					System.Int32 numPerms = SolutionOperators.CappedPermutationCount(this);

					if (numPerms > GetIterationLimit())
					{
						CachedCombinationCount = System.Int32.MaxValue;
						return CachedCombinationCount;
					}
					else
					{
						// The product is taken in Int64 and clamped to Int32.MaxValue. For
						// example, 1000 combinations times 24 permutations gives 24000.
						CachedCombinationCount = (System.Int32) System.Math.Min((System.Int64) CachedCombinationCount * numPerms, System.Int32.MaxValue);
					}
				}
			}
			return CachedCombinationCount;
		}

		public virtual int GetVariableCount()
		{
			return variableList.Count;
		}
		public virtual System.Collections.Generic.List<COptQuestVariable> GetVariables()
		{
			return variableList;
		}
		public virtual COptQuestVariable GetVariableAt(int varId)
		{
			return variableList[varId];
		}
		internal virtual void AddVariable(COptQuestVariable variable)
		{
			variableList.Add(variable);
			// Enumeration variables derive their bounds from their value list as soon as they are
			// added.
			if (variable is COptQuestEnumerationVariable)
				((COptQuestEnumerationVariable) variable).SetBoundsFromValues();
		}

		/// <summary> Returns the number of model-specific variables in the problem,
		/// skipping user-controlled variables and variables created from Or constraints.
		/// </summary>
		public virtual int CountRealVariables()
		{
			int count = 0;
			System.Collections.IEnumerator it = GetVariables().GetEnumerator();
			COptQuestVariable var;

			while (it.MoveNext())
			{
				var = (COptQuestVariable) it.Current;

				if (var is OrConstraintVariable)
					continue;
				if (var is COptQuestUserControlledVariable)
					continue;

				count++;
			}
			return count;
		}
		internal virtual void PrepareVariables()
		{
			// create this here, as we need it first
			VariableGroups = new VariableClassifier(this);

			AllVariables = GetVariablesByType(VariableClassifier.OptimizableVariables);
			for (System.Collections.IEnumerator variables = AllVariables.GetEnumerator(); variables.MoveNext(); )
			{
				COptQuestVariable var = (COptQuestVariable) variables.Current;
				SetChoiceCount(var);
			}

			// copy the index of the controlled variables to an array that is easier to get to
			System.Int32 idx = 0;
            System.Int32 size = variableList.Count;
			System.Int32[] tempValues = new System.Int32[size];

            for (int i = 0; i < size; i++)
            {
                COptQuestVariable var = variableList[i];

                // OrExclusiveVariable instances are assigned to OrConstraintVariable references in
                // CreateOrConstraintVariables, so this test skips them too. The indices stored
                // refer to positions in variableList.
                if ((var is COptQuestUserControlledVariable) || (var is OrConstraintVariable))
					continue;

				tempValues[idx++] = i;
			}
			FreeVariableIndices = TrimToSize(tempValues, idx);
			return ;
		}
		/// <summary>
		/// Objectives are appended without clearing first, so each call adds them again.
		/// </summary>
		internal virtual void CollectObjectives()
		{
			// fill in the string objectives structure wherever it finds them for easy lookup
			// first, check for string objectives in a multi-objective
			if (objective is COptQuestMultiObjective)
			{
				System.Collections.IEnumerator components = ((COptQuestMultiObjective) objective).objectives.GetEnumerator();
				while (components.MoveNext())
				{
					COptQuestSingleObjective component = (COptQuestSingleObjective) components.Current;
					if (component is COptQuestStringObjective)
					{
						stringObjectiveList.Add((COptQuestStringObjective) component);
					}
					singleObjectiveList.Add(component);
				}
			}
			else if (objective is COptQuestStringObjective)
			{
				stringObjectiveList.Add((COptQuestStringObjective) objective);
				singleObjectiveList.Add((COptQuestSingleObjective) objective);
			}
			else
			{
				singleObjectiveList.Add((COptQuestSingleObjective) objective);
			}
		}


		/// <summary> Sets on the variable the number of values it can take.
		/// </summary>
		/// <param name="theVar">
		/// </param>
		private void SetChoiceCount(COptQuestVariable theVar)
		{
			// if it is not a variable that we try to control, skip it
            if (theVar is COptQuestUserControlledVariable || theVar is OrConstraintVariable || theVar is OrExclusiveVariable) return;

            // get the number of integer values (steps from lower to upper bound)
            System.Int32 numIntValues;

			if (theVar.isZeroOne())
			{
				numIntValues = 2;
			}
			else if (theVar is COptQuestDiscreteVariable)
			{
				// Adding 0.5 before truncating rounds the step count to the nearest integer. For
				// example, bounds 0..10 with step 2 give 10/2 = 5, and 5.5 truncates to 5.
				numIntValues = (System.Int32) (0.5d +((theVar.GetRangeUpperBound() - theVar.GetRangeLowerBound())/theVar.GetStepSize()));
			}
			else if (theVar is COptQuestEnumerationVariable)
			{
				numIntValues = theVar.GetValueCount();
			}
			else if (theVar is COptQuestPermutationVariable)
			{
				// Permutation variables use the rounded width of their range with an implicit step
				// of 1.
				numIntValues = (System.Int32) (0.5d +(theVar.GetRangeUpperBound() - theVar.GetRangeLowerBound()));
			}
			else
			{
				// set the step size to be used for determining
				// the number of possible values in the range
				double stepSize = (theVar.GetRangeUpperBound() - theVar.GetRangeLowerBound()) * SearchParameters.STARTING_VARIABLE_PRECISION;

				// A zero range would give a zero step and then divide by zero. The fallback step
				// makes the count (0/0.00001)+0.5, which truncates to 0.
				if (IsNear(stepSize , 0))
				{
					stepSize = 0.00001; //defaults to a smaller value
				}
				numIntValues = (System.Int32) (0.5d + ((theVar.GetRangeUpperBound() - theVar.GetRangeLowerBound()) / stepSize));
			}
			theVar.SetChoiceCount(numIntValues); // set the variables number of possible choices
		}

		/// <summary> Returns a well-fitted copy of the first <paramref name="size"/> values.
		/// </summary>
		/// <param name="tempValues">
		/// </param>
		/// <param name="size">
		/// </param>
		/// <returns>
		/// </returns>
		private static System.Int32[] TrimToSize(System.Int32[] tempValues, System.Int32 size)
		{
			// When no variable is free this returns null rather than an empty array, so
			// FreeVariableIndices can be null.
			if (size <= 0)
				return null;

			System.Int32[] newer = new System.Int32[size];
			for (System.Int32 i = 0; i < size; i++)
				newer[i] = tempValues[i];
			return newer;
		}



		/// <summary>
		/// To check the two solutions for "sameness".
		/// </summary>
		/// <param name="s1">the first solution
		///
		/// </param>
		/// <param name="s2">the second solution
		///
		/// </param>
		/// <param name="precision">the precision between them, relative to each variable's range
		///
		/// </param>
		/// <returns> (true) if they are the same (to the precision specified)
		/// </returns>
		internal virtual bool AreSolutionsEqual(Solution s1, Solution s2, double precision)
		{
			System.Collections.IEnumerator variables;
			COptQuestVariable var;

			// a quick check first
			if (s1.getHashValue() != s2.getHashValue())
				return false;

			variables = variableList.GetEnumerator();
			while (variables.MoveNext())
			{
				var = (COptQuestVariable) variables.Current;

				// if it is not a variable that we try to control, skip it
				if ((var is COptQuestUserControlledVariable) || (var is OrConstraintVariable) || (var is OrExclusiveVariable))
					continue;

				// we are using the difference of the variables compared
				// to the span of variable values in this calculation
				// (the variables min to max range).
				if (System.Math.Abs(s1.getVariableValue(var) - s2.getVariableValue(var)) > precision * var.getVarRange())
				{
					return false;
				} 
			}
			return true;
		}

		/// <summary>
		/// Returns true if there are constraints in the model.
		/// </summary>
		/// <returns> true if there are constraints
		/// </returns>
		internal virtual bool HasConstraints()
		{
			return GetConstraintCount() > 0 || GetOrConstraintCount() > 0;
		}
		/// <summary> Returns the number of linear constraints in the problem.
		/// </summary>
		/// <returns> The number of linear constraints.
		/// </returns>
		internal virtual int GetConstraintCount()
		{
			return linearConstraints.Count;
		}

		/// <summary> Returns the number of Or constraints in the problem.</summary>
		/// <returns> The number of 'or' constraints.
		/// </returns>
		internal virtual int GetOrConstraintCount()
		{
			return orConstraintList.Count;
		}

		/// <summary> Returns the Or constraints in the problem.
		/// </summary>
		/// <returns> the list of Or constraints.
		/// </returns>
		internal virtual System.Collections.Generic.IList<COptQuestOrConstraint> GetOrConstraints()
		{
			return orConstraintList;
		}

		/// <summary>
		/// Returns the 'v'th constraint in the problem.
		/// </summary>
		/// <param name="v">
		/// </param>
		/// <returns> the constraint at index 'v'
		/// </returns>
		internal virtual COptQuestConstraint GetConstraint(int v)
		{
			return linearConstraints[v];
		}

		/// <summary> Returns the list of constraints in the problem.
		/// </summary>
		/// <returns> the list of constraints in the problem.
		/// </returns>
		internal virtual System.Collections.Generic.IList<COptQuestConstraint> GetConstraints()
		{
			return linearConstraints;
		}

		/// <summary> Returns the number of temporary constraints in the problem.
		/// </summary>
		/// <returns> the number of temporary constraints.
		/// </returns>
		internal virtual int GetPendingConstraintCount()
		{
			return temporaryConstraints.Count;
        }

        /// <summary>
        /// Returns the 'v'th temporary constraint in the problem.
        /// </summary>
        /// <param name="v">The id of which temporary constraint to retrieve.</param>
        /// <returns>The temporary constraint at index 'v'.</returns>
        internal virtual COptQuestConstraint GetPendingConstraintAt(int v)
		{
			return temporaryConstraints[v];
		}

        /// <summary>
        /// Returns the list of temporary constraints.
        /// </summary>
        /// <returns>The list of temporary constraints.</returns>
        internal virtual System.Collections.Generic.IList<COptQuestConstraint> GetPendingConstraints()
		{
			return temporaryConstraints;
		}

		internal virtual void AddOrConstraint(COptQuestOrConstraint constraint)
		{
			orConstraintList.Add(constraint);
		}

		/// <summary> This adds a single constraint to the list of constraints and clears
		/// the temporary constraints.
		/// </summary>
		/// <param name="con">The constraint to add.
		/// </param>
		internal virtual void AddConstraint(COptQuestConstraint con)
		{
			// The temporary list is replaced, not cleared. A list obtained earlier from
			// GetPendingConstraints keeps its old contents. ProcessStringConstraint also goes
			// through this method, so each constraint it adds resets the temporaries.
			temporaryConstraints = new System.Collections.Generic.List<COptQuestConstraint>();
			linearConstraints.Add(con);
		}

		/// <summary> This adds a single string constraint to the list of string constraints.
		/// </summary>
		/// <param name="stringConstraint">The constraint to add.
		/// </param>
		internal virtual void AddConstraint(COptQuestStringConstraint stringConstraint)
		{
			StringConstraints.Add(stringConstraint);
		}


		/// <summary>
		/// Removes the specified constraint from the model.
		/// </summary>
		/// <param name="con">The constraint to be removed from the model.</param>
		/// <returns>True - if the removal is successful.</returns>
		internal virtual bool RemoveConstraint(COptQuestConstraint con)
		{
			if (linearConstraints.Contains(con))
			{
				linearConstraints.Remove(con);
				return true;
			}
			else
			{
				throw new COptQuestException(-1203, "The constraint you tried to remove is not in the optimization.");
			}
		}


		/// <summary>
		/// Removes the specified constraint from the model.
		/// </summary>
		/// <param name="compoundConstraint">The constraint to be removed from the model.</param>
		/// <returns>True - if the removal is successful.</returns>
		internal virtual bool RemoveConstraint(COptQuestCompoundConstraint compoundConstraint)
		{
			// Matching uses reference equality on the Or list. Any compound constraint that is not
			// an Or always reaches the throw.
			if (compoundConstraint is COptQuestOrConstraint)
			{
				COptQuestOrConstraint orConstraint = (COptQuestOrConstraint) compoundConstraint;

				for (System.Int32 i = 0; i < GetOrConstraintCount(); i++)
				{
					if (orConstraint == orConstraintList[i])
					{
						// make sure that all of the constraints inside the or constraint are removed as well.
						for (System.Int32 x = 0; x < orConstraint.GetNumberOfConstraints(); x++)
							linearConstraints.Remove(orConstraint.GetConstraintAt(x));
						orConstraintList.RemoveAt(i);
						return true;
					}
				}
			}

			throw new COptQuestException(-1203, "The constraint you tried to remove is not in the optimization.");
		}

		/// <summary>
		/// Removes the specified constraint from the model.
		/// </summary>
		/// <param name="stringConstraint">The constraint to be removed from the model.</param>
		/// <returns>True - if the removal is successful.</returns>
		internal virtual bool RemoveConstraint(COptQuestStringConstraint stringConstraint)
		{
			bool removed = StringConstraints.Remove(stringConstraint);
			// the constraints of an or of clauses are held by its or constraint
			if (stringConstraint.getOrConstraint() != null)
				return RemoveConstraint(stringConstraint.getOrConstraint());
			for (System.Int32 i = 0; i < stringConstraint.getNumberOfConstraints(); i++)
			{
				RemoveConstraint(stringConstraint.getConstraintAt(i));
				// Any generated constraint counts as a successful removal, even if the string
				// constraint itself was not in StringConstraints.
				removed = true;
			}

			if (removed)
				return true;
			else
			{
				throw new COptQuestException(-1203, "The constraint you tried to remove is not in the optimization.");
			}
		}

		/// <summary> This method removes the constraints that have been temporarily added.
		/// </summary>
		internal virtual void RemoveTemporaryConstraints()
		{

			// set to new, pristine state
			temporaryConstraints = new System.Collections.Generic.List<COptQuestConstraint>();

			// Iterating backwards keeps removals from shifting items that have not been visited
			// yet. Remove(con) drops the first matching entry.
			for (int i = linearConstraints.Count - 1; i >= 0; i--)
			{
				COptQuestConstraint con = linearConstraints[i];

				if (con.isTemporary())
					linearConstraints.Remove(con);
			}
		}

		/// <summary> This method lets the constraint reducer rebuild the list of constraints,
		/// keeping track of the temporary constraints it creates.
		/// </summary>
		internal virtual void SimplifyConstraints()
		{
			ConstraintReducer reducer = new ConstraintReducer(this);

			// we need to keep track of the temp constraints
			temporaryConstraints = new System.Collections.Generic.List<COptQuestConstraint>();

			// create some structures for holding information
			System.Collections.Generic.IList<COptQuestConstraint> reducedConstraints = new System.Collections.Generic.List<COptQuestConstraint>();

			reducer.Reduce(linearConstraints, reducedConstraints, temporaryConstraints);

			// The reduced list replaces the original. The temporaries the reducer created are
			// remembered so that RemoveTemporaryConstraints can drop them later.
			linearConstraints = reducedConstraints;
		}

		internal virtual System.Collections.Generic.IList<COptQuestOrRequirement> GetOrRequirements()
		{
			return orRequirementList;
		}

		/// <summary> The added Or requirement is stored in a list.
		/// </summary>
		/// <param name="orRequirement">
		/// </param>
		internal virtual void AddOrRequirement(COptQuestOrRequirement orRequirement)
		{
			orRequirementList.Add(orRequirement);
		}




		/// <summary> Resets the IDs of the variables and the constraints.
		/// Variables and constraints are each numbered from 1; all constraints
		/// inside one Or constraint share an ID.
		/// </summary>
		internal virtual void AssignIds()
		{
			// Linear constraints are numbered first, and Or constraint IDs continue after them.
			// For example, three linear constraints get 1, 2 and 3. Two Or constraints then get 4
			// and 5, and every member of an Or shares that Or's ID.
			int id;
			COptQuestConstraint c;

			System.Collections.Generic.IList<COptQuestVariable> vars = GetVariablesByType(VariableClassifier.AllVariables);
			id = 1;
			foreach (COptQuestVariable var in vars)
			{
				var.setNetlipID(id++);
			}

			// reset the constraint numbers
			id = 1;
			System.Collections.IEnumerator constraints = GetConstraints().GetEnumerator();
			while (constraints.MoveNext())
			{
				c = (COptQuestConstraint) constraints.Current;

				c.setNetlipID(id++);
			}

			// and the Or constraints
			System.Collections.IEnumerator orIt = orConstraintList.GetEnumerator();
			while (orIt.MoveNext())
			{
				COptQuestOrConstraint orCon = (COptQuestOrConstraint) orIt.Current;

				for (int i = 0; i < orCon.GetNumberOfConstraints(); i++)
					orCon.GetConstraintAt(i).setNetlipID(id);

				id++;
			}
		}

		/// <summary> Finishes setting up the model structures after parsing.
		/// </summary>
		internal virtual void FinalizeModel()
		{
			// Simplification runs before ID assignment because the reducer can add intermediate
			// constraints that also need IDs.
			if (SearchParameters.bSIMPLIFY_CONSTRAINTS)
			{
				SimplifyConstraints();
			}

			// reset the ID numbers, as we've possibly added intermediate
			// constraints to the system.
			AssignIds();

			if ((GetConstraintCount() > 0) || (GetOrConstraintCount() > 0))
			{
				// IsLinearProblem reads VariableGroups, so a classifier must already exist
				// whenever there are constraints. Bounds are checked unless the problem is linear
				// and a successful MILP stops the run. The first check throws -1201 and sets
				// terminationReason to 12 when the constraints are infeasible.
				if (!IsLinearProblem() || (!StopOnSuccessfulMILP))
				{
					CheckBounds(true);
				}
				SolutionMapper = new SolutionMapper(this, "SolutionMapper");
				SolutionMapper.Initialize();
			}
			// PrepareVariables replaces VariableGroups with a new classifier built from the final
			// model.
			PrepareVariables();
		}

		/// <summary>
		/// Checks to see if the first argument is within 0.00001d of the second
		/// </summary>
		/// <param name="x">double to be checked
		/// </param>
		/// <param name="v">the base number to be checked against
		/// 
		/// </param>
        public static bool IsNear(double x, double v)
        {
            // The bounds are exclusive, so a difference of exactly Tolerance is not near. IsWithin
            // includes its bounds.
            return (((v - Tolerance) < x) && (x < (v + Tolerance)));
		}

		/// <summary>
		/// Checks to see if the first argument is within the 'tolerance' of the second
		/// </summary>
		/// <param name="x">double to be checked
		/// </param>
		/// <param name="v">the base number to be checked against
		/// 
		/// </param>
		internal static bool IsWithin(double x, double v, double tolerance)
		{
            return (v - tolerance) <= x && x <= (v + tolerance);
		}

		internal virtual bool ContainsSolution(Solution newSol, double precision)
		{
            // This needs SelectSolutionSource to have created solutionManager.
            return solutionManager.FindDuplicate(newSol, precision) != null;
		}

		/// <summary>
		/// Returns null if not in set else the duplicate sol
		/// </summary>
		/// <param name="newSol">
		/// </param>
		/// <param name="precision">
		/// </param>
		/// <returns> 
		/// </returns>
		internal virtual Solution FindSolution(Solution newSol, double precision)
		{
			 return solutionManager.FindDuplicate(newSol , precision);
		}

	    internal virtual int CountMatchingSolutions(Solution sol)
	    {
	        return solutionManager.CountMatching(sol);
	    }


	    /// <summary> Creates the solution manager that matches the given solution source.
	    /// </summary>
	    internal virtual void SelectSolutionSource(OptimizationWrapper.RunPhase solutionSource)
		{
			// Without replications, the settings are replaced by a fresh object fixed at one
			// replication, discarding any earlier settings.
			if (!UseReplications)
			{
				replicationSettings = new ReplicationSettings(this);
				replicationSettings.SetMinReplications(1);
				replicationSettings.SetMaxReplications(1);
			}

			// A META_DEFAULT of 15 overrides the requested source and always uses the replication
			// cache manager.
			if (SearchParameters.META_DEFAULT == 15)
			{
				solutionSource = OptimizationWrapper.RunPhase.Replications;
				solutionManager = new ReplicationCacheManager(this);
				return ;
			}
			else if (solutionSource == OptimizationWrapper.RunPhase.Search)
			{
				solutionManager = new SolutionManagerBase(this);
			}
			else if (solutionSource == OptimizationWrapper.RunPhase.Replications)
			{
				if (batchMode)
				{
					solutionManager = new StreamingReplicationManager(this);
				}
				else
				{
					solutionManager = new SolutionManagerBase(this);
				}
			}
			else if (solutionSource == OptimizationWrapper.RunPhase.AdditionalReplications)
			{
				solutionManager = new ReplicationSolutionsManager(this);
			}
			else
			{
				solutionManager = new SolutionManagerBase(this); 
			}
		}

		internal virtual int GetArchiveCount()
		{
			if (Archive == null)
				return 0;
			return Archive.GetCount();
		}

		private void RecordCurrentBest()
		{
			if (Archive == null)
				Archive = new SolutionHistory(this);
			Archive.Record(currentBest);
		}

		/// <summary> This method is called when the top-level thread has ended as it is time to look
		/// at all of the solutions that have been generated so far.
		/// </summary>
		internal virtual void FinalizeArchive()
		{
			if (Archive == null)
				Archive = new SolutionHistory(this);
			// The current best is recorded before Advance, so it is part of the finished archive.
			if (currentBest != null)
				RecordCurrentBest();

			Archive.Advance();
		}

		internal virtual COptQuestSolution GetSolution(int n)
		{
			if (Archive == null)
				return null;

			// assume that n belongs in [1,...,maxNum]
			if (n < 1 || n > Archive.GetCount())
				return null; // illegal; caller must look up correct index.

			// adapt n to [0,...maxNum-1], returning a copy
			return new COptQuestSolution(Archive.GetSolution(n - 1)); 
		}

		/// <summary> Checks the archived solution at the given position (1-based).
		/// </summary>
		/// <param name="n">
		/// </param>
		/// <returns> 
		/// </returns>
		internal virtual bool IsArchivedSolutionFeasible(int n)
		{
			if (Archive == null)
				return false;

			// assume that n belongs in [1,...,maxNum]
			if (n < 1 || n > Archive.GetCount())
				return false; // illegal; caller must look up correct index.

			return Archive.IsFeasibleAt(n - 1);
		}


		internal virtual void RelaxRequirement(COptQuestRequirement requirement)
		{
			System.Collections.IEnumerator reqIt = requirementList.GetEnumerator();
			COptQuestRequirement listedRequirement;
			while (reqIt.MoveNext())
			{
				listedRequirement = (COptQuestRequirement) reqIt.Current;
				if (requirement == listedRequirement)
				{
					// Double.MinValue is the most negative finite double, so both bounds become
					// effectively unlimited. A requirement that is not in the list by reference is
					// left unchanged.
					requirement.SetLowerBound(System.Double.MinValue);
					requirement.SetUpperBound(System.Double.MaxValue);
					return ;				
				}
			}
		}

		/// <summary> Initializes the structures for the suggested solutions, unevaluated solutions, and elite pool.</summary>
		internal virtual void CreatePools()
		{
			suggestedSolutions = new SolutionManager2(this, "SuggestedSolutions");

			unevaluatedSolutions = new SolutionManager2(this, "UnevaluatedSolutions");

			elitePool = new EvaluatedSolutionManager(this);
		}

		/// <summary> Resets each variable except for the user-controlled ones.
		/// </summary>
		internal virtual void ResetVariables()
		{
			System.Collections.IEnumerator variables = GetVariables().GetEnumerator();
			COptQuestVariable var;

			while (variables.MoveNext())
			{
				var = (COptQuestVariable) variables.Current;

				if (var is COptQuestUserControlledVariable)
					continue;

				var.Reset();
			}
		}

		public virtual object GetUserData(System.String key)
		{
			object value;
			// A missing key yields null, because TryGetValue sets the out value to its default.
			userData.TryGetValue(key, out value);
			return value;
		}
		internal virtual void SetUserData(System.String key, System.Object value)
		{
			// Setting an existing key overwrites the stored value.
			userData[key] = value;
		}

		/// <summary> Assigns the permutation variables to permutation groups.  Variables that are
		/// not in a user-defined group are collected in a new group.
		/// </summary>
		internal virtual void AssignPermutationGroups()
		{
			int groupIdx = 0;
			// set the number of variables in the group
			System.Collections.IEnumerator groups = PermutationGroups.GetEnumerator();
			COptQuestPermutationVariable pVar;
			while (groups.MoveNext())
			{
				COptQuestPermutationGroup group = (COptQuestPermutationGroup) groups.Current;

				System.Int32 numVars = group.GetNumberOfVariables();
				System.Collections.IEnumerator vars = group.getVariables().GetEnumerator();
				while (vars.MoveNext())
				{
					pVar = (COptQuestPermutationVariable) vars.Current;
					// A variable that already has a group index, for example one listed in two
					// user groups, is rejected with error -11300.
					if (pVar.GetGroupIndex() >= 0)
					{
						throw new COptQuestException(-11300);
					}
					pVar.SetGroup(groupIdx, numVars);
				}
				groupIdx++;
			}

			// The flag starts as true, and any non-permutation variable among the non-user
			// variables clears it.
			VariableGroups.SetOnlyPermutationVariables(true);

			// look to see if there any permutation variables in the problem
			System.Collections.Generic.IList<COptQuestVariable> allVars = GetVariablesByType(VariableClassifier.NonUserVariables);
			bool createdGroup = false;
			System.Int32 numVars2 = allVars.Count;
			// the new group holds the permutation variables that are in no user-defined group
			int groupSize = 0;
			foreach (COptQuestVariable var in allVars)
				if (var is COptQuestPermutationVariable && ((COptQuestPermutationVariable) var).GetGroupIndex() < 0)
					groupSize++;
			for (int i = 0; i < numVars2; i++)
			{
				COptQuestVariable var = allVars[i];
				if (var is COptQuestPermutationVariable)
				{
					pVar = (COptQuestPermutationVariable) var;

					// skip it if it is already part of a permutation group
					if (pVar.GetGroupIndex() < 0)
					{
						// create a permutation group if we don't already have one
						if (createdGroup == false)
						{
							createdGroup = true;
							COptQuestPermutationGroup group = new COptQuestPermutationGroup();
							PermutationGroups.Add(group);
						}
						// add the variable to the group
						groupIdx = PermutationGroups.Count - 1;
						PermutationGroups[groupIdx].AddVariable(pVar);

						pVar.SetGroup(groupIdx, groupSize);
					}
				}
				else
				{
					VariableGroups.SetOnlyPermutationVariables(false);
				}
			}
			return ;
		}



		/// <summary> Adds a variable for each Or constraint in the problem.
		/// </summary>
		internal virtual void CreateOrConstraintVariables()
		{
			OrConstraintVariable var;

			System.Collections.IEnumerator cons = GetOrConstraints().GetEnumerator();
			COptQuestOrConstraint orCon;
			while (cons.MoveNext())
			{
				orCon = (COptQuestOrConstraint) cons.Current;

				// exclusive ranges get their own kind of variable
				if ((orCon.GetNumberOfConstraints() == 2) && (orCon.GetConstraintAt(0).isCreatedByExclusiveRange()))
					var = new OrExclusiveVariable();
				else var = new OrConstraintVariable();

				var.SetOrConstraint(orCon);
				var.setID(GetVariableCount());
				variableList.Add(var);
			}
			return ;
		}

		/// <summary> Classifies the constraints and decides which heuristics fit the problem.
		/// </summary>
		internal virtual void ClassifyConstraints()
		{
			// initialize
			hasEqualityConstraint = false;
			// Only these four flags and hasEqualityConstraint are reset. UsePickNHeuristic,
			// UseGreedy and AllowNonEnumeration are only ever set here, so a true value from an
			// earlier call survives.
			UseSelectionHeuristic = false;
			UseTabuHeuristic = false;
			UseResourceMapping = false;

			bool onlySmallBinaries = true;
			bool onlySmallInts = true;
			bool fitsSelectionHeuristic = true;
			bool resourceMappingLess = true;
			bool resourceMappingGreater = true;
			bool containsEnumerationVars = false;
			bool noLinearConstraints = true;

			// get the information about the constraints
			System.Collections.IEnumerator constraints = GetConstraints().GetEnumerator();
			COptQuestConstraint con;
			while (constraints.MoveNext()) {
				con = (COptQuestConstraint) constraints.Current;

				// get the number of positive + 1 coefficients and negative -1 coefficients
				// get the number with a coefficient that is positive and not 1
				// get the number with a negative coefficient that is not -1
				System.Int32 numOnes = 0;
				System.Int32 numOnesNeg = 0;
				System.Int32 numOtherPos = 0;
				System.Int32 numOtherNeg = 0;

				// Classification codes are only written here, never cleared. A constraint that
				// matches no pattern, or a comparison pattern whose RHS is not near 0, keeps
				// whatever classification it had before.
				if (con is COptQuestEQConstraint)
					hasEqualityConstraint = true;

				System.Collections.IEnumerator varIt = con.getTerms().GetEnumerator();
				ConstraintTerm term;
				COptQuestVariable variable;
				while (varIt.MoveNext()) {
					term = ((ConstraintTerm) varIt.Current);
					// get the variable to check its type
					variable = term.getVariable();

					// set the variable as being in a constraint
					variable.setInConstraint(true);
					if (!variable.isZeroOne()) {
						onlySmallBinaries = false;
					}
					if (variable is COptQuestEnumerationVariable) {
						containsEnumerationVars = true;
					}
					if (!variable.isZeroOne() && !variable.isEnumerable()) {
						onlySmallInts = false;
					}


					// determine what type of coefficient it has.  1) +1, 2) -1, 3) positive, 4) negative.
					double coef = term.getCoefficient();
					// A coefficient of exactly zero lands in none of the four counts.
					if (IsNear(coef , 1))
					{
						numOnes++;
					}
					else if (IsNear(coef , (-1)))
					{
						numOnesNeg++;
					}
					else if (coef > 0)
					{
						numOtherPos++;
					}
					else if (coef < 0)
					{
						numOtherNeg++;
					}
				}

				// now, we can determine what type the constraint is.
				if ((numOnes == 1) && (numOnesNeg == 1) && (numOtherPos == 0) && (numOtherNeg == 0))
				{
					// a pairwise comparison constraint, x1 <= x2
					if (IsNear(con.GetRHS() , 0))
					{
						con.setClassification(11);
					}
				}
				else if ((numOnes == 1) && (numOnesNeg >= 1) && (numOtherPos == 0) && (numOtherNeg == 0))
				{
					// another comparison x1 <= x2 + x3
					if (IsNear(con.GetRHS() , 0))
					{
						con.setClassification(12);
					}
				}
				else if ((numOnes >= 1) && (numOnesNeg == 1) && (numOtherPos == 0) && (numOtherNeg == 0))
				{
					// another comparison, x1 + x2 <= x3
					if (IsNear(con.GetRHS() , 0))
					{
						con.setClassification(13);
					}
				}
				else if ((numOnes >= 1) && (numOnesNeg >= 1) && (numOtherPos == 0) && (numOtherNeg == 0))
				{
					// a comparison, x1 + x2 <= x3 + x4
					if (IsNear(con.GetRHS() , 0))
					{
						con.setClassification(14);
					}
				}
				else if (((numOnes > 1) && (numOnesNeg == 0) && (numOtherPos == 0) && (numOtherNeg == 0)))
				{
					// a Multidimensional KP
					if (con is COptQuestEQConstraint)
					{
						con.setClassification(21);
					}
					if (con is COptQuestLEConstraint)
					{
						con.setClassification(22);
					}
					if (con is COptQuestGEConstraint)
					{
						con.setClassification(23);
					}
				}
				else if (((numOnes >= 0) && (numOnesNeg == 0) && (numOtherPos >= 0) && (numOtherNeg == 0)))
				{
					// another KP style
					if (con is COptQuestEQConstraint)
					{
						con.setClassification(33);
					}
					if (con is COptQuestLEConstraint)
					{
						con.setClassification(31);
					}
					if (con is COptQuestGEConstraint)
					{
						con.setClassification(32);
					}
				}

				// which conditions hold for the selection heuristic?
				if ((con.getClassification() != 31) && (con.getClassification() != 22) && (con.getClassification() != 11) && (con.getClassification() != 12))
				{
					fitsSelectionHeuristic = false;
				}
				noLinearConstraints = false;

				// can we do resource mapping
				if (con.getClassification() != 31)
				{
					resourceMappingLess = false;
				}
				if (con.getClassification() != 32)
				{
					resourceMappingGreater = false;
				}
			} // check next constraint


			// now worry about the Or constraints
			System.Collections.IEnumerator ors = GetOrConstraints().GetEnumerator();
			COptQuestOrConstraint orCon;
			bool orConsSatDefs = true;
			while (ors.MoveNext())
			{
				orCon = (COptQuestOrConstraint) ors.Current;

				// Or constraints generated from enumeration variables skip this check. With no Or
				// constraints at all, orConsSatDefs stays true.
				if (!orCon.GetConstraintAt(0).isCreatedByEnumerationVariable()){
					// must have two constraints - the exclusive range.
					if (orCon.GetNumberOfConstraints() != 2)
						orConsSatDefs = false;
					if (orCon.GetConstraintAt(0).isCreatedByExclusiveRange() == false)
						orConsSatDefs = false;
					if (IsNear(orCon.GetConstraintAt(0).GetRHS(), 0) == false)
						orConsSatDefs = false;
					if (IsNear(orCon.GetConstraintAt(1).GetRHS(), 1d) == false) // binary
						orConsSatDefs = false;
				}
			}
			// now, look if user is setting the number of chosen binaries to a constant
			if (((((GetConstraintCount() == 1) && (GetOrConstraintCount() == 0) && onlySmallBinaries))) && linearConstraints[0].getClassification() == 21)
			{
				IsFixedRange = true;
				LowerBound = (System.Int32) linearConstraints[0].GetRHS();
				UpperBound = (System.Int32) linearConstraints[0].GetRHS();
				if (SearchParameters.bMPICKNHEURISTIC == true)
					UsePickNHeuristic = true;
			}
			else if (((orConsSatDefs && onlySmallBinaries)) && fitsSelectionHeuristic && (!HasVariableStrings()))
			{
		        // A single LE constraint over 0-1 variables with +1 coefficients gives the range
		        // 1..RHS. For example, x1 + x2 + x3 <= 2 gives 1..2.
		        if ((GetConstraintCount() == 1) && (GetOrConstraintCount() == 0) && onlySmallBinaries && (linearConstraints[0].getClassification() == 22))
                {
                    IsFixedRange = true;
                    LowerBound = 1;
                    UpperBound = (int)linearConstraints[0].GetRHS();
                }
			    
				if (SearchParameters.bSELECTIONHEURISTIC == true)
					UseSelectionHeuristic = true;
			}
			else if (SearchParameters.bTABUHEURISTIC && orConsSatDefs && onlySmallInts && containsEnumerationVars)
			{
				UseTabuHeuristic = true;
			}
			else if (SearchParameters.bRESOURCEMAPPING && (resourceMappingLess || resourceMappingGreater || noLinearConstraints))
			{
				UseResourceMapping = true;
			}

			// if conditions are good, do a greedy search
			if (SearchParameters.bGREEDY && orConsSatDefs && UseResourceMapping)
			{
				UseGreedy = true;
			}

			if (containsEnumerationVars)
			{
				AllowNonEnumeration = false;
			}


			// check if problem is binary.
			AllBinary = true;
			// Every entry in variableList is tested here, including Or and user-controlled
			// variables.
			for (System.Collections.IEnumerator vars = GetVariables().GetEnumerator(); vars.MoveNext(); )
			{
				COptQuestVariable var = (COptQuestVariable) vars.Current;
				if (!var.isZeroOne())
				{
					AllBinary = false;
				}
			}
		}

		/// <summary> This is called after a round of evaluation solutions to mark each variable
		/// and constraint as being untouched.
		/// </summary>
		internal virtual void ClearChangedFlags()
		{
			int n, i;

			// the variables
			System.Collections.IEnumerator vars = GetVariables().GetEnumerator();
			COptQuestVariable var;
			while (vars.MoveNext()) {
				var = (COptQuestVariable) vars.Current;
				var.setChanged(false);
			}

			// the linear constraints
			System.Collections.IEnumerator constraints = linearConstraints.GetEnumerator();
			COptQuestConstraint con;
			while (constraints.MoveNext()) {
				con = (COptQuestConstraint) constraints.Current;
				con.setChanged(false);
			}

			// the Or constraints
			System.Collections.IEnumerator orIt = orConstraintList.GetEnumerator();
			COptQuestOrConstraint orCon;
			while (orIt.MoveNext()) {
				orCon = (COptQuestOrConstraint) orIt.Current;
				for (n = orCon.GetNumberOfConstraints(), i = 0; i < n; i++)
					orCon.GetConstraintAt(i).setChanged(false);
			}

			// the requirements
			System.Collections.IEnumerator requirements = requirementList.GetEnumerator();
			COptQuestRequirement req;
			while (requirements.MoveNext()) {
				req = (COptQuestRequirement) requirements.Current;
				req.setChanged(false);
			}

			System.Collections.IEnumerator reqOrsIt = orRequirementList.GetEnumerator();
			COptQuestOrRequirement orReq;
			while (reqOrsIt.MoveNext()) {
				orReq = (COptQuestOrRequirement) reqOrsIt.Current;

				for (n = orReq.GetNumberOfRequirements(), i = 0; i < n; i++)
					orReq.GetRequirementAt(i).setChanged(false);
			}

			// the string constraints
			constraints = StringConstraints.GetEnumerator();
			COptQuestStringConstraint str;
			while (constraints.MoveNext()) {
				str = (COptQuestStringConstraint) constraints.Current;
				str.setChanged(false);
			}

			objective.setChanged(false);
			if (objective is COptQuestMultiObjective) {
				COptQuestMultiObjective multi = (COptQuestMultiObjective) objective;
				System.Collections.IEnumerator components2 = multi.objectives.GetEnumerator();
				while (components2.MoveNext()) {
					COptQuestSingleObjective comp = (COptQuestSingleObjective) components2.Current;
					comp.setChanged(false);
				}
			}
		}



		/// <summary> Limits the number of iterations to at most 50.
		/// </summary>
		internal virtual void ClampIterations()
		{
			// This caps the limit at 50 and leaves smaller limits unchanged.
			if (GetIterationLimit() > 50) {
				SetIterationLimit(50);
			}
		}

		/// <summary> This returns the number of iterations that the optimization will use.
		/// </summary>
		/// <returns> the number of iterations.
		/// </returns>
		internal virtual int GetEffectiveIterations()
		{
			// if the user didn't set it, return the default number of solutions
			if (GetIterationLimit() == DefaultMaxIterations)
				return SearchParameters.DEFAULTNUMSOLUTIONS;

			return GetIterationLimit();
		}

		/// <summary> This method returns the number of iterations that the optimization will run for.
		/// </summary>
		/// <returns> 
		/// </returns>
		public virtual int GetIterationLimit()
		{
			return iterationLimit;
		}

		/// <summary> The number of times the optimization will construct a new solution.
		/// </summary>
		/// <param name="numberOfIterations">
		/// </param>
		internal virtual void SetIterationLimit(int numberOfIterations)
		{
			iterationLimit = numberOfIterations;
		}


		/// <summary> Records the iteration and the objective of a feasible solution so
		/// that the objective values associated with the iterations can
		/// be monitored.
		/// </summary>
		/// <param name="sol">
		/// </param>
		internal virtual void RecordSolution(Solution sol)
		{
			// only record feasible solutions
			if (sol.isFeasible())
			{
				// Only feasible solutions are recorded, so GetObjectiveAtIteration reflects
				// feasible objectives only.
				solutionRecords.Add(new SearchEngine.SolutionRecord(this, sol.getIteration(), sol.getObjectiveValue()));
			}
		}
		private void PrintSolutionRecords(Solution sol)
		{
			System.Console.Out.WriteLine("Checking sol " + sol.getIteration() + " objValue = " + sol.getObjectiveValue());
			System.Console.Out.WriteLine("OrderBestSolutions:");
			for (System.Collections.IEnumerator bests = solutionRecords.GetEnumerator(); bests.MoveNext(); )
			{
				SearchEngine.SolutionRecord best = (SearchEngine.SolutionRecord) bests.Current;
				System.Console.Out.WriteLine("    Iteration " + best.Iteration + " objValue = " + best.ObjectiveValue);
			}
		}

		/// <summary> Returns the objective value of the last recorded solution
		/// that has an iteration value &lt;= the given compareIteration.
		/// </summary>
		/// <param name="compareIteration">
		/// </param>
		/// <returns> 
		/// </returns>
		internal virtual double GetObjectiveAtIteration(int compareIteration)
		{
			double scoreByIteration = System.Double.NaN;

			// Stop when we get past the given iteration number to compare.
			for (System.Collections.IEnumerator records = solutionRecords.GetEnumerator(); records.MoveNext(); )
			{
				// This relies on records being stored in ascending iteration order. With records
				// (3, 10) and (7, 8), comparing against 5 returns 10 and comparing against 2
				// returns NaN.
				SearchEngine.SolutionRecord record = (SearchEngine.SolutionRecord) records.Current;
				if (record.GetIteration() > compareIteration)
					break; // stop searching this list

				// record the objective for this iteration
				scoreByIteration = record.GetObjectiveValue();
			}
			return scoreByIteration;
		}


		internal virtual void ResetSearch(bool resetSolutions)
		{
			IsEnumerationComplete = false;
			IsSearchAlgorithmFinished = false;
			CachedCombinationCount = - 1;

            IsRefreshed = false;
            SolvedByLinearProgram = false;

			searchAlgorithm.ResetSearchFlags();

			if (resetSolutions)
			{
				// Trim(0) empties both pools. The pool held by the search algorithm is restarted
				// separately.
				suggestedSolutions.Trim(0);
				unevaluatedSolutions.Trim(0);
				searchAlgorithm.RestartPool();
			}
		}

		internal virtual void ResetPools()
		{
			RemoveTemporaryConstraints();

			// to erase old solutions
			suggestedSolutions.Trim(0);
			unevaluatedSolutions.Trim(0);

			searchAlgorithm.OnFinish();
		}

		/// <summary> Converts the exclusive ranges of the variables into Or constraints of the form
		/// [variable] &lt;= [lower bound] or [variable] &gt;= [upper bound].
		/// </summary>
		internal virtual void AddExclusiveRangeConstraints()
		{
				int num, i;
				COptQuestLEConstraint lc;
				COptQuestGEConstraint gc;
				COptQuestOrConstraint orCon;

				// no linear constraints, no search for the ExclusiveRanges in variables
				if (GetConstraintCount() == 0)
				{
						return;
				}
				System.Collections.IEnumerator variables = GetVariables().GetEnumerator();
				COptQuestVariable var;
				while (variables.MoveNext())
				{
						bool variableIsEnum;

						var = (COptQuestVariable) variables.Current;
						num = var.GetNumberOfExclusiveRanges();

						// if there are ranges, convert them to [variable] <= [lower bound] or [variable] >= [upper bound].
						if (num > 0)
						{
								variableIsEnum = (var is COptQuestEnumerationVariable);
								// Each excluded range (lo, hi) becomes "x <= lo or x >= hi", so x
								// = (lo + hi) / 2 satisfies neither member.
								for (i = 0; i < num; i++)
								{
										orCon = new COptQuestOrConstraint(var.GetName());
										lc = new COptQuestLEConstraint(var.GetExclusiveLowerBoundAt(i));
										lc.AddVariable(var, 1);
										lc.setCreatedByExclusiveRange(true, variableIsEnum);
										orCon.AddConstraint(lc);
										gc = new COptQuestGEConstraint(var.GetExclusiveUpperBoundAt(i));
										gc.AddVariable(var, 1);
										gc.setCreatedByExclusiveRange(true, variableIsEnum);
										orCon.AddConstraint(gc);
										orConstraintList.Add(orCon);
								}
						}
				}
		}

		/// <summary> This method is for adding the String Constraints to the problem structure.
		/// </summary>
		internal virtual void ProcessStringConstraints()
		{
			if (StringConstraints.Count == 0)
			{
				return ;
			}

			System.Collections.IEnumerator constraints = StringConstraints.GetEnumerator();
			COptQuestStringConstraint con;
			while (constraints.MoveNext())
			{
				con = (COptQuestStringConstraint) constraints.Current;
				ProcessStringConstraint(con);
			}
			return ;
		}

		/// <summary> This method is for adding a String Constraint to the problem structure.
		/// </summary>
		internal virtual void ProcessStringConstraint(COptQuestStringConstraint stringCon)
		{
			stringCon.buildConstraintsAndRequirements();

			// checking to see if there were any constraints stored in the equation
			if (stringCon.getNumberOfConstraints() > 0)
			{
				// For an Or of clauses, only the Or is registered. Its member constraints are not
				// added to the linear list.
				if (stringCon.IsOrClauses())
				{
					orConstraintList.Add(stringCon.getOrConstraint());
				}
				else
				{
					COptQuestConstraint cnstr;
					System.Int32 max = stringCon.getNumberOfConstraints();
					for (int i = 0; i < max; i++)
					{
						cnstr = stringCon.getConstraintAt(i);
						AddConstraint(cnstr);
					}
				}
			}
			// checking to see if there were any requirements stored
			else if (stringCon.getNumberOfRequirements() > 0)
			{
				// An Or of requirements is registered as a whole, and its member requirements are
				// also added individually below.
				if (stringCon.IsOrClauses())
				{
					orRequirementList.Add(stringCon.getOrRequirement());
				}

				COptQuestRequirement req;
				System.Int32 max = stringCon.getNumberOfRequirements();
				for (int i = 0; i < max; i++)
				{
					req = stringCon.getRequirementAt(i);
					if (stringCon.HasUserVariables())
					{
						req.setUserVariables(true);
					}

					requirementList.Add(req);
					// The ID equals the requirement's index in requirementList, the same rule
					// AddRequirement follows.
					req.setID(requirementList.Count - 1);
				}
			}

			return ;
		}



		internal virtual void ComputeBucketStatistics()
		{
			if (elitePool == null)
				return;

			elitePool.ComputeBucketStatistics();
		}

		/// <summary> This method updates the current best solution and the worst feasible solution.
		/// </summary>
		/// <returns> true if the current best solution was updated.
		/// </returns>
		internal virtual System.Boolean TryAcceptSolution(Solution newSolution)
		{
			bool updateCurrent;

			// When currentBest is null the new solution is always accepted. Ties keep the existing
			// best, because IsBetter returns false on equal objectives.
			updateCurrent = IsBetter(newSolution, currentBest);
			if (updateCurrent)
			{
				SetCurrentBest(newSolution);
			}

			// This is true when worstFeasible is null or is better than the new solution.
			// SetWorstFeasible then ignores infeasible candidates.
			if (IsBetter(worstFeasible, newSolution))
				SetWorstFeasible(newSolution);

			return updateCurrent;
		}

		/// <summary> This handles the comparison of two given solutions.
		/// </summary>
		/// <returns> true if the first solution should be preferred.
		/// </returns>
		internal virtual System.Boolean IsBetter(Solution sol1, Solution sol2)
		{
			// if the first is null, it is the first solution - return it always
			if (sol1 == null)
				return true;

			if (sol2 == null)
				return true;

			// check to see if the second one is feasible
			bool sol2_feasible = sol2.isFeasible();

			// check to see if the first one is feasible
			bool sol1_feasible = sol1.isFeasible();

			// now, determine which one to mark as current
			if ((sol2_feasible == false) && (sol1_feasible == true))
			{
				return true;
			}
			else if ((sol2_feasible == true) && (sol1_feasible == false))
			{
				return false;
			}
			else if ((sol2_feasible == true) && (sol1_feasible == true))
			{
				// both feasible, compare the objectives
				if (objective.IsMinimize())
				{
					if (sol1.getObjectiveValue() < sol2.getObjectiveValue())
						return true;
				}
				else
				{
					if (sol1.getObjectiveValue() > sol2.getObjectiveValue())
						return true;
				}

				return false;
			}
			else if ((sol2_feasible == false) && (sol1_feasible == false))
			{
				// When the index is in use, two infeasible solutions are ranked by infeasibility
				// alone, lower first, whatever the objective direction.
				if (useInfeasibilityIndex)
				{
					// infeasibility index is ALWAYS minimized.
					if (sol1.getInfeasibilityIndex() < sol2.getInfeasibilityIndex())
						return true;
					return false;
				}

				if (objective.IsMinimize())
				{
					if (sol1.getObjectiveValue() < sol2.getObjectiveValue())
						return true;
				}
				else
				{
					if (sol1.getObjectiveValue() > sol2.getObjectiveValue())
						return true;
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		/// <summary> Sets the current best solution to the given solution.</summary>
		/// <param name="sol">
		/// </param>
		internal virtual void SetCurrentBest(Solution sol)
		{
			currentBest = sol;

			// With variable string constraints, every new best is also written to the archive.
			if (HasVariableStrings())
			{
				RecordCurrentBest();
			}
		}

		/// <returns> the best solution of the elite pool
		/// </returns>
		public virtual Solution GetEliteBest()
		{
			return elitePool.GetBest();
		}

		/// <summary> Returns the objective that the user is attempting to optimize for.  Can be
		/// single or multi-objective.
		/// </summary>
		/// <returns> the objective being optimized.
		/// </returns>
		public virtual COptQuestObjective GetObjective()
		{
			return objective;
		}
		internal virtual void SetObjective(COptQuestObjective obj)
		{
			objective = obj;
		}

		/// <summary>
		/// Sets the worst feasible solution, if the solution is feasible.
		/// </summary>
		internal virtual void SetWorstFeasible(Solution sol)
		{
			if (sol != null && sol.isFeasible())
				worstFeasible = sol;
		}

		internal virtual Solution GetWorstFeasible()
		{
			return worstFeasible;
		}

		internal virtual void ArchiveSolution(Solution sol)
		{
			if (Archive != null)
				Archive.UpdateEntries(sol);
		}


		/// <summary> gets the problem back to a pre-sampling state</summary>
		internal virtual void Reset()
		{
			ResetSearch(false);

			// Passing false skips the feasibility test, so a reset never throws -1201.
			CheckBounds(false);
		}
		private void CheckBounds(bool bFirstCheck)
		{
			NetlipBoundTightener boundTightener = new NetlipBoundTightener(this, "tempMapper");
			boundTightener.Initialize();
			if (bFirstCheck && ((boundTightener.IsConstraintFeasible() == false)))
			{
				terminationReason = 12;
				throw new COptQuestException(-1201);
			}

			// Bound tightening runs unless the problem is linear with StopOnSuccessfulMILP set.
			// Variable string constraints force it regardless.
			if (RequiresBoundTightening() || HasVariableStrings())
			{
				boundTightener.TightenBounds();
			}

			boundTightener = null;
		}

		private void PrintLargeProblemInfo()
		{
			if (!IsLargeProblem())
				return;

			System.Console.WriteLine("");
			System.Console.WriteLine("isLargeProblem()");

			System.Console.WriteLine("     num variables = " + GetVariableCount());
			System.Console.WriteLine("     num constraints = " + GetConstraintCount());

			System.Console.WriteLine("");
		}

		public virtual bool IsLargeProblem()
		{
			// A negative threshold disables that test. The product test uses int multiplication of
			// the variable and constraint counts.
			if (VariableThreshold >= 0 && VariableThreshold < GetVariableCount())
				return true;
			if (ConstraintThreshold >= 0 && ConstraintThreshold < GetConstraintCount())
				return true;
			if (ProductThreshold >= 0 && ProductThreshold < (GetVariableCount() * GetConstraintCount()))
				return true;

			return false;
		}


		/// <summary>
		/// </summary>
		/// <returns> True if the type of the objective is SingleObjective.
		/// </returns>
		internal virtual bool IsSingleObjective()
		{
			return objective is COptQuestSingleObjective;
		}


		/// <summary>
		/// Returns true iff the objective is a Pareto Frontier, false otherwise.
		/// </summary>
		/// <returns> True if the objective is a pareto frontier.
		/// </returns>
		internal virtual bool IsFrontierMultiObjective()
		{
			return objective is COptQuestFrontierMultiObjective;
		}

		internal virtual bool IsLargeParallel()
		{
			return solutionManager.IsLargeParallel();
		}

		internal virtual SearchAlgorithm GetSearchAlgorithm()
		{
			return searchAlgorithm;
		}

		internal virtual bool HasSearchAlgorithm()
		{
			return searchAlgorithm != null;
		}

		internal virtual void SetSearchAlgorithm(SearchAlgorithm factory)
		{
			searchAlgorithm = factory;
		}

		/// <summary> returns if there are some requirements without user-controlled variables</summary>
		/// <returns> 
		/// </returns>
		public virtual bool HasNonUserRequirements()
		{
			System.Collections.IEnumerator reqs = GetRequirements().GetEnumerator();
			COptQuestRequirement req;

			while (reqs.MoveNext())
			{
				req = (COptQuestRequirement) reqs.Current;

				if (req.hasUserVariables() == false)
					return true;
			}

			return false;
		}

		internal virtual bool IsSemaphoreActive()
		{
			return gate != null;
		}
		internal virtual bool TryAcquireGate()
		{
			// Wait(0) returns immediately instead of blocking. With no gate, acquisition always
			// succeeds. A true result must be paired with exactly one ReleaseGate, because
			// SemaphoreSlim.Release throws when the count is already at capacity.
			return (gate == null || gate.Wait(0));
		}
		internal virtual void ReleaseGate()
		{
			if (gate != null) gate.Release();
		}
		internal virtual bool IsGateAvailable()
		{
			// This is true only when no permit is taken, meaning the count equals the capacity.
			// That is not the same as "at least one free" unless the capacity is 1.
			return (gate == null || !(gate.CurrentCount < gateCapacity));
		}

		public virtual bool IsStopRequested()
		{
			return stopRequested || pauseRequested;
		}
		public virtual bool IsStopFlagSet()
		{
			return stopRequested;
		}
		public virtual void RequestStop()
		{
			stopRequested = true;
		}
		public virtual bool IsPauseFlagSet()
		{
			return pauseRequested;
		}
		public virtual void RequestPause()
		{
			pauseRequested = true;
		}
		internal virtual void ResetFlags()
		{
			terminating = false;
			stopRequested = false;
			pauseRequested = false;
		}

		public virtual bool IsTerminating()
		{
			return terminating;
		}
		public virtual void SetTerminating()
		{
			terminating = true;
		}

		/// <summary> Sets the default value of the replication statistic for user-controlled
		/// variables, requirements and objectives that have not yet been set.
		/// </summary>
		internal virtual void ReplicateStatistics()
		{
			// Validation runs first, so a conflicting statistic throws -15009 before any defaults
			// are applied.
			ValidateUserVariables();

			System.Collections.IEnumerator varIt = GetVariablesByType(VariableClassifier.UserControlledVariables).GetEnumerator();

			COptQuestUserControlledVariable var;
			while (varIt.MoveNext())
			{
				var = (COptQuestUserControlledVariable) varIt.Current;
				// A statistic of 0 is treated as not set. Such a variable gets statistic 1 only
				// when no string objective with a replication statistic references it by name.
				if (var.getStatistic().GetStatistic() == 0)
				{
					if (IsUnreferencedByObjectives(var))
						var.SetReplicationStatistic(1, 0.0);
				}
			}

			// requirements that come from string constraints are skipped
			System.Collections.Generic.List<COptQuestRequirement> textReqs = new System.Collections.Generic.List<COptQuestRequirement>();
			System.Collections.IEnumerator constraints = StringConstraints.GetEnumerator();
			COptQuestStringConstraint con;
			while (constraints.MoveNext())
			{
				con = (COptQuestStringConstraint) constraints.Current;
				// Requirements produced by string constraints are collected so that the loop below
				// leaves their statistics alone.
				textReqs.AddRange((System.Collections.Generic.IEnumerable<COptQuestRequirement>) con.getRequirements());
			}

			System.Collections.IEnumerator requirements = requirementList.GetEnumerator();
			COptQuestRequirement req;
			while (requirements.MoveNext())
			{
				req = (COptQuestRequirement)requirements.Current;
				if (textReqs.Contains(req))
				{
					continue; // was dealt with in the string constraint code
				}

				if (req.getStatistic().GetStatistic() == 0)
				{
					req.SetReplicationStatistic(1, 0.0);
				}
			}

			// user-controlled objectives
			System.Collections.IEnumerator userObjs = GetUserControlledObjectives().GetEnumerator();
			COptQuestUserControlledObjective userObj;
			while (userObjs.MoveNext())
			{
				userObj = (COptQuestUserControlledObjective) userObjs.Current;
				if (userObj.getStatistic().GetStatistic() == 0)
				{
					userObj.SetReplicationStatistic(1, 0.0);
				}
			}
		}

		/// <summary> Helper method, used only internally</summary>
		/// <returns> false if the variable is used by a string objective that has a replication statistic</returns>
		private bool IsUnreferencedByObjectives(COptQuestUserControlledVariable userVar)
		{
			System.Collections.IEnumerator en = stringObjectiveList.GetEnumerator();
			COptQuestStringObjective stringObj;
			while (en.MoveNext())
			{
				stringObj = (COptQuestStringObjective) en.Current;
				if (stringObj.GetReplicationStatistic() != 0)
				{
					if (GetVariableNames(stringObj).Contains(userVar.GetName()))
						return false;
				}
			}
			return true;
		}

		/// <summary> Returns the names used in the equation of the string objective, without brackets.</summary>
		internal virtual System.Collections.Generic.ISet<string> GetVariableNames(COptQuestStringObjective stringObj)
		{
			EquationParser2 e = new EquationParser2(this);
			System.Collections.Generic.List<string> list = e.ParseNames(stringObj.GetEquation());
			System.Collections.Generic.ISet<string> retSet = new System.Collections.Generic.HashSet<string>();
			System.String textPiece;

			foreach (string textPieceTmp in list)
			{
				textPiece = textPieceTmp;
				// Every bracket in a name is removed, not only a leading or trailing one.
				textPiece = textPiece.Replace("[", "");
				textPiece = textPiece.Replace("]", "");
				retSet.Add(textPiece);
			}
			return retSet;
		}

		internal virtual System.Collections.Generic.IList<COptQuestSingleObjective> GetSingleObjectives()
		{
			return singleObjectiveList;
		}

		private System.Collections.Generic.IList<COptQuestUserControlledObjective> GetUserControlledObjectives()
		{
			System.Collections.Generic.IList<COptQuestUserControlledObjective> retVal = new System.Collections.Generic.List<COptQuestUserControlledObjective>();
			if (objective is COptQuestUserControlledObjective)
			{
				retVal.Add((COptQuestUserControlledObjective) objective);
			}
			else if (objective is COptQuestMultiObjective)
			{
				System.Collections.IEnumerator componentIt = ((COptQuestMultiObjective) objective).objectives.GetEnumerator();
				COptQuestSingleObjective comp;
				while (componentIt.MoveNext())
				{
					comp = (COptQuestSingleObjective) componentIt.Current;
					if (comp is COptQuestUserControlledObjective)
					{
						retVal.Add((COptQuestUserControlledObjective) comp);
					}
				}
			}

			return retVal;
		}

		/// <summary> Helper method for ReplicateStatistics()</summary>
		private void ValidateUserVariables()
		{
			// user-controlled variables used in string objectives must not have a replication statistic
			System.Collections.IEnumerator varIt = GetVariablesByType(VariableClassifier.UserControlledVariables).GetEnumerator();
			COptQuestVariable var;
			while (varIt.MoveNext())
			{
				var = (COptQuestVariable) varIt.Current;

				System.Collections.IEnumerator stringObjsIt = stringObjectiveList.GetEnumerator();
				COptQuestStringObjective obj;
				while (stringObjsIt.MoveNext())
				{
					obj = (COptQuestStringObjective) stringObjsIt.Current;
					if (obj.getStatistic().GetStatistic() != 0)
					{
						// The cast holds because the list contains only user-controlled variables.
						if ((GetVariableNames(obj).Contains(var.GetName()) && (((COptQuestUserControlledVariable) var).GetReplicationStatistic() != 0)))
						{
							throw new COptQuestException(-15009);
						}
					}
				}
			}
		}

		/// <summary> Returns the simple objectives in this problem, if any.
		/// List may be empty, never null.
		/// </summary>
		internal virtual System.Collections.Generic.IList<COptQuestSingleObjective> GetActiveObjectives()
		{
			System.Collections.Generic.IList<COptQuestSingleObjective> retVal = new System.Collections.Generic.List<COptQuestSingleObjective>();
			if (objective is COptQuestSingleObjective)
			{
				COptQuestSingleObjective so = (COptQuestSingleObjective) objective;
				// Only objectives with a replication confidence are returned.
				if (so.getReplicationConfidence() != null)
				{
					retVal.Add(so);
				}
			}
			else if (objective is COptQuestMultiObjective)
			{
				System.Collections.IEnumerator componentIt = ((COptQuestMultiObjective) objective).objectives.GetEnumerator();
				while (componentIt.MoveNext())
				{
					COptQuestSingleObjective comp = (COptQuestSingleObjective) componentIt.Current;

					if (comp.getReplicationConfidence() != null)
					{
						retVal.Add(comp);
					}
				}
			}
			return retVal;
		}

		public virtual int GetTerminationReason()
		{
			return terminationReason;
		}

		public virtual void SetTerminationReason(System.Int32 termReason)
		{
			// Only a reason of 0 or 1 can be replaced. After any other reason is stored, it stays
			// until ClearTerminationReason runs. For example, setting 5 and then 7 leaves 5.
			if (terminationReason == 0 || terminationReason == 1)
			{
				terminationReason = termReason;
			}
		}

		public virtual void ClearTerminationReason()
		{
			terminationReason = 0;
		}


		/// <summary>
		/// Trims the prefix before "COptQuest" from the class name
		/// </summary>
		/// <param name="className">Full class name</param>
		/// <returns>Truncated class name</returns>
		internal static System.String StripPrefix(System.String className)
		{
			// The comparison is ordinal and uses the first occurrence. A name without the marker
			// is returned unchanged.
			int optQuest = className.IndexOf("COptQuest", System.StringComparison.Ordinal);
			if (optQuest >= 0)
			{
				return className.Substring(optQuest);
			}
			else
			{
				return className;
			}
		}

		/// <returns> the completion order
		/// </returns>
		internal virtual int GetCompletionOrder()
		{
			return completionOrder;
		}

		/// <summary> Set the overall completion order.
		/// </summary>
		/// <param name="completionOrder">
		/// </param>
		internal virtual void SetCompletionOrder(System.Int32 completionOrder)
		{
			this.completionOrder = completionOrder;
		}

		/// <summary> Increments and returns the completion counter.
		/// </summary>
		/// <returns> the incremented completion order
		/// </returns>
		internal virtual int NextCompletionOrder()
		{
			// This increments before returning, so starting from 0 the first call returns 1.
			return completionOrder = completionOrder + 1;
		}

		/// <summary>Gets the id assigned to this optimization run.</summary>
		/// <returns></returns>
		public virtual int GetLicenseId ()
		{
			return licenseId;
		}
		/// <summary>Sets the id assigned to this optimization run.</summary>
		/// <param name="licenseID"></param>
		public virtual void SetLicenseId(System.Int32 licenseID)
		{
			licenseId = licenseID;
		}

		/// <summary>
		/// The record is immutable once created. Its iteration and objective are fixed at
		/// construction.
		/// </summary>
		private class SolutionRecord
		{
			private readonly SearchEngine owner;
			internal readonly int Iteration;
			internal readonly double ObjectiveValue;

			internal SolutionRecord(SearchEngine outerInstance, int iteration, double objective)
			{
				owner = outerInstance;
				Iteration = iteration;
				ObjectiveValue = objective;
			}

			internal virtual int GetIteration()
			{
				return Iteration;
			}

			internal virtual double GetObjectiveValue()
			{
				return ObjectiveValue;
			}
		}

		internal enum SearchModeKind : int
		{
			Standard = 0,
			NonlinearRepair = 1,
			KrigingSubSearch = 2
		}
	}
}
