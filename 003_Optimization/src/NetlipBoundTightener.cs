/*
 * Narrows each variable's working range by running single-variable optimizations through the
 * SolutionMapper base. TightenBounds maximizes and then minimizes each variable in turn. It
 * collects candidate bounds in two arrays indexed by getNetlipID and passes them to ApplyBounds,
 * which moves bounds out of exclusive ranges and writes them as working bounds.
 * TightenBoundsFromSum uses ComputeModelBounds to cap variables by the largest feasible sum of all
 * variables. Initialize runs before every optimization in TightenBounds so each check starts from
 * the range bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Optimization
{
    using com.qualavan.optquest;

    internal class NetlipBoundTightener : SolutionMapper
    {
        /// <summary>
        /// NaN marks a value that has not been computed; TightenBoundsFromSum does nothing while
        /// either model bound is still NaN.
        /// </summary>
        private System.Nullable<double> modelUpperBound = new System.Nullable<double>(double.NaN);

        /// <summary>
        /// After ComputeModelBounds this holds the negated sum of all negative lower bounds, for
        /// example 5 when two variables have lower bounds -2 and -3; it starts as NaN like
        /// modelUpperBound.
        /// </summary>
        private System.Nullable<double> modelLowerBound = new System.Nullable<double>(double.NaN);

        internal NetlipBoundTightener(SearchEngine def, string mapperName)
            : base(def, mapperName)
        {
            problem = def;
        }

        /// <summary>
        /// Sets the lower bound and the upper bound to the range bound as done
        /// before the region reduction procedure.
        /// </summary>
        override internal void Initialize()
        {
            // Every variable is reset to its full range bounds and marked unchanged, not only the
            // one being checked. TightenBounds calls this before each single-variable check, so
            // each check solves over the same untightened region rather than one narrowed by an
            // earlier check.
            foreach (COptQuestVariable var in problem.GetVariablesByType(VariableClassifier.AllVariables))
            {
                var.SetLowerBound(var.GetRangeLowerBound());
                var.SetUpperBound(var.GetRangeUpperBound());
                var.setChanged(false);
            }
            base.Initialize();
        }

        /// <summary>
        /// Basic region reduction procedure.
        /// </summary>
        internal virtual void TightenBounds()
        {
            // The procedure runs one maximization per variable for upper bounds, then one
            // minimization per variable for lower bounds, then ApplyBounds. If the region has
            // collapsed to a single point, that point is then tested for feasibility.
            IList<COptQuestVariable> vars = problem.GetVariablesByType(VariableClassifier.AllVariables);

            // Sized Count + 1 so Netlip IDs index directly, as the 1..Count coefficient loop in
            // CheckVariableBound assumes; slot 0 stays NaN.
            double[] newLowerBound = new double[vars.Count + 1];
            double[] newUpperBound = new double[vars.Count + 1];
            bool isRangeOpen;

            // NaN marks a bound that no check has decided yet. CheckVariableBound compares against
            // these entries to skip a variable whose bound an earlier optimization already
            // reached.
            for (int i = 0; i < vars.Count + 1; i++)
            {
                newLowerBound[i] = System.Double.NaN;
                newUpperBound[i] = System.Double.NaN;
            }

            // Basic region reduction algorithm
            // First, for the all the user controlled variables
            foreach (COptQuestVariable variable in vars)
            {
                /* Initialize the algorithm */
                Initialize();

                /* Second, solve the region equation for the upper bounds*/
                SetMaximize();

                // Initialize and SetMaximize are repeated for every variable because each check
                // rewrites the objective coefficients. The result goes into newUpperBound at this
                // variable's ID.
                int variableNumber = variable.getNetlipID();
                CheckVariableBound(variableNumber, variable, variable.GetUpperBound(), vars, newLowerBound, newUpperBound, BoundType.Upper);
            }

            /* Now do the same to get the lower bounds*/
            foreach (COptQuestVariable variable in vars)
            {
                /* Initialize the algorithm */
                Initialize();

                /* Second, solve the region equation */
                SetMinimize();

                // The same pass with SetMinimize fills newLowerBound. It runs after the upper pass
                // because both share the arrays, and its skip test reads entries that earlier
                // checks set.
                int variableNumberX = variable.getNetlipID();
                CheckVariableBound(variableNumberX, variable, variable.GetLowerBound(), vars, newLowerBound, newUpperBound, BoundType.Lower);
            }

            // Crossed and exclusive-range bounds are handled here first, so the collapse test
            // below reads the adjusted values.
            ApplyBounds(vars, newLowerBound, newUpperBound);
            isRangeOpen = false;
            // The region counts as open as soon as any variable has lower and upper bounds that
            // are not near each other. Only when no variable does is the single remaining point
            // tested.
            foreach (COptQuestVariable variable in vars)
            {
                if (!SearchEngine.IsNear(newLowerBound[variable.getNetlipID()], newUpperBound[variable.getNetlipID()]))
                {
                    isRangeOpen = true;
                    break;
                }
            }

            if (!isRangeOpen)
            {
                // Every variable is fixed at its lower bound, which equals its upper bound within
                // tolerance, and the point is checked against the constraints. If it fails, no
                // feasible point remains: the termination reason is recorded on the problem and an
                // exception stops the search.
                Solution newSolution = new Solution(problem);
                foreach (COptQuestVariable var in vars)
                {
                    newSolution.setVariableValue(var, newLowerBound[var.getNetlipID()]);
                }
                if (!newSolution.areConstraintsValid(false))
                {
                    problem.SetTerminationReason(12);
                    throw new com.qualavan.optquest.COptQuestException(-1201);
                }
            }
        }

        /// <summary>
        /// Finds one bound of theVar by giving it objective coefficient 1 and every other variable
        /// 0, then optimizing in the direction the caller set. A feasible optimum also records any
        /// other variable sitting at its own bound, which lets later calls for that variable return
        /// early. Infeasible and unbounded results keep currentBound.
        /// </summary>
        private void CheckVariableBound(int varID, COptQuestVariable theVar, double currentBound,
           IList<COptQuestVariable> vars, double[] newLowerBound, double[] newUpperBound, BoundType boundType)
        {
            /* If it's enumeration or this bound has been checked before, don't check it*/
            if (theVar is COptQuestEnumerationVariable)
            {
                // Enumeration variables are never optimized; their current bound is copied
                // unchanged.
                if (boundType == BoundType.Upper)
                {
                    newUpperBound[varID] = currentBound;
                }
                else
                {
                    newLowerBound[varID] = currentBound;
                }
                return;
            }
            else if ((boundType == BoundType.Upper && SearchEngine.IsNear(newUpperBound[varID], currentBound)) || (boundType == BoundType.Lower && SearchEngine.IsNear(newLowerBound[varID], currentBound)))
            {
                // An earlier check already found this bound reached at a feasible point, so
                // optimizing again cannot move it.
                return;
            }

            /* now set a 0 for all variables and a 1 for this one */
            for (int i = 1; i <= vars.Count; i++)
            {
                // IDs run from 1 to Count, so clearing all of them before setting this variable's
                // coefficient leaves an objective made of this one variable.
                SetObjectiveCoefficient(i, 0.0);
            }
            SetObjectiveCoefficient(varID, 1.0);

            double tmpBound;
            Optimize("Netlip Init Check Variable Bounds Upper");
            if (IsFeasible())
            {
                /* Save it in case it was changed in the loop below*/
                tmpBound = GetVariableValue(varID);

                /* Feasible region */
                problem.SolutionStatistics.FeasibleBoundChecks++;
                // When another variable's optimal value lies at one of its bounds, that bound is
                // reached at a feasible point, so it is stored as final. The later check for that
                // variable then hits the skip test and saves one optimization.
                foreach (COptQuestVariable tempVar in vars)
                {
                    if (theVar != tempVar)
                    {
                        int otherVariableNumber = tempVar.getNetlipID();
                        double value = GetVariableValue(otherVariableNumber);

                        /* Make sure we're only dealing in continuous space */
                        if (tempVar is COptQuestDiscreteVariable)
                        {
                            // The optimizer reports discrete variables as a step count, which is
                            // mapped back to a real value. For example, 3 steps of 0.5 above a
                            // lower bound of 2 gives 3.5.
                            value = value * tempVar.GetStepSize() + tempVar.GetLowerBound();
                        }

                        /* if the solution is at a bound, we can't learn anything!*/
                        if (SearchEngine.IsNear(value, tempVar.GetLowerBound()))
                        {
                            newLowerBound[otherVariableNumber] = tempVar.GetLowerBound();
                        }
                        if (SearchEngine.IsNear(value, tempVar.GetUpperBound()))
                        {
                            newUpperBound[otherVariableNumber] = tempVar.GetUpperBound();
                        }
                    }
                }
            }
            else
            {
                // An unbounded result counts as a feasible check, but it has no finite optimum, so
                // the current bound is kept.
                if (IsUnbounded())
                {
                    problem.SolutionStatistics.FeasibleBoundChecks++;
                    if (boundType == BoundType.Upper)
                    {
                        newUpperBound[varID] = currentBound;
                    }
                    else
                    {
                        newLowerBound[varID] = currentBound;
                    }
                    return;
                }
                else
                {
                    // No feasible point exists within the current ranges, so the current bound is
                    // kept and the infeasible counter rises.
                    problem.SolutionStatistics.InfeasibleBoundChecks++;
                    /* Infeasible solution */
                    if (boundType == BoundType.Upper)
                    {
                        newUpperBound[varID] = currentBound;
                    }
                    else
                    {
                        newLowerBound[varID] = currentBound;
                    }
                    return;
                }
            }
            // Reached only after a feasible optimum, so tmpBound is set. ToUpperBound and
            // ToLowerBound convert discrete steps and clamp the result inside the variable's
            // current bounds.
            if (boundType == BoundType.Upper)
            {
                newUpperBound[varID] = ToUpperBound(theVar, tmpBound);
            }
            else
            {
                newLowerBound[varID] = ToLowerBound(theVar, tmpBound);
            }
        }

        /// <summary>
        /// Writes the candidate bounds as working bounds. A variable whose candidates crossed is
        /// counted and its working bounds are left unchanged. For each exclusive range, bounds
        /// lying near the range's ends are snapped onto them. Then any bound inside the range is
        /// pushed out: a lower bound moves up to the high end and an upper bound down to the low
        /// end. For example, with range (3, 5) a lower bound of 4 becomes 5.
        /// </summary>
        private void ApplyBounds(IList<COptQuestVariable> vars, double[] newLowerBound, double[] newUpperBound)
        {
            /* now set the ranges to the new bounds */
            foreach (COptQuestVariable variable in vars)
            {
                int variableNumber = variable.getNetlipID();
                if (newUpperBound[variableNumber] < newLowerBound[variableNumber])
                {
                    problem.SolutionStatistics.CrossedBoundCount++;
                }
                else
                {
                    /* Check for 'exclusive' ranges - and change to upper or lower bound as appropriate */
                    if (variable.GetNumberOfExclusiveRanges() > 0)
                    {
                        double lowBound, highBound;
                        for (int i = 0; i < variable.GetNumberOfExclusiveRanges(); i++)
                        {
                            lowBound = variable.GetExclusiveLowerBoundAt(i);
                            highBound = variable.GetExclusiveUpperBoundAt(i);

                            /* Original low bound in the 'exclusive' range? */
                            if (SearchEngine.IsNear(newLowerBound[variableNumber], lowBound))
                            {
                                newLowerBound[variableNumber] = lowBound;
                            }
                            if (SearchEngine.IsNear(newLowerBound[variableNumber], highBound))
                            {
                                newLowerBound[variableNumber] = highBound;
                            }

                            /* Original upper bound in the 'exclusive' range? */
                            if (SearchEngine.IsNear(newUpperBound[variableNumber], lowBound))
                            {
                                newUpperBound[variableNumber] = lowBound;
                            }
                            if (SearchEngine.IsNear(newUpperBound[variableNumber], highBound))
                            {
                                newUpperBound[variableNumber] = highBound;
                            }

                            /* Lower region bound in the 'exclusive' range? */
                            if ((newLowerBound[variableNumber] > (lowBound + SearchEngine.Tolerance))
                               && (newLowerBound[variableNumber] < (highBound - SearchEngine.Tolerance)))
                            {
                                newLowerBound[variableNumber] = highBound;
                            }

                            /* Upper region bound in the 'exclusive' range? */
                            if ((newUpperBound[variableNumber] > (lowBound + SearchEngine.Tolerance))
                               && (newUpperBound[variableNumber] < (highBound - SearchEngine.Tolerance)))
                            {
                                newUpperBound[variableNumber] = lowBound;
                            }
                        }

                        // Pushing bounds out of an exclusive range can cross them. For example,
                        // both bounds at 4 in range (3, 5) become lower 5 and upper 3, leaving no
                        // allowed value, so an exception is thrown.
                        if (newLowerBound[variableNumber] > newUpperBound[variableNumber] + SearchEngine.Tolerance)
                        {
                            throw new COptQuestException(-1202);
                        }
                    }

                    variable.SetWorkingLowerBound(newLowerBound[variableNumber]);
                    variable.SetWorkingUpperBound(newUpperBound[variableNumber]);
                }
            }
        }

        /// <summary>
        /// Converts a solver value to a lower bound. Discrete step counts become real values,
        /// values near the variable's lower bound snap onto it, and Math.Max keeps the result from
        /// falling below that bound.
        /// </summary>
        private double ToLowerBound(COptQuestVariable variable, double currentValue)
        {
            double newLower = currentValue;
            if (variable is COptQuestDiscreteVariable)
            {
                newLower = newLower * variable.GetStepSize() + variable.GetLowerBound();
            }
            if (SearchEngine.IsNear(newLower, variable.GetLowerBound()))
            {
                newLower = variable.GetLowerBound();
            }
            newLower = System.Math.Max(variable.GetLowerBound(), newLower);
            return newLower;
        }

        /// <summary>
        /// Mirrors ToLowerBound for upper bounds, snapping onto the variable's upper bound and
        /// clamping with Math.Min.
        /// </summary>
        private double ToUpperBound(COptQuestVariable variable, double currentValue)
        {
            double newUpper = currentValue;
            if (variable is COptQuestDiscreteVariable)
            {
                newUpper = newUpper * variable.GetStepSize() + variable.GetLowerBound();
            }
            if (SearchEngine.IsNear(newUpper, variable.GetUpperBound()))
            {
                newUpper = variable.GetUpperBound();
            }
            newUpper = System.Math.Min(variable.GetUpperBound(), newUpper);
            return newUpper;
        }

        /// <summary>
        /// Uses a numerical method to determine whether the constraints are feasible.
        /// </summary>
        /// <returns> true if it is feasible</returns>
        internal virtual bool IsConstraintFeasible()
        {
            // Without constraints no optimization is run and the answer is true.
            if (!problem.HasConstraints())
            {
                return true;
            }

            /* Solve for the minimum contraint value*/
            SetMinimize();
            // All coefficients are set to 1 before the minimization, so the objective is the plain
            // sum of the variables. Whether that problem is feasible is the result; its value is
            // ignored.
            foreach (COptQuestVariable var in variables)//' This needs to be set every time because the constraint changes 
            {
                SetObjectiveCoefficient(var.getNetlipID(), 1.0);
            }
            Optimize("Netlip Init Is Constraint Feasible");
            return IsFeasible();
        }

        internal virtual void TightenBoundsFromSum()
        {
            // The NaN test stops here when ComputeModelBounds left either value NaN, as happens
            // after an early return for a model without constraints on the first call.
            ComputeModelBounds();
            if (System.Double.IsNaN(modelUpperBound.Value) || System.Double.IsNaN(modelLowerBound.Value))
            {
                return;
            }

            IList<COptQuestVariable> vars = problem.GetVariablesByType(VariableClassifier.AllVariables);

            double[] newLowerBound = new double[vars.Count + 1];
            double[] newUpperBound = new double[vars.Count + 1];

            // Lower bounds are kept as they are; only upper bounds are tightened.
            foreach (COptQuestVariable variable in vars)
            {
                int vNum = variable.getNetlipID();
                newLowerBound[vNum] = variable.GetLowerBound();
                if (variable.isZeroOne() || variable is COptQuestEnumerationVariable)
                {
                    /* Just use the upper bound because it's feasible (we checked it in order for this to be feasible) */
                    newUpperBound[vNum] = variable.GetUpperBound();
                }
                else
                {
                    // No variable can exceed the maximum sum plus what the negative lower bounds
                    // can subtract. For example, a maximum sum of 10 with lower bounds -2 and -3
                    // gives modelLowerBound 5 and a cap of 15; the smaller of that cap and the
                    // current upper bound is kept.
                    double tBound = ToUpperBound(variable, modelUpperBound.Value + modelLowerBound.Value);
                    newUpperBound[vNum] = System.Math.Min(variable.GetUpperBound(), tBound);
                }
            }

            ApplyBounds(vars, newLowerBound, newUpperBound);
        }

        /// <summary>
        /// Maximizes the sum of all variables, each with coefficient 1. While setting the
        /// coefficients it adds up the negative lower bounds and then negates the total. The
        /// maximum sum is stored only for a feasible, bounded optimum; otherwise modelUpperBound
        /// keeps its earlier value.
        /// </summary>
        private void ComputeModelBounds()
        {
            if (!problem.HasConstraints())
            {
                return;
            }

            // Reset to 0 on each call so the negative lower bounds are summed afresh.
            modelLowerBound = 0.0;

            SetMaximize();
            foreach (COptQuestVariable var in variables)//' This needs to be set every time because the constraint changes 
            {
                SetObjectiveCoefficient(var.getNetlipID(), 1.0);
                if (var.GetLowerBound() < 0)
                {
                    modelLowerBound = modelLowerBound + var.GetLowerBound();
                }
            }
            Optimize("Netlip Init Sum Upper Bound");
            modelLowerBound = modelLowerBound * -1;

            /* Upper bound is sum of the returned value of all variables at upper bounds */
            if (IsFeasible() && !IsUnbounded())
            {
                modelUpperBound = SumVariableValues();
            }
        }

        /// <summary>
        /// Adds the solver values of all variables as read after Optimize.
        /// </summary>
        private System.Nullable<double> SumVariableValues()
        {
            double tSol = 0;
            foreach (COptQuestVariable var in variables)
            {
                tSol = tSol + GetVariableValue(var.getNetlipID());
            }
            return new System.Nullable<double>(tSol);
        }

        private enum BoundType : int
        {
            Upper = 0,
            Lower = 1,
        }
    }
}
