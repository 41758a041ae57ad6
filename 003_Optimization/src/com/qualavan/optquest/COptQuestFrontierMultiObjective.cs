using System.Collections.Generic;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// Searches for the pattern (Pareto) frontier of its objectives. The search runs in phases that
    /// MultiObjectiveFrontier drives; this objective's own value is that phase's score of a solution.
    /// </summary>
    public class COptQuestFrontierMultiObjective : COptQuestMultiObjective
    {
        private MultiObjectiveFrontier frontier;

        public COptQuestFrontierMultiObjective(string name) : base(name)
        {
        }

        /// <summary> Starts the frontier search when the optimization starts. </summary>
        internal virtual void StartFrontierSearch()
        {
            frontier = new MultiObjectiveFrontier(this);
            RestartPhases();
        }

        /// <summary> Restarts the phases (the run goes on with additional iterations or time). </summary>
        internal virtual void RestartPhases()
        {
            SetMinimize();
            frontier.ConfigurePhaseLengths(engine);
            frontier.StartPhase(engine);
        }

        /// <summary> At the end of the run: back to the first phase, where a solution scores its distance to the frontier. </summary>
        internal virtual void ReturnToDistancePhase()
        {
            SetMinimize();
            frontier.StartPhase(engine);
        }

        internal override void computeValue(Solution sol)
        {
            frontier.EvaluateSolution(engine, sol);
        }

        /// <summary> Before each new solution: ends the adding of new solutions when the phase ran too long. </summary>
        internal virtual void CheckPhaseEnd()
        {
            frontier.CheckPhaseEnd(engine);
        }

        /// <summary> Adds a solution to the frontier (once) if no frontier solution dominates it. </summary>
        internal virtual void AddToFrontier(Solution sol)
        {
            if (!frontier.ContainsIteration(sol))
                frontier.AddSolution(sol);
        }

        /// <summary> Widens the objective bounds by the solution's values. </summary>
        internal virtual void UpdateBounds(Solution sol)
        {
            frontier.UpdateBounds(engine, sol);
        }

        internal virtual void UpdateFrontier(Solution sol)
        {
            AddToFrontier(sol);
            UpdateBounds(sol);
        }

        /// <summary> Moves on to the next phase, keeping that many solutions in the reference set. </summary>
        internal virtual void AdvancePhase(int numRemainInRefSet)
        {
            frontier.Advance(engine, numRemainInRefSet);
        }

        internal virtual bool IsOnFrontier(Solution sol)
        {
            return frontier != null && frontier.ContainsIteration(sol);
        }

        internal virtual List<COptQuestSolution> GetFrontierSolutions()
        {
            return frontier == null ? new List<COptQuestSolution>() : frontier.GetSolutions();
        }

        internal virtual List<COptQuestSolution> GetFrontierSolutions(COptQuestSingleObjective objective)
        {
            return frontier == null ? new List<COptQuestSolution>() : frontier.GetSolutions(objective);
        }

        internal override string TypeName()
        {
            return "Frontier";
        }
    }
}
