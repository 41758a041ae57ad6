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
        internal virtual void nv()
        {
            frontier = new MultiObjectiveFrontier(this);
            ob();
        }

        /// <summary> Restarts the phases (the run goes on with additional iterations or time). </summary>
        internal virtual void ob()
        {
            SetMinimize();
            frontier.ConfigurePhaseLengths(engine);
            frontier.StartPhase(engine);
        }

        /// <summary> At the end of the run: back to the first phase, where a solution scores its distance to the frontier. </summary>
        internal virtual void nz()
        {
            SetMinimize();
            frontier.StartPhase(engine);
        }

        internal override void nw(Solution sol)
        {
            frontier.EvaluateSolution(engine, sol);
        }

        /// <summary> Before each new solution: ends the adding of new solutions when the phase ran too long. </summary>
        internal virtual void oj()
        {
            frontier.CheckPhaseEnd(engine);
        }

        /// <summary> Adds a solution to the frontier (once) if no frontier solution dominates it. </summary>
        internal virtual void oh(Solution sol)
        {
            if (!frontier.ContainsIteration(sol))
                frontier.AddSolution(sol);
        }

        /// <summary> Widens the objective bounds by the solution's values. </summary>
        internal virtual void oy(Solution sol)
        {
            frontier.UpdateBounds(engine, sol);
        }

        internal virtual void UpdateFrontier(Solution sol)
        {
            oh(sol);
            oy(sol);
        }

        /// <summary> Moves on to the next phase, keeping that many solutions in the reference set. </summary>
        internal virtual void ov(int numRemainInRefSet)
        {
            frontier.Advance(engine, numRemainInRefSet);
        }

        internal virtual bool ny(Solution sol)
        {
            return frontier != null && frontier.ContainsIteration(sol);
        }

        internal virtual List<COptQuestSolution> nx()
        {
            return frontier == null ? new List<COptQuestSolution>() : frontier.GetSolutions();
        }

        internal virtual List<COptQuestSolution> nx(COptQuestSingleObjective objective)
        {
            return frontier == null ? new List<COptQuestSolution>() : frontier.GetSolutions(objective);
        }

        internal override string TypeName()
        {
            return "Frontier";
        }
    }
}
