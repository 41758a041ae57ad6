using System;
using com.qualavan.optquest;

namespace Optimization
{
    /// <summary>
    /// Handles nonlinear constraints using a population based
    /// derivative free optimization.
    /// </summary>
    internal class NonlinearOptimization : com.qualavan.optquest.COptQuestOptimization
    {
        /// <summary>
        /// Internal constraint handling 
        /// (pass along to OptQuestOptimization)
        /// </summary>
        internal NonlinearOptimization(SearchEngine optQuestDef, Solution origSolution, COptQuestSearchParameters searchParams) : base(searchParams)
        {
            // Repairs a solution that breaks nonlinear constraints with a nested search over the
            // same model. Infeasible candidates score their requirement error plus a penalty;
            // feasible ones score their scaled distance to the original. The nearest feasible
            // point therefore wins.
            originalSolution = origSolution;

            SetLicenseID(optQuestDef.GetLicenseId());

            LoadModel(optQuestDef.GetUserModel());

            originVector = ScaleSolution(origSolution);
            // Scaled coordinates within the variable bounds lie in 0 to 1, so two points in n
            // dimensions are at most sqrt(n) apart, e.g. 2 for 4 variables. Adding this to any
            // positive error ranks every infeasible candidate behind every feasible one.
            infeasiblePenalty = System.Math.Sqrt(optQuestDef.GetVariableCount());

            com.qualavan.optquest.COptQuestSolution solution = CreateSolution();

            // The original solution is always suggested as a starting point; OrConstraintVariable
            // values are not copied.
            foreach (com.qualavan.optquest.COptQuestVariable var in optQuestDef.GetVariables())
            {
                if (!(var is OrConstraintVariable))
                {
                    double value = origSolution.getVariableValue(var);
                    solution.SetVariableValue(var, value);
                }
            }

            AddSuggestedSolution(solution);

            Solution feasSolution = optQuestDef.GetEliteBest();
            com.qualavan.optquest.COptQuestSolution feasibleSol = CreateSolution();
            // When a feasible elite solution exists it is suggested too, and the search gets the
            // feasible iteration limit and one auto-stop cycle. Otherwise only the infeasible
            // iteration limit is set.
            if ((feasSolution != null) && feasSolution.isFeasible())
            {
                SetMaximumIterations(searchParams.NONLINEAR_FEAS_MAX_ITER);
                SetAutoStopCycles(1);
                foreach (com.qualavan.optquest.COptQuestVariable var in optQuestDef.GetVariables())
                {
                    if (!(var is OrConstraintVariable))
                    {
                        double value = feasSolution.getVariableValue(var);
                        feasibleSol.SetVariableValue(var, value);
                    }
                }
                AddSuggestedSolution(feasibleSol);
            }
            else
            {
                SetMaximumIterations(searchParams.NONLINEAR_INFEAS_MAX_ITER);
            }
        }

        private Solution originalSolution;
        private readonly double[] originVector;
        private readonly double infeasiblePenalty;
        private ProblemModel model;

        private com.qualavan.optquest.COptQuestUserControlledObjective objective;

        private double ScaleValue(double v, com.qualavan.optquest.COptQuestVariable var)
        {
            //SCALING: v = (Xij - lower bound) / Range of this variable
            v = v - var.GetLowerBound();
            double range = var.GetUpperBound() - var.GetLowerBound();
            // A range below 1e-05, such as a fixed variable, is treated as 1 so the division
            // neither fails nor blows up tiny differences. E.g. bounds 3 and 3 with value 3 scale
            // to 0.
            if (range < 1e-05)
            {
                range = 1.0;
            }

            v = v / range;
            return v;
        }

        /// <summary>
        /// Initializes all the variables, constraints and requirements into the OptQuest engine
        /// </summary>
        internal virtual void LoadModel(ProblemModel modelData)
        {
            // Must run before ScaleSolution, which reads model; the constructor keeps that order.
            model = modelData;

            /* Add all the variables*/
            foreach (com.qualavan.optquest.COptQuestVariable var in modelData.GetAllVariables())
            {
                AddVariable(var);
            }
            foreach (com.qualavan.optquest.COptQuestConstraint con in modelData.GetConstraints())
            {
                AddConstraint(con);
            }
            foreach (com.qualavan.optquest.COptQuestStringConstraint scon in modelData.GetStringConstraints())
            {
                COptQuestStringConstraint con = new COptQuestStringConstraint(scon.GetName(), scon.GetEquation());
                AddConstraint(con);
            }
            foreach (com.qualavan.optquest.COptQuestRequirement req in modelData.GetRequirements())
            {
                AddRequirement(req);
            }

            // The single objective is minimized, and Evaluate is what sets its value.
            objective = new com.qualavan.optquest.COptQuestUserControlledObjective();
            objective.SetMinimize();
            AddObjective(objective);
        }


