/*
 * Base class for search strategies. It owns the state a search carries across iterations: the
 * reference set, the full history list, the objective and variable precision tolerances, a random
 * source and data for each technique. It turns each evaluated solution into updates of that state.
 * ProcessSolution is the entry point: under a lock it logs the solution, records statistics,
 * updates the reference set and history, and then tracks stagnation against the best. When
 * stagnation passes a limit derived from the iteration budget, the tolerances shrink tenfold. Once
 * they reach their ending values, a cool-down resets them and counts a stop cycle, which
 * HasReachedAutoStop compares with the configured maximum. Subclasses supply OnBegin and override
 * the empty hooks.
 */
using System;

namespace Optimization
{
    // Abstract class for algorithm managers
    internal abstract class SearchAlgorithm {
        protected internal SearchEngine definition;
        protected internal ReferenceSetManager solutionPool;
        protected internal double objectivePrecision;
        protected internal double variablePrecision;
        protected internal bool isPaused;
        protected internal com.qualavan.optquest.COptQuestSearchParameters searchParameters;
        protected internal VariableClassifier variables;
        internal SelectionRepairState searchState;
        internal EnumerationState enumerationState;
        internal RandomGenerator randomSource;
        internal PopulationData populationData;
        internal RegressionState regressionState;
        internal KrigingData krigingData;
        internal KrigingData secondaryLimit;
        protected internal bool isConverged;
        protected internal bool isSeeded;
        protected internal bool isEnumerating;
        /// <summary>
        /// Counts ReducePrecision calls made after a tolerance has reached its ending value; three
        /// such calls form the cool-down, and the fourth triggers the reset.
        /// </summary>
        protected internal int precisionStep;
        /// <summary>
        /// Placeholder only; Initialize overwrites it with the limit computed from the iteration
        /// budget and variable count.
        /// </summary>
        protected internal int stagnationLimit = -1;
        /// <summary>
        /// Consecutive comparisons without enough improvement over the best; cleared on improvement
        /// and after it triggers ReducePrecision.
        /// </summary>
        private int stagnationCount;
        /// <summary>
        /// Full precision resets counted in single-objective runs; compared with AUTOSTOPCYCLES and
        /// cleared only by ResetStopCycles.
        /// </summary>
        private int stopCycles;
        internal SolutionList historyPool;
        /// <summary>
        /// Caches AreAllVariablesValid so the variable scan runs once; allVariablesValid holds the
        /// cached answer.
        /// </summary>
        private bool validityChecked;
        private bool allVariablesValid;
        protected internal abstract void OnBegin();
        /// <summary>
        /// Without a licence argument, a fixed default value is passed through to both kriging data
        /// holders.
        /// </summary>
        protected internal SearchAlgorithm(SearchEngine optQuestDef) {
            Initialize(optQuestDef, 999999999);
        }
        protected internal SearchAlgorithm(SearchEngine optQuestDef, int optQuestLicense) {
            Initialize(optQuestDef, optQuestLicense);
        }
        /// <summary>
        /// Order matters here. variables must be assigned before AreAllVariablesValid scans them,
        /// and that scan must finish before enumerationState copies its answer into IsEnabled. The
        /// tolerances start at the same configured values that ResetPrecision restores.
        /// </summary>
        private void Initialize(SearchEngine def, int optQuestLicense) {
            definition = def;
            searchParameters = def.SearchParameters;

            objectivePrecision = searchParameters.STARTING_OBJECTIVE_PRECISION;
            variablePrecision = searchParameters.STARTING_VARIABLE_PRECISION;

            variables = def.VariableGroups;
            ComputeStagnationLimit(def.GetEffectiveIterations(), def.GetVariableCount());
            AreAllVariablesValid();

            historyPool = new SolutionList();
            solutionPool = new ReferenceSetManager(definition);

            searchState = new SelectionRepairState();
            enumerationState = new EnumerationState();
            enumerationState.IsEnabled = allVariablesValid;
            randomSource = new RandomGenerator();
            populationData = new PopulationData(randomSource);
            regressionState = new RegressionState();
            krigingData = new KrigingData(optQuestLicense);
            secondaryLimit = new KrigingData(optQuestLicense);
        }
        internal virtual SolutionList GetHistoryPool () {
            return historyPool;
        }
        internal virtual ReferenceSetManager GetSolutionPool () {
            return solutionPool;
        }

