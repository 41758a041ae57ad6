/*
 * Runs a Nelder-Mead simplex search over the real variables, producing one trial solution at a
 * time and resuming where it left off on the next Generate call. All progress lives in the
 * SimplexState held as ownerSearch: the vertices, their values, the per-variable vertex sums and
 * the current phase. Generate scores each evaluated solution as the signed objective plus
 * requirement violation, records the score through UpdateVertexValue, then asks NextPhaseSearch
 * for the next point. NextPhaseSearch moves through the seed, sort, reflect, expand, contract and
 * shrink phases, changing the simplex as it goes.
 */
using System;
using System.Collections.Generic;
using com.qualavan.optquest;
/// <summary>
/// Represents a solution generator that uses the Nelder Mead
/// algorithm over the user controlled variables.
/// </summary>

namespace Optimization
{
    internal class SimplexOptimizer : SolutionGenerator
    {
        internal List<Solution> SolutionHistory = new List<Solution>();

        internal SimplexOptimizer(SearchEngine def, double varPrecision)
            : base(def, varPrecision)
        {
        }

        override protected internal bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Generates new solutions by minimizing the objective and the
        /// requirement error using the Nelder Mead algorithm.
        /// <p>
        /// To ensure termination the number of iterations is limited.
        /// </p>
        /// </summary>
        public override void Generate()
        {
            if (!IsEnabled())
            {
                return;
            }

            // The cast assumes the owner search is a SimplexState. With no real variables there is
            // no simplex to build, so nothing is generated.
            SimplexState state = (SimplexState)ownerSearch;
            if (state.Variables.Count <= 0)
            {
                return;
            }

            Solution newSolution;
            // Each pass scores the last trial, produces the next one and hands it to
            // TryAddSolution. The loop repeats only while the solution is accepted and already
            // evaluated. Otherwise Generate returns, and the next call resumes the scoring from
            // the state left here.
            do
            {
                //Calculate result, if needed.
                if ((state.CurrentSolution != null) && state.CurrentSolution.isEvaluated())
                {
                    double tempObjVal = 0;
                    // A maximized objective is negated so a lower score is always better; for
                    // example, an objective of 7 scores -7 when maximizing.
                    if (state.IncludeObjective)
                    {
                        if (definition.GetObjective().IsMinimize())
                        {
                            tempObjVal = tempObjVal + state.CurrentSolution.getObjectiveValue();
                        }
                        else
                        {
                            tempObjVal = tempObjVal - state.CurrentSolution.getObjectiveValue();
                        }
                    }

                    /* calc a temp reqError that excludes the objective function */
                    double tempReqError = 0.0;
                    // Adds how far each requirement value lies outside its bounds beyond
                    // tolerance. For example, upper bound 10 and value 12 add 2, so with the
                    // maximized objective of 7 the score is -5. Values within the bounds add
                    // nothing.
                    if (state.HasRequirements)
                    {
                        COptQuestRequirement req;
                        double value;
                        for (int i = 0; i < definition.GetRequirements().Count; i++)
                        {
                            req = definition.GetRequirements()[i];
                            value = state.CurrentSolution.getRequirementValue(req);

                            if (value > req.GetUpperBound() + SearchEngine.Tolerance)
                            {
                                tempReqError += (value - req.GetUpperBound());
                            }

                            if (value + SearchEngine.Tolerance < req.GetLowerBound())
                            {
                                tempReqError += (req.GetLowerBound() - value);
                            }
                        }
                    }

                    //Stop if the requirements are included, the objective is not,
                    //and there is no requirement error left
                    if (state.HasRequirements
                      && !state.IncludeObjective
                      && SearchEngine.IsNear(tempReqError, 0))
                    {
                        // In a search on requirements alone, a solution that meets every
                        // requirement ends this Generate call.
                        break;
                    }

                    // Stored on the state because the reflect and contract phases compare against
                    // it.
                    state.Objective = tempObjVal + tempReqError;
                    //Update the vertex in place
                    UpdateVertexValue(state.Objective, state.CurrentSolution);
                }//Result is now calculated

                //Setup state for a new phase
                newSolution = new Solution(definition, state.BaseSolution);
                //NextPhaseSearch should return true if it succeeds
                if (!NextPhaseSearch(state.Objective, newSolution, state.BaseSolution))
                {
                    // False means the phase machine reached StateDone, either by convergence or at
                    // the iteration limit.
                    break;
                }
                // Tags the new solution as produced by this search and links it to the iteration
                // of the base solution.
                SolutionInfo solInfo = new SolutionInfo(SolutionInfo.NelderAndMead);
                solInfo.AddPathIteration(state.BaseSolution.getIteration());
                newSolution.setSolutionInfo(solInfo);
                // Counts generated trials; the sort phase compares this count with MaxIterations.
                state.IterationCount++;
                state.CurrentSolution = newSolution;
            }
            while (TryAddSolution(newSolution) && state.CurrentSolution != null && state.CurrentSolution.isEvaluated());
        }