        /// <summary>
        /// Evaluates a solution: infeasible solutions get their error plus a penalty,
        /// feasible ones their scaled distance to the original solution.
        /// </summary>
        public override void Evaluate(com.qualavan.optquest.COptQuestSolution optQuestSolution)
        {
            try
            {
                double result;
                double errorValue = ComputeError(optQuestSolution.solution);
                if (errorValue > 0)
                {
                    result = errorValue + infeasiblePenalty; //the penalty is the largest possible scaled distance
                }
                else
                {
                    double[] solutionVector = ScaleSolution(optQuestSolution.solution);
                    result = Distance(originVector, solutionVector);
                }
                optQuestSolution.SetObjectiveValue(objective, result);
            }
            catch (System.Exception e)
            {
                // Exceptions during evaluation are printed and swallowed, so this call leaves that
                // solution without an objective value.
                System.Console.WriteLine(e.ToString());
                System.Console.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Calculates the Euclidean, vectorial distance between two vectors of the same size
        /// </summary>
        /// <param name="v1"> first vector </param>
        /// <param name="v2"> second vector </param>
        /// <returns> the Eucledian Norm of the difference of the vectors; throws if
        /// the two vectors are of different length </returns>
        private double Distance(double[] v1, double[] v2)
        {
            // Both vectors come from ScaleSolution, whose order follows GetDecisionVariables, so
            // indices line up.
            if (v1.Length != v2.Length)
            {
                throw new COptQuestException(-10000, "Parameter v1 and v2 need to be the same length");
            }

            double tmpSum = 0;
            for (int i = 0; i < v1.Length; i++)
            {
                double current = v1[i] - v2[i];
                tmpSum = tmpSum + (current * current);
            }
            return System.Math.Sqrt(tmpSum);
        }

        /// <summary>
        /// Calculates an array of doubles that represent every user variable in this problem in an array
        /// </summary>
        /// <param name="solution"> The solution that contains the variables to scale </param>
        /// <returns> Returns a vector of the solution from 0-1 </returns>
        private double[] ScaleSolution(Solution solution)
        {
            // One entry per decision variable, in model order, so originVector and every candidate
            // can be compared index by index.
            double[] scaledVector = new double[model.GetDecisionVariables().Count];
            int count = 0;
            foreach (COptQuestVariable var in model.GetDecisionVariables())
            {
                scaledVector[count] = ScaleValue(solution.getVariableValue(var), var);
                count++;
            }
            return scaledVector;
        }

        /// <summary>
        /// Calculates the constraint violation for a solution as the sum of the absolute
        /// deviations of the requirements
        /// </summary>
        /// <param name="solution"> The solution to evaluate </param>
        /// <returns> the total error </returns>
        private double ComputeError(Solution solution)
        {
            //Evaluate all string equations - otherwise they won't be evaluated at all!
            foreach (com.qualavan.optquest.COptQuestStringConstraint constraint in solution.engine.StringConstraints)
            {
                // Requirement values of string constraints are computed first so the deviations
                // below use current values.
                if (constraint.getNumberOfRequirements() > 0)
                {
                    constraint.calculateRequirementValues(solution);
                }
            }

            double error = 0;
            foreach (com.qualavan.optquest.COptQuestRequirement requirement in solution.engine.GetRequirements())
            {
                // Only standalone requirements without user variables count; each adds its
                // absolute deviation from its bounds.
                if (!requirement.hasUserVariables())
                {
                    if (requirement.isStandalone())
                    {
                        error = error + solution.getAbsoluteDeviation(requirement, requirement.GetLowerBound(), requirement.GetUpperBound());
                    }
                }
            }
            //Add in the or requirement


            /* Gotta solve each or, by using the bound that results in the minumum */
            foreach (com.qualavan.optquest.COptQuestOrRequirement requirement in solution.engine.GetOrRequirements())
            {
                if (!requirement.hasUserVariables())
                {
                    // Each or-requirement adds its cheapest branch: deviations 0.4 and 0 add
                    // nothing. An or-requirement with no branches adds double.MaxValue.
                    double minCost = double.MaxValue;
                    foreach (com.qualavan.optquest.COptQuestRequirement req in requirement.GetRequirements())
                    {
                        minCost = System.Math.Min(solution.getAbsoluteDeviation(req, req.GetLowerBound(), req.GetUpperBound()), minCost);
                    }
                    error = error + minCost;
                }
            }
            return error;
        }

        /// <summary>
        /// On success the best solution's values are written back into the original solution. Once
        /// 500 repairs have failed without any success, error -1204 is thrown instead of returning
        /// false.
        /// </summary>
        protected internal virtual bool TryOptimize()
        {
            Optimize();
            com.qualavan.optquest.COptQuestSolution bestCOQSolution = GetBestSolution();
            if (IsFeasibleSolution(bestCOQSolution.solution))
            {
                foreach (com.qualavan.optquest.COptQuestVariable var in bestCOQSolution.solution.engine.GetVariables())
                {
                    double value = bestCOQSolution.GetVariableValue(var);
                    originalSolution.setVariableValue(var, value);
                }
                originalSolution.engine.SolutionStatistics.NonlinearRepairSuccesses++;
                return true;
            }

            originalSolution.engine.SolutionStatistics.NonlinearRepairFailures++;
            if ((originalSolution.engine.SolutionStatistics.NonlinearRepairSuccesses == 0) && (originalSolution.engine.SolutionStatistics.NonlinearRepairFailures >= 500))
            {
                throw new COptQuestException(-1204, "No feasible solutions can be found for the nonlinear input constraints.");
            }

            return false;
        }

        /// <summary>
        /// Feasible means a total error of exactly zero as computed by ComputeError, with no
        /// tolerance.
        /// </summary>
        private bool IsFeasibleSolution(Solution bestSolution)
        {
            if (ComputeError(bestSolution) > 0)
            {
                return false;
            }
            return true;
        }
    }
}