        protected internal virtual void ResetPrecision ()
        {
            objectivePrecision = searchParameters.STARTING_OBJECTIVE_PRECISION;
            variablePrecision = searchParameters.STARTING_VARIABLE_PRECISION;
        }

        /// <summary>
        /// Clearing IsInitialized and dropping Indices makes the next enumeration start from the
        /// beginning. The null check guards against enumerationState not existing yet.
        /// </summary>
        protected internal virtual void ResetSearchFlags ()
        {
            isEnumerating = false;
            isSeeded = false;
            if (enumerationState != null)
            {
                enumerationState.IsInitialized = false;
                enumerationState.Indices = null;
            }
        }

        /// <summary>
        /// The first call scans the non-user variables and caches the result; later calls return
        /// the cache even if the variables change. With no non-user variables the answer is true,
        /// so enumeration stays enabled.
        /// </summary>
        protected internal virtual bool AreAllVariablesValid ()
        {
            if (validityChecked)
            {
                return allVariablesValid;
            }

            validityChecked = true;
            foreach (com.qualavan.optquest.COptQuestVariable var in variables.GetVariables(VariableClassifier.NonUserVariables))
            {
                if (!var.isEnumerable())
                {
                    return (allVariablesValid = false);
                }
            }
            return (allVariablesValid = true);
        }

        /// <summary>
        /// Uses integer division before the cube root. Example with 1000 iterations and 5
        /// variables: the limit starts at 500; 5 is below the cube root of 500 (about 7.94), so the
        /// limit becomes 125; 125 is not below 1000/20 = 50, so it stays. With 20 variables the
        /// limit stays 500. With 3 variables the limit becomes 27, which is raised to the floor of
        /// 50.
        /// </summary>
        private void ComputeStagnationLimit (int numIterations, int numberOfVariables)
        {
            stagnationLimit = (numIterations / 2);
            if (numberOfVariables < Math.Pow(numIterations / 2, 1.00 / 3))
            {
                stagnationLimit = (int)Math.Pow(numberOfVariables, 3);
            }

            if (stagnationLimit < (numIterations / 20))
            {
                stagnationLimit = (numIterations / 20);
            }
        }

        protected internal virtual void OnStart ()
        {
            return;
        }

        protected internal virtual void OnInfeasibleSolution (Solution sol)
        {
            return;
        }

        protected internal virtual bool IsFinished ()
        {
            return false;
        }

        protected internal virtual bool IsStalled ()
        {
            return false;
        }

        protected internal virtual void OnIterate ()
        {
            return;
        }

        /// <summary>
        /// Passes zero as the count to leave, while RestartPool leaves one and the other overload
        /// takes the count from the caller.
        /// </summary>
        protected internal virtual void TrimPool ()
        {
            solutionPool.TrimReferenceSet(0);
        }

        protected internal void TrimPool (int leaveCount)
        {
            solutionPool.TrimReferenceSet(leaveCount);
        }

        protected internal virtual void OnFinish ()
        {
            return;
        }

        /// <summary>
        /// Clears the pause flag and trims the reference set, leaving one entry.
        /// </summary>
        protected internal void RestartPool()
        {
            isPaused = false;

            solutionPool.TrimReferenceSet(1);
        }

        protected internal virtual void AddToPool (Solution sol)
        {
            solutionPool.Update(sol);
        }

        /// <summary>
        /// Becomes true once stopCycles reaches AUTOSTOPCYCLES; stopCycles only grows through
        /// IncrementStopCycles, which ReducePrecision calls after each full reset in
        /// single-objective runs.
        /// </summary>
        protected internal bool HasReachedAutoStop()
        {
            return (stopCycles >= searchParameters.AUTOSTOPCYCLES);
        }

        internal virtual void IncrementStopCycles()
        {
            stopCycles++;
        }

        protected internal void ResetStopCycles()
        {
            stopCycles = 0;
        }

        /// <summary>
        /// The best is captured before TrimPool because trimming to zero drops it. It is re-added
        /// through the virtual AddToPool so subclass overrides still apply. An empty pool leaves
        /// nothing to re-add.
        /// </summary>
        protected internal void ResetPoolKeepingBest ()
        {
            if (solutionPool == null)
            {
                return;
            }

            Solution currentBest = solutionPool.GetBestSolution();
            TrimPool();
            if (currentBest == null)
            {
                return;
            }

            AddToPool(currentBest);
        }

