using System.Collections.Generic;

namespace com.qualavan.optquest
{
    /// <summary>
    /// The optimization a caller subclasses: it builds the problem, overrides Evaluate (and MonitorStatus,
    /// EfficientFrontier) and calls Optimize. Each call hands on to the engine's OptimizationWrapper.
    /// </summary>
    public class COptQuestOptimization
    {
        internal Optimization.OptimizationWrapper Wrapper;

        public COptQuestOptimization()
        {
            Wrapper = new Optimization.OptimizationWrapper(this);
        }

        public COptQuestOptimization(int license)
        {
            Wrapper = new Optimization.OptimizationWrapper(this, license);
        }

        public COptQuestOptimization(COptQuestSearchParameters searchParameters)
        {
            Wrapper = new Optimization.OptimizationWrapper(this, searchParameters);
        }

        public static string GetVersion()
        {
            return Optimization.SearchEngine.Version;
        }

        // ---- callbacks ----

        /// <summary>Called for each solution to evaluate; null when every evaluator is busy (parallel evaluation).</summary>
        public virtual void Evaluate(COptQuestSolution solution)
        {
        }

        /// <summary>Called when a solution (or a replication of it) has been recorded.</summary>
        public virtual void MonitorStatus(COptQuestSolution solution)
        {
        }

        /// <summary>Called with the point of the efficient frontier that has just been found.</summary>
        public virtual void EfficientFrontier(COptQuestSolution solution)
        {
        }

        /// <summary>Called by the engine when a variable constraint step ends: hands on its frontier point.</summary>
        public virtual void EfficientFrontier()
        {
            COptQuestSolution point = GetNthEfficientFrontier(GetNumberEfficientFrontier());
            if (point != null)
                EfficientFrontier(point);
        }

        internal virtual void testMonitorInitialization()
        {
        }

        // ---- the problem ----

        public virtual void AddVariable(COptQuestVariable variable)
        {
            Wrapper.AddVariable(variable);
        }

        public virtual void AddConstraint(COptQuestConstraint constraint)
        {
            Wrapper.AddConstraint(constraint);
        }

        public virtual void AddConstraint(COptQuestStringConstraint constraint)
        {
            Wrapper.AddConstraint(constraint);
        }

        public virtual void AddConstraint(COptQuestCompoundConstraint constraint)
        {
            Wrapper.AddConstraint(constraint);
        }

        public virtual void RemoveConstraint(COptQuestConstraint constraint)
        {
            Wrapper.RemoveConstraint(constraint);
        }

        public virtual void RemoveConstraint(COptQuestStringConstraint constraint)
        {
            Wrapper.RemoveConstraint(constraint);
        }

        public virtual void AddRequirement(COptQuestRequirement requirement)
        {
            Wrapper.AddRequirement(requirement);
        }

        public virtual void AddRequirement(COptQuestOrRequirement requirement)
        {
            Wrapper.AddRequirement(requirement);
        }

        public virtual void AddObjective(COptQuestObjective objective)
        {
            Wrapper.SetObjective(objective);
        }

        public virtual void AddObjectiveFunction(COptQuestObjectiveFunction objectiveFunction)
        {
            Wrapper.SetObjectiveFunction(objectiveFunction);
        }

        public virtual void AddPermutationGroup(COptQuestPermutationGroup group)
        {
            Wrapper.AddPermutationGroup(group);
        }

        public virtual COptQuestSolution CreateSolution()
        {
            return Wrapper.CreateSuggestedSolution();
        }

        public virtual void AddSuggestedSolution(COptQuestSolution solution)
        {
            Wrapper.ApplySuggestedSolution(solution);
        }

        // ---- running ----

        public virtual void Optimize()
        {
            Wrapper.Run();
            Wrapper.FlushLog();
        }

        public virtual void CheckOptimization()
        {
            Wrapper.Begin();
        }

        /// <summary>
        /// Records an evaluated solution. Without SetEvaluate the engine records each solution itself when
        /// Evaluate returns; after SetEvaluate (one or several evaluators) it waits for this call, which
        /// frees the solution's evaluator slot and reports it through MonitorStatus.
        /// </summary>
        public virtual void EvaluateComplete(COptQuestSolution solution)
        {
            Wrapper.RecordSolution(solution);
        }

        public virtual void SetEvaluate(int numberOfParallelEvaluators)
        {
            Wrapper.SetParallelEvaluators(numberOfParallelEvaluators);
        }

        public virtual void SetMaximumIterations(int iterations)
        {
            Wrapper.SetMaxIterations(iterations);
        }

        public virtual void SetMaximumTime(int seconds)
        {
            Wrapper.SetMaxSeconds(seconds);
        }

        public virtual void SetAutoStopCycles(int cycles)
        {
            Wrapper.SetAutoStopCycleCount(cycles);
        }

