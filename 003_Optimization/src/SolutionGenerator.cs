/*
 * Base class for solution generators. A subclass's Generate builds candidates and passes each one
 * to TryAddSolution or TryAcceptSolution, which decide whether it joins the definition's queue of
 * unevaluated solutions. TryAddSolution first repairs the candidate through PrepareSolution and
 * MapToFeasible: they check the permutation, set exclusive switch variables, map to feasibility
 * and, failing that, nudge one variable of a violated inequality at a time. A candidate that
 * matches a pending, suggested, elite or evaluated solution within variablePrecision is counted as
 * a duplicate instead. The history and reference set are fetched from the definition's search
 * algorithm at construction, so that algorithm must already exist.
 */
using System.Collections.Generic;

namespace Optimization
{
    // Abstract class for a solution generator
    internal abstract class SolutionGenerator
    {
        protected internal GeneratorOwnerState ownerSearch;
        protected internal SearchEngine definition;
        internal readonly SolutionList historyPool;
        internal readonly ReferenceSetManager solutionPool;
        /// <summary>
        /// Only the real variables of the definition; FixSwitchVariables, CopyDesignVariables and
        /// CreateFromMapper iterate this list.
        /// </summary>
        internal System.Collections.Generic.IList<com.qualavan.optquest.COptQuestVariable> variables;
        /// <summary>
        /// Chooses where StoreSolution puts new solutions: the queue head when true, the tail
        /// otherwise; set through SetHeadMode.
        /// </summary>
        private bool addAtHead;
        protected internal bool traceEnabled;
        /// <summary>
        /// Every solution this generator stored, plus the existing match for each duplicate met in
        /// TryAddSolution; exposed through GetGeneratedSolutions.
        /// </summary>
        private List<Solution> generatedSolutions = new List<Solution>();
        protected internal double variablePrecision;
        protected internal com.qualavan.optquest.COptQuestSearchParameters searchParameters;
        protected internal VariableClassifier problemVariables;
        protected internal SolutionGenerator(SearchEngine def, double variablePrecision)
        {
            definition = def;
            searchParameters = def.SearchParameters;
            this.variablePrecision = variablePrecision;

            problemVariables = def.VariableGroups;
            variables = problemVariables.GetVariables(VariableClassifier.RealVariables);

            historyPool = definition.GetSearchAlgorithm().GetHistoryPool();
            solutionPool = definition.GetSearchAlgorithm().GetSolutionPool();
        }
        public void SetOwner (GeneratorOwnerState d)
        {
            ownerSearch = d;
        }

