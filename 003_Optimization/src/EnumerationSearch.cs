using System;
using System.Collections.Generic;
using System.Linq;
using com.qualavan.optquest;

namespace Optimization
{
    /**
     * Strategy to enumerate all 0-1 combinations of variables
     */
    internal class EnumerationSearch : SolutionGenerator
    {
        private IList<COptQuestVariable> m_vars;
        private double[] m_valueArray;
        private int m_acceptedCount;
        /// <summary>
        /// This state outlives a single Generate call. Indices and subset positions kept here let
        /// each call resume where the previous one stopped.
        /// </summary>
        private EnumerationState m_data;

        /// <summary>
        /// The enumeration state is supplied by the caller, so progress is kept across instances
        /// that share it.
        /// </summary>
        internal EnumerationSearch(SearchEngine def, double varPrecision, EnumerationState enumerationData)
            : base(def, varPrecision)
        {
            m_data = enumerationData;
        }

        // Used to verify if this strategy can enumerate the
        // decision domain
        //
        protected internal override bool IsEnabled()
        {
            return m_data.IsEnabled;
        }

        /**
         * Enumeration technique that systematically generates values
         * for all variables, using a brute force nested loop approach.
         * This technique generates the entire search space.
         */
        public override void Generate()
        {
            if (!IsEnabled())
            {
                return;
            }
            if (definition.IsStopRequested())
            {
                return;
            }

            variablePrecision = searchParameters.ENDING_VARIABLE_PRECISION;
            m_vars = definition.GetVariablesByType(VariableClassifier.SearchVariables);

            // The whole grid is enumerated when it fits within the iteration limit, or as a
            // fallback after the pseudo-random scan has given up.
            if (definition.GetCombinationCount() <= definition.GetIterationLimit() || m_data.ScanExhausted)
            {
                //generate solutions for the whole search space
                //
                initializeEnumerationDataIfNecessary();
                // Enumeration goes in batches. It stops once more than ENUM_SUBSET_MAX_TRUE
                // solutions wait unevaluated, and a later Generate call continues it.
                while (definition.GetUnevaluatedSolutions().GetCount() <= searchParameters.ENUM_SUBSET_MAX_TRUE
                    && !definition.IsEnumerationComplete)
                {
                    // The counter is reset per batch, so each enumerate() call accepts at most
                    // ENUM_SUBSET_MAX_TRUE solutions.
                    m_acceptedCount = 0;
                    // This is true only when the nested loops ran to the end without a stop or the
                    // batch cap.
                    definition.IsEnumerationComplete = enumerate();
                    if (definition.IsStopRequested())
                    {
                        return;
                    }
                }
                return;
            }
            else
            {
                // Subsets of variables set to their upper bound are enumerated only when the size
                // stays within UpperBound and an earlier round has not found the count too large.
                if (!m_data.SubsetTooLarge && definition.IsFixedRange && m_data.SubsetSize <= definition.UpperBound)
                {
                    // SELECT combinations of Ones by looking at a different subset of binary ones
                    // each time. The subset size grows by one with each new round of enumeration.
                    //
                    if (m_data.SubsetComplete)
                    {
                        // A negative size means no subset round has started yet. The first round
                        // starts at LowerBound, but never below 1.
                        if (m_data.SubsetSize < 0)
                        {
                            // a subset holds at least one One (no index array is empty)
                            m_data.SubsetSize = Math.Max(definition.LowerBound, 1);
                        }
                        else
                        {
                            m_data.SubsetSize += 1;
                        }

                        // All subset sizes up to UpperBound have been done.
                        if (m_data.SubsetSize > definition.UpperBound)
                        {
                            definition.IsEnumerationComplete = true; // Indicates that we can't enumerate or we have enumerated all we should.
                            return;
                        }

                        // The quotient is C(n, k), the number of k-element subsets of n variables:
                        // enumerationSize(n, n+1-k) is n!/(n-k)! and enumerationSize(k, 1) is k!.
                        // For n = 5 and k = 2 this is (4*5) / (1*2) = 10. Doubles are used because
                        // these products soon exceed an int.
                        if (enumerationSize(m_vars.Count, m_vars.Count + 1 - m_data.SubsetSize) / enumerationSize(m_data.SubsetSize, 1) > definition.GetIterationLimit())
                        {
                            // Nothing is enumerated this call. The flag makes later calls take the
                            // pseudo-random scan branch.
                            m_data.SubsetTooLarge = true;
                            return;
                        }

                        // The first subset of size k is {0, 1, ..., k-1}.
                        m_data.SubsetIndices = new int[m_data.SubsetSize];
                        for (int i = 0; i < m_data.SubsetSize; i++)
                        {
                            m_data.SubsetIndices[i] = i;
                        }

                        // prepare for enumeration
                        m_data.SubsetComplete = false;
                    }
                    while (definition.GetUnevaluatedSolutions().GetCount() <= searchParameters.ENUM_SUBSET_MAX_TRUE
                        && !m_data.SubsetComplete)
                    {
                        m_acceptedCount = 0; // this is reset per combination of Ones

                        m_data.SubsetComplete = enumerateSubset();
                    }
                }
                else
                {
                    // neither large, nor small
                    if (!m_data.ScanExhausted)
                    {
                        doPseudoRandomScan();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the product of the integers n2..n1, inclusive. The result is 1 when n2 &gt; n1.
        /// </summary>
        private static double enumerationSize(int n1, int n2)
        {
            double product = 1;

            for (int i = n2; i <= n1; i++)
            {
                product *= i;
            }

            return product;
        }

        private void initializeEnumerationDataIfNecessary()
        {
            if (m_data.IsInitialized)
            {
                return;
            }
            m_data.IsInitialized = true;

            int numVars = m_vars.Count;
            m_data.Values = new double[numVars][];
            int j;
            int i = 0;
            foreach (COptQuestVariable var in m_vars)
            {
                j = 0;
                // The candidate values of a permutation variable are the positions 1..n of its
                // group.
                if (var is COptQuestPermutationVariable)
                {
                    COptQuestPermutationVariable pv = (COptQuestPermutationVariable)var;
                    PermutationGroupReader p = new PermutationGroupReader(definition.PermutationGroups[pv.GetGroupIndex()]);
                    // number of possible permutations
                    m_data.Values[i] = new double[p.GetVariableCount()];
                    for (int k = 0; k < p.GetVariableCount(); k++)
                    {
                        m_data.Values[i][k] = k + 1;
                    }
                }
                else if (var is COptQuestEnumerationVariable)
                {
                    m_data.Values[i] = new double[var.GetValueCount()];
                    List<double> enumerationValues = ((COptQuestEnumerationVariable)var).GetValues();
                    for (int k = 0; k < enumerationValues.Count; k++)
                    {
                        m_data.Values[i][k] = enumerationValues[k];
                    }
                }
                else if (var.allowsOnlyZeroes())
                {
                    // A variable that allows only zeroes has a single candidate, its lower bound.
                    m_data.Values[i] = new double[1];
                    m_data.Values[i][0] = var.GetLowerBound();
                }
                else if (var.isBinary())
                {
                    m_data.Values[i] = new double[2];
                    m_data.Values[i][0] = var.GetLowerBound();
                    m_data.Values[i][1] = var.GetUpperBound();
                }
                else if (SearchEngine.IsNear(var.GetLowerBound(), var.GetUpperBound()))
                {
                    // Bounds that are near-equal are treated as a single value.
                    m_data.Values[i] = new double[1];
                    m_data.Values[i][0] = var.GetLowerBound();
                }
                else
                {
                    m_data.Values[i] = new double[var.GetValueCount()];
                    for (j = 0; j < m_data.Values[i].Length; j++)
                    {
                        // The values are lower + j*step. With lower 2, step 0.5 and 3 values, this
                        // gives 2, 2.5, 3.
                        m_data.Values[i][j] = var.GetLowerBound() + j * var.GetStepSize();
                    }
                }
                i++;
            }

            // initialize progress data
            m_data.Indices = new int[numVars];
            // The last index starts at -1 so that the first leaf loop begins at value 0. On later
            // calls, startIndex = Indices + 1 resumes after the last value tried.
            m_data.Indices[numVars - 1] = -1;
        }

        private bool enumerate()
        {
            // The buffer is rebuilt on each call. Every leaf fills all of its entries before
            // evaluation.
            m_valueArray = new double[m_vars.Count];

            try
            {
                return enumerateNestedLoops(0);
            }
            catch (Exception e)
            {
                // Any failure is reported as a COptQuestException with code -10000, after the
                // trace is printed.
                Console.WriteLine(e.ToString());
                Console.Write(e.StackTrace);
                throw new COptQuestException(
                    -10000, "CEnumeration: Enumerations encounter an error while building solutions");
            }
        }
        /**
         * Recursively builds all solution vectors for the given set of variables and current
         * index of the current nested for loop.
         * @param varIndex index of the current nested for loop
         * @return false if construction stops, true if it continues
         */
        private bool enumerateNestedLoops(int varIndex)
        {
            if (definition.IsStopRequested())
            {
                return false;
            }
            if (varIndex < m_data.Values.Length - 1)
            {
                for (int i = 0; i < m_data.Values[varIndex].Length; i++)
                {
                    // Values below the saved index were covered before an earlier stop. Skipping
                    // them lets a resumed call go on from where it stopped.
                    if (i >= m_data.Indices[varIndex])
                    {
                        m_data.Indices[varIndex] = i;
                        if (!enumerateNestedLoops(varIndex + 1))
                        {
                            return false;
                        }
                    }
                }
                m_data.Indices[varIndex] = 0;
            }
            else
            {
                // The last index stored is the last value tried, so the leaf loop resumes at the
                // next value instead of repeating it.
                int startIndex = m_data.Indices[varIndex] + 1;
                int numPossibleValue = m_data.Values[varIndex].Length;
                for (int i = startIndex; i < numPossibleValue; i++)
                {
                    m_data.Indices[varIndex] = i;
                    for (int j = 0; j < m_data.Indices.Length; j++)
                    {
                        m_valueArray[j] = m_data.Values[j][m_data.Indices[j]];
                    }

                    // evaluate the solution
                    if (evaluateValues(m_valueArray))
                    {
                        m_acceptedCount++;
                    }

                    // Returning false unwinds every level and leaves Indices in place. The call
                    // reports "not complete", and the next enumerate() call resumes from this
                    // point.
                    if (m_acceptedCount >= searchParameters.ENUM_SUBSET_MAX_TRUE)
                    {
                        return false;
                    }
                }
                m_data.Indices[varIndex] = -1;
            }
            return true;
        }

        private bool evaluateValues(double[] values)
        {
            Solution decision = new Solution(definition);
            for (int i = 0; i < m_vars.Count; i++)
            {
                // Values are given in the same order as m_vars, which is the order used to build
                // m_data.Values.
                decision.setVariableValue(m_vars[i], values[i]);
            }

            // Only check feasibility before evaluation when asked.
            if (problemVariables.HasPermutationVariables() && !SolutionOperators.IsFeasiblePermutation(definition, decision))
            {
                // Do not evaluate
                return false;
            }

            SolutionInfo solutionInfo = new SolutionInfo(
                9, definition.CurrentIteration, solutionPool.GetSolutions());

            decision.setSolutionInfo(solutionInfo);

            return TryAcceptSolution(decision);
        }

        private void doPseudoRandomScan()
        {
            // Dictionary for tracking bucket info
            IDictionary<COptQuestVariable, int> varsBucketNumMap;

            // Dictionary for tracking the number of times a particular
            //  value for each variable has been generated.  Need to use an
            //  index here for each potential enumeration value
            IDictionary<COptQuestVariable, int[]> varsValueIndexValueCountMap =
                new Dictionary<COptQuestVariable, int[]>();

            // Dictionary for tracking the bucket count for each variable
            varsBucketNumMap = new Dictionary<COptQuestVariable, int>();

            // Make a value count array and bucket count map for each variable
            foreach (COptQuestVariable var in m_vars)
            {
                int[] valueCounts = new int[var.GetValueCount()];
                for (int i = 0; i < valueCounts.Length; i++)
                {
                    // Counts start at 1, so all values are equally likely on the first pick.
                    valueCounts[i] = 1;
                }
                varsValueIndexValueCountMap[var] = valueCounts;

                varsBucketNumMap[var] = var.GetValueCount();
            }

            int generatedSolutionCount = 0;
            int constructionFailureCount = 0;

            // while looking for feasible solutions...
            bool optimistic = true;
            while (generatedSolutionCount < searchParameters.ENUM_SUBSET_MAX_PSEUDO)
            {
                // ...build a solution vector
                Solution decision = new Solution(definition);
                foreach (COptQuestVariable var in m_vars)
                {
                    double theVal;
                    // A variable with a single value is fixed at its lower bound and adds nothing
                    // to the value counts.
                    if (var.GetValueCount() == 1)
                    {
                        theVal = var.GetLowerBound();

                        decision.setVariableValue(var, theVal);
                    }
                    else if (var.isZeroOne())
                    {
                        // 0-1 variable
                        if (definition.RandomSource.NextBoolean())
                        {
                            decision.setVariableValue(var, 0);
                        }
                        else
                        {
                            decision.setVariableValue(var, 1);
                        }
                    }
                    else
                    {
                        // any other var...
                        // ...determine the likelihood of choosing each possible value
                        int valueCount = var.GetValueCount();
                        double[] relativeProbabilities = new double[valueCount];

                        int[] valueCounts = varsValueIndexValueCountMap[var];

                        // Values that have not been chosen much before
                        //  are relatively more likely to be chosen now.
                        double maxValueCount = 0;
                        maxValueCount = Combinatorics.ArrayMax(valueCounts);
                        double sum = 0;
                        for (int i = 0; i < valueCount; i++)
                        {
                            // Weights are max+1-count, so the least-chosen value weighs most and
                            // every value weighs at least 1. For counts [1,3,2], max is 3, weights
                            // are [3,1,2] and the probabilities are [0.5, 0.167, 0.333].
                            relativeProbabilities[i] = maxValueCount + 1 - valueCounts[i];
                        }
                        sum = Combinatorics.ArraySum(relativeProbabilities);
                        for (int i = 0; i < valueCount; i++)
                        {
                            relativeProbabilities[i] = relativeProbabilities[i] / sum;
                        }

                        // For a non-enumeration variable, the index maps to lower + step*index,
                        // which is the same grid built in initializeEnumerationDataIfNecessary.
                        int valIndex = definition.RandomSource.PickIndex(relativeProbabilities, valueCount);
                        // Trust this variable to provide the value from the variable
                        // or map the point -> variable range -> value in the variable.
                        if (var is COptQuestEnumerationVariable)
                        {
                            // Can trust the enumeration variable to manage the
                            //  relationship between index and value.
                            theVal
                                = ((COptQuestEnumerationVariable) var).GetValue(valIndex);
                        }
                        else
                        {
                            // Can trust everyone else to build ranges exactly
                            //  [a + si for i = 0, ..., b - a / s]
                            theVal = var.GetLowerBound() + var.GetStepSize() * valIndex;
                        }

                        // Set the variable value...
                        decision.setVariableValue(var, theVal);
                        // ...and update the tracking.
                        valueCounts[valIndex]++;

                        // track bucket counts for variables
                        varsBucketNumMap[var] = varsBucketNumMap[var] + 1;
                    }
                } //end for each var

                SolutionInfo solutionInfo = new SolutionInfo(
                    9,
                    definition.CurrentIteration, solutionPool.GetSolutions());

                decision.setSolutionInfo(solutionInfo);

                bool feasible;

                // Optimistic mode checks permutation feasibility first and then uses
                // TryAcceptSolution. Normal mode uses TryAddSolution.
                if (optimistic)
                {
                    // evaluate this point, if its groups are permutations (as in evaluateValues)
                    feasible = SolutionOperators.IsFeasiblePermutation(definition, decision) && TryAcceptSolution(decision);
                }
                else
                {
                    // Normal
                    feasible = TryAddSolution(decision);
                }

                if (feasible)
                {
                    // Only successful points count toward ENUM_SUBSET_MAX_PSEUDO.
                    generatedSolutionCount++;
                }
                else
                {
                    constructionFailureCount++;
                }

                // track construction failures
                if (constructionFailureCount > definition.GetIterationLimit())
                {
                    if (optimistic)
                    {
                        // switch to normal mode
                        //
                        constructionFailureCount = 0;
                        optimistic = false;
                    }
                    else
                    {
                        m_data.ScanExhausted = true;
                        return;
                    }
                }
            } // while
        }

        private bool enumerateSubset()
        {
            // The first index of a k-subset can go no higher than Count - k, because k-1 larger
            // indices must follow it.
            for (int num = m_data.SubsetIndices[0]; num <= variables.Count - m_data.SubsetSize; num++)
            {
                if (!enumerateSubsetNestedLoops(0, num))
                {
                    return false;
                }
            }

            return true;
        }

        /**
         * Builds all subsets of solution vectors for the given set of variables,
         * indices of the current nested for loop, and the starting index of the
         * first for loop.
         * @param varIndex index of the current nested for loop
         * @param varNumber index of the current binary variable to iterate
         * @return false if construction stops, true if it continues
         */
        private bool enumerateSubsetNestedLoops(int varIndex, int varNumber)
        {
            m_data.SubsetIndices[varIndex] = varNumber;
            if (varIndex < m_data.SubsetIndices.Length - 1)
            {
                // the next index follows this one; a resumed enumeration goes on from the next index it stopped at
                for (int iVar = Math.Max(m_data.SubsetIndices[varIndex] + 1, m_data.SubsetIndices[varIndex + 1]); iVar < variables.Count; iVar++)
                {
                    if (!enumerateSubsetNestedLoops(varIndex + 1, iVar))
                    {
                        return false;
                    }
                }
                // Resetting the next index to 0 makes the Max above fall back to current+1 on the
                // next pass.
                m_data.SubsetIndices[varIndex + 1] = 0;
                return true;
            }
            else
            {
                // the loop of the caller gives each last index: one subset here
                for (int iVar = m_data.SubsetIndices[varIndex]; iVar <= varNumber; iVar++)
                {
                    m_data.SubsetIndices[varIndex] = iVar;
                    // create decision;

                    Solution decision = new Solution(definition);
                    COptQuestVariable var = null;

                    // Every variable starts at its lower bound. Only the variables in the subset
                    // are raised to their upper bound below.
                    for (int i = 0; i < variables.Count; ++i)
                    {
                        var = variables[i];
                        decision.setVariableValue(var, var.GetLowerBound());
                    }
                    for (int i = 0; i < m_data.SubsetIndices.Length; ++i)
                    {
                        var = variables[m_data.SubsetIndices[i]];
                        decision.setVariableValue(var, var.GetUpperBound());
                    }

                    SolutionInfo solutionInfo = new SolutionInfo(
                        25, definition.CurrentIteration, solutionPool.GetSolutions());

                    decision.setSolutionInfo(solutionInfo);

                    // evaluate the decision
                    if (TryAcceptSolution(decision))
                    {
                        m_acceptedCount++;
                    }

                    // This cap works like the one in enumerateNestedLoops. SubsetIndices keeps the
                    // position, so enumerateSubset resumes there.
                    if (m_acceptedCount >= searchParameters.ENUM_SUBSET_MAX_TRUE)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