        public virtual void StopOptimization()
        {
            Wrapper.StopOptimization();
        }

        public virtual void SetUserControlledStop(bool onOff)
        {
            Wrapper.SetUserControlledStop(onOff);
        }

        public virtual void ContinueOptimize()
        {
            Wrapper.ContinueOptimization();
            Wrapper.FlushLog();
        }

        public virtual void SetAdditionalIterations(int iterations)
        {
            Wrapper.AddIterations(iterations);
        }

        public virtual void SetAdditionalTime(int seconds)
        {
            Wrapper.AddSeconds(seconds);
        }

        public virtual void OptimizeAdditional()
        {
            Wrapper.OptimizeAdditional();
            Wrapper.FlushLog();
        }

        public virtual int GetTerminationReason()
        {
            return Wrapper.GetStatusCode();
        }

        public virtual int GetElapsedTime()
        {
            return Wrapper.GetElapsedSeconds();
        }

        // ---- replications ----

        public virtual void SetUseReplications(bool onOff)
        {
            Wrapper.SetReplicated(onOff);
        }

        public virtual void SetMinimumReplications(int minimum)
        {
            Wrapper.SetMinReplications(minimum);
        }

        public virtual void SetMaximumReplications(int maximum)
        {
            Wrapper.SetMaxReplications(maximum);
        }

        // ---- options ----

        public virtual void SetLicenseID(int license)
        {
            Wrapper.SetLicense(license);
        }

        public virtual void SetRandomSeed(int seed)
        {
            Wrapper.SetRandomSeed(seed);
        }

        /// <summary>No engine setting holds a database size: every evaluated solution is kept.</summary>
        public virtual void SetDataBaseSize(int numSolutions)
        {
        }

        public virtual int GetApproxSolutionSize()
        {
            return Wrapper.GetMemoryEstimate();
        }

        public virtual void SetCannotGenerateAsTermReason(bool onOff)
        {
            Wrapper.SetCannotGenerateAsTerminationReason(onOff);
        }

        public virtual void SetUseInfeasibilityIndex(bool onOff)
        {
            Wrapper.SetInfeasibilityIndexUsed(onOff);
        }

        /// <summary>No engine setting holds it.</summary>
        public virtual void SetUseMinimizeError(bool onOff)
        {
        }

        public virtual void StopOnSuccessfulMILP(bool onOff)
        {
            Wrapper.SetStopOnSuccessfulMILP(onOff);
        }

        public virtual void UseEnglishOnly(bool onOff)
        {
            Wrapper.SetEnglishOnly(onOff);
        }

        public virtual void SetUserControlledVariableConstraint(bool onOff)
        {
            Wrapper.SetUserControlledVariableConstraint(onOff);
        }

        public virtual void ChangeVariableConstraint()
        {
            Wrapper.MoveVariableConstraintsToNextBound();
        }

        public virtual void LogSetup(string logFilePath)
        {
            Wrapper.EnableLogging(logFilePath);
        }

        public virtual void LogSolutions(string logFilePath)
        {
            Wrapper.EnableSolutionLog(logFilePath);
        }

        // ---- results ----

        public virtual int GetNumberofCompletedIterations()
        {
            return Wrapper.GetSolutionCount();
        }

        public virtual int GetNumberOfFeasibleSolutions()
        {
            return Wrapper.GetFeasibleCount();
        }

        public virtual int GetNumberOfInfeasibleSolutions()
        {
            return Wrapper.GetInfeasibleCount();
        }

        public virtual COptQuestSolution GetBestSolution()
        {
            return Wrapper.GetBestSolution();
        }

        public virtual COptQuestSolution GetNthBestSolution(int nth)
        {
            return Wrapper.GetNthSolution(nth);
        }

        public virtual COptQuestSolution GetIterationSolution(int iteration)
        {
            return Wrapper.GetSolutionAtIteration(iteration);
        }

        public virtual COptQuestSolutionSet GetSolutionSet()
        {
            return Wrapper.GetSolutionSet();
        }

        public virtual int GetNumberEfficientFrontier()
        {
            return Wrapper.GetArchiveCount();
        }

        public virtual COptQuestSolution GetNthEfficientFrontier(int nth)
        {
            return Wrapper.GetEfficientFrontierSolution(nth);
        }

        public virtual bool IsNthEfficientFrontierFeasible(int nth)
        {
            return Wrapper.IsArchivedSolutionFeasible(nth);
        }

        public virtual List<COptQuestSolution> GetPatternFrontier()
        {
            return Wrapper.GetFrontierSolutions();
        }

        public virtual List<COptQuestSolution> GetPatternFrontier(COptQuestObjective objective)
        {
            return Wrapper.GetFrontierSolutions((COptQuestSingleObjective) objective);
        }
    }
}