        /// <summary>
        /// Four cases. With no best there is nothing to compare. s being the best itself clears the
        /// count. Equal feasibility defers to the objective comparison. A feasible s against an
        /// infeasible best clears the count, and the reverse increments it.
        /// </summary>
        protected internal void UpdateStagnation (Solution s)
        {
            if (solutionPool.GetBestSolution() == null)
            {
                return;
            }

            // Reference equality, so this fires when the preceding reference-set Update left s
            // itself as the best.
            if (s == solutionPool.GetBestSolution())
            {
                stagnationCount = 0;
                return;
            }

            bool solIsFeasible = s.isFeasible();
            bool bestIsFeasible = solutionPool.GetBestSolution().isFeasible();
            if (solIsFeasible == bestIsFeasible)
            {
                CompareWithBest(s);
            }
            else if (solIsFeasible && !bestIsFeasible)
            {
                stagnationCount = 0;
            }
            else if (!solIsFeasible & bestIsFeasible)
            {
                // This branch only increments; the limit check lives in CompareWithBest and runs
                // on the next same-feasibility comparison.
                stagnationCount++;
            }
        }

        /// <summary>
        /// An improvement must beat the best by more than objectivePrecision times the reference
        /// set's objective range. Minimizing example: best 100, range 50 and precision 0.01 give a
        /// margin of 0.5. Then 99.6 + 0.5 = 100.1 is not below 100, so the count grows, while 99.4
        /// gives 99.9 and clears it.
        /// </summary>
        private void CompareWithBest (Solution s)
        {
            if (definition.GetObjective().IsMinimize())
            {
                if (((s.getObjectiveValue()) + (objectivePrecision * solutionPool.GetObjectiveRange())) < solutionPool.GetBestSolution().getObjectiveValue())
                {
                    stagnationCount = 0;
                }
                else
                {                
                    stagnationCount++;
                }
            }
            else
            {
                if (s.getObjectiveValue() > ((solutionPool.GetBestSolution().getObjectiveValue()) + (objectivePrecision * solutionPool.GetObjectiveRange())))
                {
                    stagnationCount = 0;
                }
                else
                {                
                    stagnationCount++;
                }
            }

            // Strictly greater, so limit + 1 non-improving comparisons in a row are needed before
            // the tolerances shrink.
            if (stagnationCount > stagnationLimit)
            {
                ReducePrecision();
                stagnationCount = 0;
            }
        }

        /// <summary>
        /// While both tolerances are above their ending values, each call divides those still above
        /// by 10. Once either one is at or below its end, calls only advance precisionStep through
        /// 1, 2 and 3, and the next call restores the starting values. Example: start 0.1 and end
        /// 0.001 give 0.01, then about 0.001, then three cool-down calls, and the reset on the
        /// sixth call.
        /// </summary>
        protected internal void ReducePrecision ()
        {
            if ((variablePrecision <= searchParameters.ENDING_VARIABLE_PRECISION) || (objectivePrecision <= searchParameters.ENDING_OBJECTIVE_PRECISION))
            {
                // Have a cool down period before resetting
                if (precisionStep >= 3)
                {
                    // Reset the values to original and restart
                    variablePrecision = searchParameters.STARTING_VARIABLE_PRECISION;
                    objectivePrecision = searchParameters.STARTING_OBJECTIVE_PRECISION;
                    precisionStep = 0;
                    if (definition.IsSingleObjective())
                    {
                        IncrementStopCycles();
                    }
                }
                else
                {
                    precisionStep++;
                }
            }
            else
            {
                if (variablePrecision > searchParameters.ENDING_VARIABLE_PRECISION)
                {
                    variablePrecision = (variablePrecision / 10);
                }

                if (objectivePrecision > searchParameters.ENDING_OBJECTIVE_PRECISION)
                {
                    objectivePrecision = (objectivePrecision / 10);
                }
            }
        }