        /// <summary>
        /// Returns true only when a prepared solution was stored. A failed preparation returns
        /// false with nothing recorded. A duplicate also returns false, but it bumps DuplicateCount
        /// and appends the matching existing solution to the generated list.
        /// </summary>
        public bool TryAddSolution (Solution newSol)
        {
            Solution prepared = PrepareSolution(newSol);

            if (prepared != null)
            {
                if (IsDuplicate(prepared))
                {
                    definition.SolutionStatistics.DuplicateCount++;
                    generatedSolutions.Add(FindDuplicate(prepared));
                }
                else
                {
                    StoreSolution(prepared);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when MapToFeasible fails. The selection group is mapped first. Unmapped
        /// values are saved only when premapped combination is on and zero-one variables exist. A
        /// mapped solution then gets mapToFeasibleWithoutMIP and, with UseGreedy set, a greedy pass
        /// on a copy.
        /// </summary>
        protected internal virtual Solution PrepareSolution (Solution sol)
        {
            sol.mapSelectionGroup();
            if (searchParameters.bCOMBINEPREMAPPED && problemVariables.HasZeroOneVariables())
            {
                sol.saveUnMapped();
            }

            if (MapToFeasible(sol))
            {
                sol.mapToFeasibleWithoutMIP();
                if (definition.UseGreedy)
                {
                    Solution sol2 = new Solution(definition);
                    sol2.copyValuesFrom(sol);

                    // mapToConstraints(-1) is repeated at most once per variable and stops at the
                    // first false; afterwards each variable index is tried in random order. The
                    // copy is returned only if it ends valid, otherwise the original mapped
                    // solution is.
                    for (int i = 0; i < definition.GetVariableCount(); i++)
                    {
                        if (!sol2.mapToConstraints(-1))
                        {
                            break;
                        }
                    }

                    SeededPermutation ord = new SeededPermutation();
                    ord.InitRandom(0, definition.GetVariableCount() - 1);
                    int variableIndex;
                    // The loop runs until DrawRandom returns a negative value.
                    while ((variableIndex = ord.DrawRandom()) >= 0)
                    {
                        sol2.mapToConstraints(variableIndex);
                    }

                    if (sol2.isValidSolution())
                    {
                        return sol2;
                    }
                }

                return sol;
            }

            return null;
        }

        /// <summary>
        /// Random values are assigned only when the permutation check fails; otherwise the solution
        /// is left as it is.
        /// </summary>
        private void EnsureFeasiblePermutation (Solution newSol)
        {
            if (!SolutionOperators.IsFeasiblePermutation(definition, newSol))
            {
                SolutionOperators.AssignRandomValues(definition, newSol);
            }
        }

        /// <summary>
        /// Unlike TryAddSolution, no repair is attempted here. The solution is dropped if its
        /// constraints are invalid or it is not a valid solution. A duplicate only bumps
        /// DuplicateCount and is not added to the generated list.
        /// </summary>
        protected internal bool TryAcceptSolution (Solution newSol)
        {
            newSol.mapSelectionGroup();

            if (!newSol.areConstraintsValid(false))
            {
                return false;
            }

            if (newSol.isValidSolution())
            {
                if (!IsDuplicate(newSol))
                {
                    StoreSolution(newSol);
                    return true;
                }
                else
                {
                    definition.SolutionStatistics.DuplicateCount++;
                }
            }

            return false;
        }

        /// <summary>
        /// Switch variables are set before the direct mapping is tried. Repair is attempted only
        /// for problems with exclusive variables. Each round changes one variable, re-fixes the
        /// switches and checks validity, and the attempt number feeds RepairConstraint's seed. With
        /// 5 variables, at most 5 rounds run: after the fifth fails, count becomes 6 and the method
        /// returns false. It also stops when no variable can be moved.
        /// </summary>
        protected internal bool MapToFeasible (Solution sol)
        {
            EnsureFeasiblePermutation(sol);

            if (problemVariables.HasExclusiveVariables())
            {
                FixSwitchVariables(sol);
            }

            if (sol.mapToFeasible(variablePrecision))
            {
                return true;
            }

            if (problemVariables.HasExclusiveVariables())
            {
                int count = 1;
                while (RepairConstraint(sol, count, null))
                {
                    FixSwitchVariables(sol);
                    if (sol.isValidSolution())
                    {
                        return true;
                    }
                    count++;
                    if (count > definition.GetVariableCount())
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Moves a variable up by one unit of its kind: a zero-one variable goes to 1, a discrete
        /// one moves up one step, an enumeration goes to its next value above, and any other
        /// variable moves by the constraint gap scaled by a random draw. Example: value 2, left
        /// side 10, right side 7 and a draw of 0.5 give 2 + 3 * 0.5 = 3.5. The result is capped at
        /// the upper bound.
        /// </summary>
        private double IncreaseValue (com.qualavan.optquest.COptQuestVariable theVar, double val, double rhs, double rhsUsedBySolution, SeededPermutation ord)
        {
            double newVal = 0;
            if (theVar.isZeroOne())
            {
                newVal = 1;
            }
            else if (theVar is com.qualavan.optquest.COptQuestDiscreteVariable)
            {
                newVal = (val + theVar.GetStepSize());
            }
            else if (theVar is com.qualavan.optquest.COptQuestEnumerationVariable)
            {
                newVal = ((com.qualavan.optquest.COptQuestEnumerationVariable)theVar).NextValueAbove(val);
            }
            else
            {
                newVal = (val + (System.Math.Abs(rhsUsedBySolution - rhs) * ord.NextDouble()));
            }

            if (newVal > theVar.GetUpperBound())
            {
                newVal = theVar.GetUpperBound();
            }

            return newVal;
        }

        /// <summary>
        /// Mirrors IncreaseValue downward: 0, one step down, the next enumeration value below, or
        /// the gap times a random draw subtracted. The result is clamped to the lower bound.
        /// </summary>
        private double DecreaseValue (com.qualavan.optquest.COptQuestVariable theVar, double val, double rhs, double rhsUsedBySolution, SeededPermutation ord)
        {
            double newVal = 0;
            if (theVar.isZeroOne())
            {
                newVal = 0;
            }
            else if (theVar is com.qualavan.optquest.COptQuestDiscreteVariable)
            {
                newVal = (val - theVar.GetStepSize());
            }
            else if (theVar is com.qualavan.optquest.COptQuestEnumerationVariable)
            {
                newVal = ((com.qualavan.optquest.COptQuestEnumerationVariable)theVar).NextValueBelow(val);
            }
            else
            {
                newVal = (val - (System.Math.Abs(rhsUsedBySolution - rhs) * ord.NextDouble()));
            }

            if (newVal < theVar.GetLowerBound())
            {
                newVal = theVar.GetLowerBound();
            }

            return newVal;
        }

        /// <summary>
        /// Makes at most one change. It skips equality constraints and looks in random order for an
        /// inequality violated by more than 0.00001. It then walks that constraint's variables in
        /// random order and moves the first one that can move the helpful way. The seed is derived
        /// from iteration, so each attempt number gets its own order. var, when given, is skipped
        /// by ID. Returns false when nothing was moved.
        /// </summary>
        protected internal bool RepairConstraint (Solution sol, int iteration, com.qualavan.optquest.COptQuestVariable var)
        {
            SeededPermutation ord = new SeededPermutation(3489 * iteration);
            ord.InitRandom(0, definition.GetConstraintCount() - 1);
            int con;
            while ((con = ord.DrawRandom()) >= 0)
            {
                com.qualavan.optquest.COptQuestConstraint c = definition.GetConstraint(con);
                if ((c is com.qualavan.optquest.COptQuestEQConstraint))
                {
                    continue; // Skip equality constraints
                }

                double lhs = 0;
                double rhs = c.GetRHS();

                // Calculate the lhs
                foreach (ConstraintTerm i in c.getTerms())
                {
                    com.qualavan.optquest.COptQuestVariable theVar = i.getVariable();
                    lhs += (i.getCoefficient() * sol.getVariableValue(theVar));
                }

                // For a less-or-equal constraint the left side must drop. A positive coefficient
                // calls for decreasing its variable and a negative one for increasing it, and only
                // when the variable is not already at that bound.
                if (c is com.qualavan.optquest.COptQuestLEConstraint)
                {
                    if (lhs > (rhs + 0.00001))
                    {
                        ord.InitRandom(0, c.GetNumberOfVariables() - 1);
                        int varIndex;
                        while ((varIndex = ord.DrawRandom()) >= 0)
                        {
                            com.qualavan.optquest.COptQuestVariable vi = c.GetVariableAt(varIndex);
                            if ((var != null) && (var.getID() == vi.getID()))
                            {
                                continue; // Already tried this one
                            }

                            double value = sol.getVariableValue(vi);
                            double coef = c.GetCoefficientAt(varIndex);
                            if ((coef > 0) && (value > vi.GetLowerBound()))
                            {
                                double newValue = DecreaseValue(vi, value, rhs, lhs, ord);
                                sol.setVariableValue(vi, newValue);
                                return true;
                            }
                            else if ((coef < 0) && (value < vi.GetUpperBound()))
                            {
                                double newValue = IncreaseValue(vi, value, rhs, lhs, ord);
                                sol.setVariableValue(vi, newValue);
                                return true;
                            }
                        }
                    }
                }
                else if (c is com.qualavan.optquest.COptQuestGEConstraint)
                {
                    // The greater-or-equal case mirrors this: positive coefficients increase their
                    // variable, negative ones decrease it.
                    if (lhs < (rhs - 0.00001))
                    {
                        ord.InitRandom(0, c.GetNumberOfVariables() - 1);
                        int varIndex;
                        while ((varIndex = ord.DrawRandom()) >= 0)
                        {
                            com.qualavan.optquest.COptQuestVariable vi = c.GetVariableAt(varIndex);
                            if ((var != null) && (var.getID() == vi.getID()))
                            {
                                continue; // Already tried this one
                            }

                            double value = sol.getVariableValue(vi);
                            double coef = c.GetCoefficientAt(varIndex);
                            if ((coef > 0) && (value < vi.GetUpperBound()))
                            {
                                double newValue = IncreaseValue(vi, value, rhs, lhs, ord);
                                sol.setVariableValue(vi, newValue);
                                return true;
                            }
                            else if ((coef < 0) && (value > vi.GetLowerBound()))
                            {
                                double newValue = DecreaseValue(vi, value, rhs, lhs, ord);
                                sol.setVariableValue(vi, newValue);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each exclusive variable pairs a less-or-equal and a greater-or-equal constraint on its
        /// first variable. The method measures how far the current value overshoots each one and
        /// picks the side with the smaller overshoot, shifting the first variable by that
        /// overshoot. Example with both coefficients 1: value 8, LE right side 5 and GE right side
        /// 10 give 3 and 2. The GE side is smaller, so the switch becomes 1 and the value becomes
        /// 10.
        /// </summary>
        protected internal void FixSwitchVariables (Solution s)
        {
            OrExclusiveVariable binVar = null;
            com.qualavan.optquest.COptQuestConstraint in1 = null;
            com.qualavan.optquest.COptQuestConstraint in2 = null;
            double value = 0;

            foreach (com.qualavan.optquest.COptQuestVariable var in variables)
            {
                if ((var is OrExclusiveVariable))
                {
                    binVar = ((OrExclusiveVariable)var);
                    value = s.getVariableValue(binVar.GetFirstVariable());
                    in1 = binVar.GetConstraint(0);
                    in2 = binVar.GetConstraint(1);
                    double leftInterval1 = 0, rightInterval1 = 0;
                    // Expects only one var/coef in each constraint
                    if ((in1 is com.qualavan.optquest.COptQuestLEConstraint) && (in2 is com.qualavan.optquest.COptQuestGEConstraint))
                    {
                        leftInterval1 = ((value * in1.GetCoefficientAt(0)) - in1.GetRHS());
                        rightInterval1 = (in2.GetRHS() - (value * in2.GetCoefficientAt(0)));
                    }
                    else
                    {
                        // The constraints must come as less-or-equal first and greater-or-equal
                        // second; any other arrangement throws.
                        throw new com.qualavan.optquest.COptQuestException(-10000, "CSolutionGenerator: Constraint type incorrect");
                    }

                    bool wantZero = true;
                    if (leftInterval1 < rightInterval1)
                    {
                        wantZero = true;
                    }
                    else if (leftInterval1 > rightInterval1)
                    {
                        wantZero = false;
                    }
                    else
                    {
                        // Equal overshoots, including both being zero, are settled by a random
                        // bit.
                        if (definition.RandomSource.NextBit() == 1)
                        {
                            wantZero = false;
                        }
                        else
                        {
                            wantZero = true;
                        }
                    }

                    if (wantZero)
                    {
                        s.setVariableValue(binVar, 0);
                        // Compensate for original distance				
                        if (leftInterval1 > 0)
                        {
                            s.setVariableValue(binVar.GetFirstVariable(), (value - leftInterval1));
                        }
                    }
                    else
                    {
                        s.setVariableValue(binVar, 1);
                        // Compensate for original distance
                        if (rightInterval1 > 0)
                        {
                            s.setVariableValue(binVar.GetFirstVariable(), (value + rightInterval1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each design variable's value from the reference set's best; with no best yet,
        /// newSol is left unchanged.
        /// </summary>
        protected internal void CopyDesignVariables (Solution newSol)
        {
            foreach (com.qualavan.optquest.COptQuestVariable var in variables)
            {
                if ((var is com.qualavan.optquest.COptQuestDesignVariable) && (solutionPool.GetBestSolution() != null))
                {
                    newSol.setVariableValue(var, solutionPool.GetBestSolution().getVariableValue(var));
                }
            }
        }

        /// <summary>
        /// Constraint variables are skipped. For a discrete variable, the mapper value is read as a
        /// count of steps from the lower bound and snapped to the nearest step. Example: lower
        /// bound 10, step 2 and mapped value 3.4 give 16.8, then step (int)(0.5 + 3.4) = 3, so the
        /// value is 16. Other variables take the mapper value unchanged.
        /// </summary>
        internal Solution CreateFromMapper (SolutionMapper Mapper)
        {
            Solution newDesignSol = new Solution(definition);
            foreach (com.qualavan.optquest.COptQuestVariable var in variables)
            {
                if (var is OrConstraintVariable)
                {
                    // Skip constraint variables
                    continue;
                }

                // Otherwise, map the design variable into its value
                double designVal = Mapper.GetVariableValue(var.getNetlipID());
                if (var is com.qualavan.optquest.COptQuestDiscreteVariable)
                {
                    designVal = designVal * var.GetStepSize() + var.GetLowerBound();
                    int step = (int)(0.5 + (designVal - var.GetLowerBound()) / var.GetStepSize());
                    designVal = var.GetLowerBound() + step * var.GetStepSize();
                }
                newDesignSol.setVariableValue(var, designVal);
            }

            return newDesignSol;
        }

        /// <summary>
        /// Sums the number of matches for sol in the unevaluated list, the suggested list, the
        /// elite pool's stored replications and the definition's evaluated solutions.
        /// </summary>
        protected internal virtual int CountViolations (Solution sol)
        {
            int count1 = definition.GetUnevaluatedSolutions().CountEqualSolutions(sol);
            int count2 = definition.GetSuggestedSolutions().CountEqualSolutions(sol);
            int count3 = definition.GetElitePool().GetStoredReplicationCount(sol);
            int count4 = definition.CountMatchingSolutions(sol);

            return (count1 + count2 + count3 + count4);
        }

        /// <summary>
        /// Searches the same four sources as IsDuplicate, in the same order, and returns the first
        /// match found; returns null if none matches.
        /// </summary>
        protected internal virtual Solution FindDuplicate (Solution newSol)
        {
            Solution s = null;
            if ((s = definition.GetUnevaluatedSolutions().FindDuplicate(newSol, variablePrecision)) != null)
            {
                return s;
            }
            if ((s = definition.GetSuggestedSolutions().FindDuplicate(newSol, variablePrecision)) != null)
            {
                return s;
            }
            if ((s = definition.GetElitePool().FindSimilar(newSol, variablePrecision)) != null)
            {
                return s;
            }
            if ((s = definition.FindSolution(newSol, variablePrecision)) != null)
            {
                return s;
            }

            return null;
        }

        /// <summary>
        /// Checks the pending queue, then suggested solutions, the elite pool and the definition's
        /// evaluated solutions, all within variablePrecision, stopping at the first hit.
        /// </summary>
        protected internal virtual bool IsDuplicate (Solution newSol)
        {
            if (definition.GetUnevaluatedSolutions().ContainsDuplicate(newSol, variablePrecision))
            {
                return true;
            }
            if (definition.GetSuggestedSolutions().ContainsDuplicate(newSol, variablePrecision))
            {
                return true;
            }
            if (definition.GetElitePool().ContainsDuplicate(newSol, variablePrecision))
            {
                return true;
            }
            if (definition.ContainsSolution(newSol, variablePrecision))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The queue position follows addAtHead. Every stored solution is counted in
        /// StoredSolutionCount and appended to the generated list.
        /// </summary>
        protected internal virtual void StoreSolution (Solution sol)
        {
            if (addAtHead)
            {
                definition.GetUnevaluatedSolutions().InsertSolutionAtHead(sol); // Add it at the start
            }
            else
            {
                definition.GetUnevaluatedSolutions().AddSolution(sol);
            }
            definition.SolutionStatistics.StoredSolutionCount++;
            generatedSolutions.Add(sol);
        }

        /// <summary>
        /// Affects only later StoreSolution calls; solutions already queued keep their place.
        /// </summary>
        protected internal void SetHeadMode (bool head)
        {
            addAtHead = head;
        }
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later additions and their own
        /// changes persist.
        /// </summary>
        protected internal System.Collections.Generic.IList<Solution> GetGeneratedSolutions ()
        {
            return generatedSolutions;
        }

        /// <summary>
        /// Subclasses produce candidates here and report through IsEnabled whether the generator
        /// should run.
        /// </summary>
        public abstract void Generate ();
        protected internal abstract bool IsEnabled ();
    }
}