        /// <summary>
        /// Updates the evaluated result to the associating vertex:
        /// @param result The evaluated result
        /// @param newSolution The solution to update
        /// </summary>
        private void UpdateVertexValue(double result, Solution newSolution)
        {
            // Records a trial's score against the vertex it stands for. Seed and shrink trials
            // fill the slot given by PerturbIndex or ShrinkIndex, skipped while that index is
            // still -1. Reflect, expand and contract trials replace the highest vertex only if
            // they score lower.
            SimplexState state = (SimplexState)ownerSearch;
            switch (state.State)
            {
                case SimplexState.StateSeedVertices:
                    if (state.PerturbIndex < 0)
                    {
                        break;
                    }
                    //Update value to the vertex
                    state.VertexValues[state.PerturbIndex] = result;
                    break;

                case SimplexState.StateShrink:
                    if (state.ShrinkIndex < 0)
                    {
                        break;
                    }
                    state.VertexValues[state.ShrinkIndex] = result;
                    break;

                case SimplexState.StateReflect:
                case SimplexState.StateExpand:
                case SimplexState.StateContract:
                    ReplaceVertexIfBetter(state.HighIndex, result, newSolution, state.SumSolution);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Generic method that moves the agorithm to the proper 
        /// phase in the algorithm.
        /// @param ytry The evaluated result of the last solution
        /// @param newSolution Possible solution candidate.
        /// @param originalSolution The original solution
        /// @return Whether or not a new solution was produced.
        /// </summary>
        private bool NextPhaseSearch(double ytry, Solution newSolution, Solution originalSolution)
        {
            // Advances the phase machine until it has a point to evaluate or the search is done.
            // Phases that only rearrange the simplex set StateSort and break, and the loop
            // condition runs the sort immediately without a new evaluation. StateDone matches no
            // case, so the loop exits and false is returned.
            SimplexState state = (SimplexState)ownerSearch;

            do
            {
                switch (state.State)
                {
                    // Initial phase, start seeding the vertices.
                    case SimplexState.StateStart:
                        // Seeding starts with PerturbIndex at -1, so the first SeedNextVertex call
                        // builds vertex 0 from the unchanged base solution.
                        state.State = SimplexState.StateSeedVertices;
                        state.PerturbIndex = -1;
                        if (SeedNextVertex(newSolution, originalSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateSeedVertices:
                        if (SeedNextVertex(newSolution, originalSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateSort:
                        // At the iteration limit the values of vertex 0 are copied into the new
                        // solution and the search stops.
                        if (state.IterationCount >= state.MaxIterations)
                        {
                            newSolution.copyValuesFrom(state.Simplex[0]);
                            state.State = SimplexState.StateDone;
                            break;
                        }

                        state.LowIndex = 0;

                        // High and next-high start from the first two vertices so the scan has two
                        // distinct slots to compare against. Generate's check for at least one
                        // variable guarantees that two vertices exist.
                        if (state.VertexValues[0] > state.VertexValues[1])
                        {
                            state.NextHighIndex = 1;
                            state.HighIndex = 0;
                        }
                        else
                        {
                            state.NextHighIndex = 0;
                            state.HighIndex = 1;
                        }

                        /*Find the lowest, highest and second highest vertices
                         * */
                        for (int i = 0; i < state.Variables.Count + 1; i++)
                        {
                            if (state.VertexValues[i] <= state.VertexValues[state.LowIndex])
                            {
                                state.LowIndex = i;
                            }
                            if (state.VertexValues[i] > state.VertexValues[state.HighIndex])
                            {
                                state.NextHighIndex = state.HighIndex;
                                state.HighIndex = i;
                            }
                            else if (state.VertexValues[i] > state.VertexValues[state.NextHighIndex] && i != state.HighIndex)
                            {
                                state.NextHighIndex = i;
                            }
                        }

                        /*Algorithm terminating value based off of N.M algorithm itself and the tiny value is to ensure
                         * positiveness
                         * */
                        if ((2 * Math.Abs(state.VertexValues[state.HighIndex] - state.VertexValues[state.LowIndex]) / (Math.Abs(state.VertexValues[state.HighIndex]) + Math.Abs(state.VertexValues[state.LowIndex]) + state.TinyValue)) < state.Tolerance)
                        {
                            // Swap and exit
                            double temp = state.VertexValues[0];
                            // The search has converged when 2|high - low| / (|high| + |low| +
                            // TinyValue) falls below Tolerance. For example, values 1.000001 and
                            // 1.0 give about 1e-6, which is below the default 1e-5. The best
                            // vertex is swapped into slot 0 and copied out.
                            state.VertexValues[0] = state.VertexValues[state.LowIndex];
                            state.VertexValues[state.LowIndex] = temp;
                            Solution swapTemp = state.Simplex[0];
                            state.Simplex[0] = state.Simplex[state.LowIndex];
                            state.Simplex[state.LowIndex] = swapTemp;
                            newSolution.copyValuesFrom(state.Simplex[0]);
                            state.State = SimplexState.StateDone;
                            break;
                        }

                        /*Reflect the highest vertex through the centroid of the others
                         * */
                        MoveThroughCentroid(newSolution, state.HighIndex, state.ReflectionFactor, state.SumSolution);

                        // The reflected point is returned for evaluation. UpdateVertexValue puts
                        // it in the high slot if it beats that vertex.
                        state.State = SimplexState.StateReflect;
                        return true;

                    // Check if reflect is better than the best, if it is try an expansion
                    // If it's not better than the second highest, try a contraction
                    case SimplexState.StateReflect:
                        // A reflection at least as good as the best vertex has already replaced
                        // the high vertex, so expanding with factor 2 goes further out from it.
                        if (ytry <= state.VertexValues[state.LowIndex])
                        {
                            MoveThroughCentroid(newSolution, state.HighIndex, state.ExpansionFactor, state.SumSolution);

                            state.State = SimplexState.StateExpand;
                            return true;
                        }

                        // A reflection no better than the second-highest vertex leads to a
                        // contraction. The high vertex's value is saved first because the
                        // contraction's score is compared with it.
                        if (ytry >= state.VertexValues[state.NextHighIndex])
                        {
                            state.SavedObjective = state.VertexValues[state.HighIndex];
                            MoveThroughCentroid(newSolution, state.HighIndex, state.ContractionFactor, state.SumSolution);

                            state.State = SimplexState.StateContract;
                            return true;
                        }

                        // A reflection between these two cases is kept, and the simplex is sorted
                        // again.
                        state.State = SimplexState.StateSort;
                        break;

                    case SimplexState.StateExpand:
                        state.State = SimplexState.StateSort;
                        break;

                    // A successful contraction continues the search, otherwise shrink
                    case SimplexState.StateContract:
                        // A contraction that beats the saved high value is kept. Otherwise every
                        // vertex except the lowest is shrunk toward it, one evaluation at a time.
                        if (state.Objective < state.SavedObjective)
                        {
                            state.State = SimplexState.StateSort;
                            break;
                        }
                        state.ShrinkIndex = -1;
                        state.State = SimplexState.StateShrink;
                        if (ShrinkNextVertex(newSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateShrink:
                        if (ShrinkNextVertex(newSolution))
                        {
                            return true;
                        }
                        break;

                    default:
                        break;
                }
            }
            while (state.State == SimplexState.StateSort);
            return false;
        }

        /// <summary>
        /// Builds the next vertex of the simplex by moving a single variable.
        /// Once all vertices are built the vertex sums are computed.
        /// </summary>
        private bool SeedNextVertex(Solution newSolution, Solution originalSolution)
        {
            // Produces vertex PerturbIndex of the n + 1 vertices for n variables. Vertex 0 is the
            // base solution unchanged; vertex k moves only variable k - 1 by its range divided by
            // the square root of n. For example, a range of 10 with 4 variables moves it by 5,
            // upward unless it sits at its upper bound. Once all vertices exist, it fills
            // SumSolution, switches to sort and returns false.
            SimplexState state = (SimplexState)ownerSearch;

            if (state.PerturbIndex > 0 && state.PerturbIndex <= state.Variables.Count)
            {
                // Puts back the variable changed for the previous vertex, so each vertex differs
                // from the base in one variable only.
                CopyVariableValue(state.PerturbIndex - 1, originalSolution, newSolution);
            }

            state.PerturbIndex++;
            if (state.PerturbIndex > state.Variables.Count)
            {
                /* compute the vertex sums */
                for (int i = 0; i < state.Variables.Count; i++)
                {
                    COptQuestVariable var = state.Variables[i];

                    double total = 0;
                    // SumSolution holds, for each variable, the sum over all n + 1 vertices;
                    // MoveThroughCentroid relies on it.
                    for (int j = 0; j < state.Variables.Count + 1; j++)
                    {
                        total = total + state.Simplex[j].getVariableValue(var);
                    }
                    state.SumSolution.setVariableValue(var, total);
                }

                state.State = SimplexState.StateSort;
                return false;
            }

            /* change the single variable for this vertex */
            for (int i = 0; i < state.Variables.Count; i++)
            {
                if (i == state.PerturbIndex - 1)
                {
                    COptQuestVariable var = state.Variables[i];
                    double currentValue = newSolution.getVariableValue(var);
                    if (!SearchEngine.IsNear(currentValue, var.GetUpperBound()))
                    {
                        currentValue = currentValue + var.getVarRange() / Math.Sqrt(state.Variables.Count);
                    }
                    else
                    {
                        currentValue = currentValue - var.getVarRange() / Math.Sqrt(state.Variables.Count);
                    }
                    newSolution.setVariableValue(var, currentValue);
                }
            }

            state.Simplex[state.PerturbIndex] = newSolution;
            return true;
        }

        /// <summary>
        /// Moves the next vertex halfway towards the lowest vertex.
        /// Once all vertices are moved the vertex sums are computed again.
        /// </summary>
        private bool ShrinkNextVertex(Solution newSolution)
        {
            // Replaces each vertex other than the lowest with the midpoint between it and the
            // lowest, one per call; for example, values 4 and 0 give 2. SumSolution is used as
            // scratch space for the midpoint, so once every vertex is done the sums are recomputed
            // before sorting.
            SimplexState state = (SimplexState)ownerSearch;

            state.ShrinkIndex++;
            while (state.ShrinkIndex < state.Variables.Count + 1)
            {
                if (state.ShrinkIndex != state.LowIndex)
                {
                    for (int i = 0; i < state.Variables.Count; i++)
                    {
                        COptQuestVariable var = state.Variables[i];
                        double value = 0.5 * (state.Simplex[state.ShrinkIndex].getVariableValue(var) + state.Simplex[state.LowIndex].getVariableValue(var));
                        state.SumSolution.setVariableValue(var, value);
                    }
                    newSolution.copyValuesFrom(state.SumSolution);
                    state.Simplex[state.ShrinkIndex] = newSolution;
                    state.State = SimplexState.StateShrink;
                    return true;
                }
                state.ShrinkIndex++;
            }

            /* compute the vertex sums */
            for (int i = 0; i < state.Variables.Count; i++)
            {
                COptQuestVariable var = state.Variables[i];
                double total = 0;
                for (int j = 0; j < state.Variables.Count + 1; j++)
                {
                    total = total + state.Simplex[j].getVariableValue(var);
                }
                state.SumSolution.setVariableValue(var, total);
            }

            state.State = SimplexState.StateSort;
            return false;
        }

        /// <summary>
        /// Copies one variable, chosen by its index in the state's variable list, from one solution
        /// to the other.
        /// </summary>
        private void CopyVariableValue(int idx, Solution fromSolution, Solution toSolution)
        {
            COptQuestVariable var = ((SimplexState)ownerSearch).Variables[idx];

            toSolution.setVariableValue(var, fromSolution.getVariableValue(var));

        }

        /* Moves the vertex ihi through the centroid of the other vertices by the factor fac,
         * using the vertex sums in psum.
         */
        private void MoveThroughCentroid(Solution newSolution, int ihi, double fac, Solution psum)
        {
            // Computes psum·(1 - fac)/n - x_hi·((1 - fac)/n - fac), a point on the line from the
            // high vertex through the centroid of the others. With one variable, vertices 0 and 4,
            // and high 4, fac -1 gives 8 - 12 = -4, the reflection. After -4 replaces 4, psum is
            // -4 and fac 2 gives 4 - 12 = -8, the expansion. On the original pair, fac 0.5 gives
            // 0.5 · 4 = 2, the contraction.
            SimplexState state = (SimplexState)ownerSearch;
            /*facdiv = (1-fac)/n
             * facdiv2 = facdiv - fac
             * */
            double facdiv = (1.0 - fac) / state.Variables.Count;
            double facdiv2 = facdiv - fac;

            for (int i = 0; i < state.Variables.Count; i++)
            {
                COptQuestVariable var = state.Variables[i];
                newSolution.setVariableValue(var, psum.getVariableValue(var) * facdiv
                   - state.Simplex[ihi].getVariableValue(var) * facdiv2);
            }
        }


        /// <summary>
        /// Keeps psum current without a full recount by adding the new point and subtracting the
        /// vertex it replaces. For example, sum 4 over vertices 0 and 4 becomes 4 + (-4) - 4 = -4
        /// when -4 replaces 4.
        /// </summary>
        private void ReplaceVertexIfBetter(int ihi, double ytry, Solution newSolution, Solution psum)
        {
            SimplexState state = (SimplexState)ownerSearch;
            if (ytry < state.VertexValues[ihi])
            {
                state.VertexValues[ihi] = ytry;
                foreach (COptQuestVariable var in variables)
                {
                    double psumVal = psum.getVariableValue(var) + newSolution.getVariableValue(var)
                       - state.Simplex[ihi].getVariableValue(var);
                    psum.setVariableValue(var, psumVal);
                }
                state.Simplex[ihi] = newSolution;
            }
        }
    }
}