        internal virtual void ProcessSolution (Solution sol)
        {
        // Locking on this instance serialises concurrent reports, so updates to the pool, history
        // and stagnation state from different threads do not interleave.
        lock (this) {  // mutex
            if (definition.SolutionLogger != null)
            {
                if (sol.isRejected())
                {
                    // A rejected solution is logged only if the elite pool holds nothing for its
                    // iteration.
                    if (definition.GetElitePool().GetByIteration(sol.getIteration()) == null) // Haven't saved this one yet
                    {
                        definition.SolutionLogger.WriteSolution(sol);
                    }
                }
                else
                {                
                    definition.SolutionLogger.WriteSolution(sol);
                }
            }

            // The penalized objective is overwritten with the raw objective before recording,
            // discarding any penalty set earlier.
            sol.setPenalizedObjectiveValue(sol.getObjectiveValue());
            // Definition-level recording and statistics come first, then the reference set and
            // history. Stagnation comes last because UpdateStagnation compares against the best as
            // left by Update.
            RecordSolution(sol);
            solutionPool.Update(sol);
            historyPool.AddSolution(sol);
            UpdateStagnation(sol);

            // OnStart runs again only when this solution is the history's best and new solutions
            // are to be generated. It is skipped when the run was solved by linear programming and
            // is set to stop on a successful MILP.
            if (sol.Equals(historyPool.GetBestSolution()))
            {
                if (definition.SearchParameters.generateNewSolutions)
                {
                    if (!definition.SolvedByLinearProgram || !definition.StopOnSuccessfulMILP)
                    {
                        OnStart();
                    }
                }
            }

            // For a frontier multi-objective, every processed solution is also offered to the
            // frontier, and the objective bounds are updated with it.
            if (definition.GetObjective() is com.qualavan.optquest.COptQuestFrontierMultiObjective)
            {
                com.qualavan.optquest.COptQuestFrontierMultiObjective f = (com.qualavan.optquest.COptQuestFrontierMultiObjective) definition.GetObjective();
                f.AddToFrontier(sol);
                f.UpdateBounds(sol);
            }

            if (!sol.isFeasible())
            {
                OnInfeasibleSolution(sol);
            }
        }
        }

        protected internal virtual void RecordSolution (Solution sol)
        {
            // The acceptance result marks a new best: it decides whether the definition records
            // the solution and is passed on to the statistics.
            bool newBest = definition.TryAcceptSolution(sol);
            if (newBest)
            {
                definition.RecordSolution(sol);
            }

            UpdateAlgorithmStatistics(sol, newBest);
            definition.ArchiveSolution(sol);
        }

        /// <summary>
        /// Does nothing for solutions without info. Counts go into per-algorithm and per-modifier
        /// arrays, split into generated, entered the reference set (position not negative) and new
        /// best.
        /// </summary>
        private void UpdateAlgorithmStatistics (Solution sol, bool isNewBest)
        {
            SolutionInfo info = sol.getSolutionInfo();
            if (info != null)
            {
                // Negative algorithm codes are counted under index 0, and codes at or beyond the
                // array length are not counted.
                int algorithm = info.GetAlgorithm();
                if (algorithm < 0)
                {
                    algorithm = 0;
                }

                if (algorithm < definition.SolutionStatistics.AlgorithmSolutionCounts.Length)
                {
                    definition.SolutionStatistics.AlgorithmSolutionCounts[algorithm]++;
                    if (info.position >= 0)
                    {
                        definition.SolutionStatistics.AlgorithmReferenceSetCounts[algorithm]++;
                    }
                    if (isNewBest)
                    {
                        definition.SolutionStatistics.AlgorithmNewBestCounts[algorithm]++;
                    }
                }

                // Modifier codes start at 1001, so subtracting 1000 turns 1004 into index 4. The
                // default of -1 becomes -1001, clamps to 0 and is then excluded by the test that
                // requires a value above 0.
                int partialAlgorithm = info.GetPartialAlgorithm() - 1000;
                if (partialAlgorithm < 0)
                {
                    partialAlgorithm = 0;
                }
                if ((partialAlgorithm > 0) && (partialAlgorithm < definition.SolutionStatistics.ModifierSolutionCounts.Length))
                {
                    definition.SolutionStatistics.ModifierSolutionCounts[partialAlgorithm]++;
                    if (info.position >= 0)
                    {
                        definition.SolutionStatistics.ModifierReferenceSetCounts[partialAlgorithm]++;
                    }
                    if (isNewBest)
                    {
                        definition.SolutionStatistics.ModifierNewBestCounts[partialAlgorithm]++;
                    }
                }
            }
        }

        internal virtual void OnCleanup ()
        {
            return;
        }
    }
}
