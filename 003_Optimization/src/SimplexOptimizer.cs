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

        override protected internal bool TryGenerate()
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
            if (!TryGenerate())
            {
                return;
            }

            SimplexState searchParameters = (SimplexState)ownerSearch;
            if (searchParameters.Variables.Count <= 0)
            {
                return;
            }

            Solution newSolution;
            do
            {
                //Calculate result, if needed.
                if ((searchParameters.CurrentSolution != null) && searchParameters.CurrentSolution.isEvaluated())
                {
                    double tempObjVal = 0;
                    if (searchParameters.IsMinimizing)
                    {
                        if (definition.GetObjective().IsMinimize())
                        {
                            tempObjVal = tempObjVal + searchParameters.CurrentSolution.getObjectiveValue();
                        }
                        else
                        {
                            tempObjVal = tempObjVal - searchParameters.CurrentSolution.getObjectiveValue();
                        }
                    }

                    /* calc a temp reqError that excludes the objective function */
                    double tempReqError = 0.0;
                    if (searchParameters.HasRequirements)
                    {
                        COptQuestRequirement req;
                        double value;
                        for (int i = 0; i < definition.GetRequirements().Count; i++)
                        {
                            req = definition.GetRequirements()[i];
                            value = searchParameters.CurrentSolution.getRequirementValue(req);

                            if (value > req.GetUpperBound() + 1e-05)
                            {
                                tempReqError += (value - req.GetUpperBound());
                            }

                            if (value + 1e-05 < req.GetLowerBound())
                            {
                                tempReqError += (req.GetLowerBound() - value);
                            }
                        }
                    }

                    //Stop if the requirements are included, the objective is not,
                    //and there is no requirement error left
                    if (searchParameters.HasRequirements
                      && !searchParameters.IsMinimizing
                      && SearchEngine.IsNear(tempReqError, 0))
                    {
                        break;
                    }

                    searchParameters.Objective = tempObjVal + tempReqError;
                    //Update the vertex in place
                    nm_sUpdateHighest(searchParameters.Objective, searchParameters.CurrentSolution);
                }//Result is now calculated

                //Setup state for a new phase
                newSolution = new Solution(definition, searchParameters.BaseSolution);
                //Next_Phase_Search should return true if it succeeds
                if (!nm_sNextPhaseSearch(searchParameters.Objective, newSolution, searchParameters.BaseSolution))
                {
                    break;
                }
                SolutionInfo solInfo = new SolutionInfo(48);
                solInfo.AddPathIteration(searchParameters.BaseSolution.getIteration());
                newSolution.setSolutionInfo(solInfo);
                searchParameters.IterationCount++;
                searchParameters.CurrentSolution = newSolution;
            }
            while (TryAddSolution(newSolution) && searchParameters.CurrentSolution != null && searchParameters.CurrentSolution.isEvaluated());
        }

        /// <summary>
        /// Updates the evaluated result to the associating vertex:
        /// @param result The evaluated result
        /// @param newSolution The solution to update
        /// </summary>
        private void nm_sUpdateHighest(double result, Solution newSolution)
        {
            SimplexState searchParameters = (SimplexState)ownerSearch;
            switch (searchParameters.State)
            {
                case SimplexState.StateSeedVertices:
                    if (searchParameters.PerturbIndex < 0)
                    {
                        break;
                    }
                    //Update value to the vertex
                    searchParameters.VertexValues[searchParameters.PerturbIndex] = result;
                    break;

                case SimplexState.StateShrink:
                    if (searchParameters.ShrinkIndex < 0)
                    {
                        break;
                    }
                    searchParameters.VertexValues[searchParameters.ShrinkIndex] = result;
                    break;

                case SimplexState.StateReflect:
                case SimplexState.StateExpand:
                case SimplexState.StateContract:
                    nm_sUpdatePoint(searchParameters.HighIndex, result, newSolution, searchParameters.SumSolution);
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
        private bool nm_sNextPhaseSearch(double ytry, Solution newSolution, Solution originalSolution)
        {
            SimplexState searchParameters = (SimplexState)ownerSearch;

            do
            {
                switch (searchParameters.State)
                {
                    // Initial phase, start seeding the vertices.
                    case SimplexState.StateStart:
                        searchParameters.State = SimplexState.StateSeedVertices;
                        searchParameters.PerturbIndex = -1;
                        if (nm_SeedNextVertex(newSolution, originalSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateSeedVertices:
                        if (nm_SeedNextVertex(newSolution, originalSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateSort:
                        if (searchParameters.IterationCount >= searchParameters.MaxIterations)
                        {
                            newSolution.copyValuesFrom(searchParameters.Simplex[0]);
                            searchParameters.State = SimplexState.StateDone;
                            break;
                        }

                        searchParameters.LowIndex = 0;

                        if (searchParameters.VertexValues[0] > searchParameters.VertexValues[1])
                        {
                            searchParameters.NextHighIndex = 1;
                            searchParameters.HighIndex = 0;
                        }
                        else
                        {
                            searchParameters.NextHighIndex = 0;
                            searchParameters.HighIndex = 1;
                        }

                        /*Find the lowest, highest and second highest vertices
                         * */
                        for (int i = 0; i < searchParameters.Variables.Count + 1; i++)
                        {
                            if (searchParameters.VertexValues[i] <= searchParameters.VertexValues[searchParameters.LowIndex])
                            {
                                searchParameters.LowIndex = i;
                            }
                            if (searchParameters.VertexValues[i] > searchParameters.VertexValues[searchParameters.HighIndex])
                            {
                                searchParameters.NextHighIndex = searchParameters.HighIndex;
                                searchParameters.HighIndex = i;
                            }
                            else if (searchParameters.VertexValues[i] > searchParameters.VertexValues[searchParameters.NextHighIndex] && i != searchParameters.HighIndex)
                            {
                                searchParameters.NextHighIndex = i;
                            }
                        }

                        /*Algorithm terminating value based off of N.M algorithm itself and the tiny value is to ensure
                         * positiveness
                         * */
                        if ((2 * Math.Abs(searchParameters.VertexValues[searchParameters.HighIndex] - searchParameters.VertexValues[searchParameters.LowIndex]) / (Math.Abs(searchParameters.VertexValues[searchParameters.HighIndex]) + Math.Abs(searchParameters.VertexValues[searchParameters.LowIndex]) + searchParameters.TinyValue)) < searchParameters.Tolerance)
                        {
                            // Swap and exit
                            double temp = searchParameters.VertexValues[0];
                            searchParameters.VertexValues[0] = searchParameters.VertexValues[searchParameters.LowIndex];
                            searchParameters.VertexValues[searchParameters.LowIndex] = temp;
                            Solution swapTemp = searchParameters.Simplex[0];
                            searchParameters.Simplex[0] = searchParameters.Simplex[searchParameters.LowIndex];
                            searchParameters.Simplex[searchParameters.LowIndex] = swapTemp;
                            newSolution.copyValuesFrom(searchParameters.Simplex[0]);
                            searchParameters.State = SimplexState.StateDone;
                            break;
                        }

                        /*Reflect the highest vertex through the centroid of the others
                         * */
                        nm_RecomputeCentroid(newSolution, searchParameters.HighIndex, searchParameters.ReflectionFactor, searchParameters.SumSolution);

                        searchParameters.State = SimplexState.StateReflect;
                        return true;

                    // Check if reflect is better than the best, if it is try an expansion
                    // If it's not better than the second highest, try a contraction
                    case SimplexState.StateReflect:
                        if (ytry <= searchParameters.VertexValues[searchParameters.LowIndex])
                        {
                            nm_RecomputeCentroid(newSolution, searchParameters.HighIndex, searchParameters.ExpansionFactor, searchParameters.SumSolution);

                            searchParameters.State = SimplexState.StateExpand;
                            return true;
                        }

                        if (ytry >= searchParameters.VertexValues[searchParameters.NextHighIndex])
                        {
                            searchParameters.SavedObjective = searchParameters.VertexValues[searchParameters.HighIndex];
                            nm_RecomputeCentroid(newSolution, searchParameters.HighIndex, searchParameters.ContractionFactor, searchParameters.SumSolution);

                            searchParameters.State = SimplexState.StateContract;
                            return true;
                        }

                        searchParameters.State = SimplexState.StateSort;
                        break;

                    case SimplexState.StateExpand:
                        searchParameters.State = SimplexState.StateSort;
                        break;

                    // A successful contraction continues the search, otherwise shrink
                    case SimplexState.StateContract:
                        if (searchParameters.Objective < searchParameters.SavedObjective)
                        {
                            searchParameters.State = SimplexState.StateSort;
                            break;
                        }
                        searchParameters.ShrinkIndex = -1;
                        searchParameters.State = SimplexState.StateShrink;
                        if (nm_ShrinkNextVertex(newSolution))
                        {
                            return true;
                        }
                        break;

                    case SimplexState.StateShrink:
                        if (nm_ShrinkNextVertex(newSolution))
                        {
                            return true;
                        }
                        break;

                    default:
                        break;
                }
            }
            while (searchParameters.State == SimplexState.StateSort);
            return false;
        }

        /// <summary>
        /// Builds the next vertex of the simplex by moving a single variable.
        /// Once all vertices are built the vertex sums are computed.
        /// </summary>
        private bool nm_SeedNextVertex(Solution newSolution, Solution originalSolution)
        {
            SimplexState searchParameters = (SimplexState)ownerSearch;

            if (searchParameters.PerturbIndex > 0 && searchParameters.PerturbIndex <= searchParameters.Variables.Count)
            {
                setOutOfBoundVariable(searchParameters.PerturbIndex - 1, originalSolution, newSolution);
            }

            searchParameters.PerturbIndex++;
            if (searchParameters.PerturbIndex > searchParameters.Variables.Count)
            {
                /* compute the vertex sums */
                for (int i = 0; i < searchParameters.Variables.Count; i++)
                {
                    COptQuestVariable var = searchParameters.Variables[i];

                    double total = 0;
                    for (int j = 0; j < searchParameters.Variables.Count + 1; j++)
                    {
                        total = total + searchParameters.Simplex[j].getVariableValue(var);
                    }
                    searchParameters.SumSolution.setVariableValue(var, total);
                }

                searchParameters.State = SimplexState.StateSort;
                return false;
            }

            /* change the single variable for this vertex */
            for (int i = 0; i < searchParameters.Variables.Count; i++)
            {
                if (i == searchParameters.PerturbIndex - 1)
                {
                    COptQuestVariable var = searchParameters.Variables[i];
                    double currentValue = newSolution.getVariableValue(var);
                    if (!SearchEngine.IsNear(currentValue, var.GetUpperBound()))
                    {
                        currentValue = currentValue + var.getVarRange() / Math.Sqrt(searchParameters.Variables.Count);
                    }
                    else
                    {
                        currentValue = currentValue - var.getVarRange() / Math.Sqrt(searchParameters.Variables.Count);
                    }
                    newSolution.setVariableValue(var, currentValue);
                }
            }

            searchParameters.Simplex[searchParameters.PerturbIndex] = newSolution;
            return true;
        }

        /// <summary>
        /// Moves the next vertex halfway towards the lowest vertex.
        /// Once all vertices are moved the vertex sums are computed again.
        /// </summary>
        private bool nm_ShrinkNextVertex(Solution newSolution)
        {
            SimplexState searchParameters = (SimplexState)ownerSearch;

            searchParameters.ShrinkIndex++;
            while (searchParameters.ShrinkIndex < searchParameters.Variables.Count + 1)
            {
                if (searchParameters.ShrinkIndex != searchParameters.LowIndex)
                {
                    for (int i = 0; i < searchParameters.Variables.Count; i++)
                    {
                        COptQuestVariable var = searchParameters.Variables[i];
                        double value = 0.5 * (searchParameters.Simplex[searchParameters.ShrinkIndex].getVariableValue(var) + searchParameters.Simplex[searchParameters.LowIndex].getVariableValue(var));
                        searchParameters.SumSolution.setVariableValue(var, value);
                    }
                    newSolution.copyValuesFrom(searchParameters.SumSolution);
                    searchParameters.Simplex[searchParameters.ShrinkIndex] = newSolution;
                    searchParameters.State = SimplexState.StateShrink;
                    return true;
                }
                searchParameters.ShrinkIndex++;
            }

            /* compute the vertex sums */
            for (int i = 0; i < searchParameters.Variables.Count; i++)
            {
                COptQuestVariable var = searchParameters.Variables[i];
                double total = 0;
                for (int j = 0; j < searchParameters.Variables.Count + 1; j++)
                {
                    total = total + searchParameters.Simplex[j].getVariableValue(var);
                }
                searchParameters.SumSolution.setVariableValue(var, total);
            }

            searchParameters.State = SimplexState.StateSort;
            return false;
        }

        private void setOutOfBoundVariable(int idx, Solution fromSolution, Solution toSolution)
        {
            COptQuestVariable var = ((SimplexState)ownerSearch).Variables[idx];

            toSolution.setVariableValue(var, fromSolution.getVariableValue(var));

        }

        /* Moves the vertex ihi through the centroid of the other vertices by the factor fac,
         * using the vertex sums in psum.
         */
        private void nm_RecomputeCentroid(Solution newSolution, int ihi, double fac, Solution psum)
        {
            SimplexState myParameters = (SimplexState)ownerSearch;
            /*facdiv = (1-fac)/n
             * facdiv2 = facdiv - fac
             * */
            double facdiv = (1.0 - fac) / myParameters.Variables.Count;
            double facdiv2 = facdiv - fac;

            for (int i = 0; i < myParameters.Variables.Count; i++)
            {
                COptQuestVariable var = myParameters.Variables[i];
                newSolution.setVariableValue(var, psum.getVariableValue(var) * facdiv
                   - myParameters.Simplex[ihi].getVariableValue(var) * facdiv2);
            }
        }


        private void nm_sUpdatePoint(int ihi, double ytry, Solution newSolution, Solution psum)
        {
            SimplexState myParameters = (SimplexState)ownerSearch;
            if (ytry < myParameters.VertexValues[ihi])
            {
                myParameters.VertexValues[ihi] = ytry;
                foreach (COptQuestVariable var in variables)
                {
                    double psumVal = psum.getVariableValue(var) + newSolution.getVariableValue(var)
                       - myParameters.Simplex[ihi].getVariableValue(var);
                    psum.setVariableValue(var, psumVal);
                }
                myParameters.Simplex[ihi] = newSolution;
            }
        }
    }
}
