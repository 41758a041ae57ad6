/*
 * Builds and summarizes a list of solution wrappers drawn either from a search engine's elite pool
 * or from a given list of engine solutions. LoadSolutionSet replaces the list by pulling pool
 * entries in the requested order, passing them through the optional filter and stopping at the
 * requested count, so the filter must be set before loading. CalculateStatistic collects one
 * variable or objective value per solution and maps a numeric statistic code to an
 * Optimization.Statistics routine. CalculateSensitivity scores how narrow the spread of those
 * values is compared with a reference range. Every calculation throws -15300 when the list is
 * empty.
 */
using System.Collections.Generic;
using System;

namespace com.qualavan.optquest
{


    public class COptQuestSolutionSet {
	

        /// <summary>
        /// The engine supplies the elite pool for loading and sensitivity, and the objective
        /// direction used by statistic 10.
        /// </summary>
        private Optimization.SearchEngine searchEngine;
	
        /// <summary>
        /// These order codes choose which elite-pool accessor LoadSolutionSet uses.
        /// </summary>
        public const int ORDER_NTHBEST = 0;
		
        public const int ORDER_ITERATION = 1;
	
        public const int ORDER_DONTCARE = 2;


	
        /// <summary>
        /// The list starts empty, so a set that has not been loaded reports 0 solutions.
        /// </summary>
        private List<COptQuestSolution> solutions = new List<COptQuestSolution>();

        /// <summary>
        /// A value of -1 means there is no cap on the number of loaded solutions.
        /// </summary>
        private int maxSolutions = - 1;
	
        private int orderBy;
	
        private ISolutionFilter solutionFilter;

        internal COptQuestSolutionSet(Optimization.SearchEngine def)
        {
            searchEngine = def;
        }
	
    	
        internal COptQuestSolutionSet(List<Optimization.Solution> solutionArray)
        {
            // Empty input returns early, which leaves the list empty and searchEngine unassigned.
            // Otherwise the engine is taken from the first solution.
            if (solutionArray.Count == 0)
            {
                return ;
            }
            solutions = new List<COptQuestSolution>();
            foreach (Optimization.Solution sol in solutionArray)
            {
                var s = new COptQuestSolution(sol);
                solutions.Add(s);
            }
            searchEngine = solutionArray[0].engine;
        }

        /// <summary>
        /// The filter is only consulted during LoadSolutionSet, and solutions already loaded are
        /// not filtered again.
        /// </summary>
        public virtual void SetSolutionFilter(ISolutionFilter userFilter)
        {
            solutionFilter = userFilter;
        }

        public virtual int GetNumberOfSolutions()
        {
            return solutions.Count;
        }

        public virtual void LoadSolutionSet(int numSolutions, int orderBy)
        {
            // Each load starts a new list and discards earlier contents.
            solutions = new List<COptQuestSolution>();
            maxSolutions = numSolutions;
            this.orderBy = orderBy;
            COptQuestSolution sol = null;
            Optimization.EvaluatedSolutionManager solSet = searchEngine.GetElitePool();
            // Nth-best and iteration lookups are 1-based, while GetSolutionAt is 0-based, hence i
            // - 1. For example, with 3 pool entries i runs from 1 to 3, and ORDER_DONTCARE reads
            // positions 0 to 2.
            for (int i = 1; i <= solSet.GetCount(); i++)
            {
                switch (this.orderBy)
                {
                    case ORDER_NTHBEST:
                        sol = new COptQuestSolution(solSet.GetNthBest(i));
                        break;
					
                    case ORDER_ITERATION:
                        sol = new COptQuestSolution(solSet.GetByIteration(i));
                        break;
					
                    case ORDER_DONTCARE:
                        sol = new COptQuestSolution(solSet.GetSolutionAt(i - 1));
                        break;
					
                }
                if (sol == null)
                {
                    throw new COptQuestException(- 12001);
                }
                // A solution the filter rejects is skipped and does not count toward the cap.
                if (solutionFilter != null)
                {
                    if (solutionFilter.IncludeInSet(sol))
                    {
                        solutions.Add(sol);
                    }
                }
                else
                {
                    solutions.Add(sol);
                }
                // The cap is checked after each accepted solution. With numSolutions 5 and a pool
                // of 20, the loop stops as soon as 5 solutions have passed the filter.
                if (maxSolutions > - 1 && solutions.Count == maxSolutions)
                {
                    break;
                }
            }
        }

        public virtual List<COptQuestSolution> GetSolutionsInSet()
        {
            // This returns the live list, not a copy, so a caller's changes to it affect later
            // calculations.
            return solutions;
        }

        public virtual double CalculateStatistic(COptQuestVariable var, int statistic, double statisticValue)
        {
            if (solutions.Count == 0)
            {
                throw new COptQuestException(- 15300);
            }
            // Values are collected in list order, one per solution.
            double[] values = new double[solutions.Count];
            int index = 0;
            foreach (COptQuestSolution sol in solutions)
            {
                values[index++] = sol.GetVariableValue(var);
            }
            return ComputeStatistic(values, statistic, statisticValue);
        }

        /// <summary>
        /// Codes 1 to 16 each map to one routine, and any other code throws -13102. Codes 4, 6, 11,
        /// 12 and 13 measure against the mean of the values. Codes 3, 5, 7 and 9 use statisticValue
        /// as the percentile or target. Code 10 also uses whether the engine's objective maximizes.
        /// </summary>
        private double ComputeStatistic(double[] values, int statistic, double statisticValue)
        {
            double result;
            switch (statistic)
            {
			
                case 1:
                    result = Optimization.Statistics.Mean(values);
                    break;
				
                case 2:
                    result = Optimization.Statistics.Median(values);
                    break;
				
                case 3:
                    result = Optimization.Statistics.Percentile(values, statisticValue);
                    break;
				
                case 4:
                    result = Optimization.Statistics.StandardDeviationAboutMean(values, Optimization.Statistics.Mean(values));
                    break;
				
                case 5:
                    result = Optimization.Statistics.LowerSemideviation(values, statisticValue);
                    break;
				
                case 11:
                    result = Optimization.Statistics.LowerPartialDeviation(values, Optimization.Statistics.Mean(values));
                    break;
				
                case 6:
                    result = Optimization.Statistics.VarianceAboutMean(values, Optimization.Statistics.Mean(values));
                    break;
				
                case 7:
                    result = Optimization.Statistics.LowerSemivariance(values, statisticValue);
                    break;
				
                case 12:
                    result = Optimization.Statistics.LowerPartialVariance(values, Optimization.Statistics.Mean(values));
                    break;
				
                case 8:
                    result = Optimization.Statistics.CoefficientOfVariation(values);
                    break;
				
                case 9:
                    result = Optimization.Statistics.LowerSemideviationRatio(values, statisticValue);
                    break;
				
                case 13:
                    result = Optimization.Statistics.LowerPartialDeviationRatio(values, Optimization.Statistics.Mean(values));
                    break;
				
                case 10:
                    result = Optimization.Statistics.FractionMeetingTarget(values, statisticValue, searchEngine.GetObjective().IsMaximize());
                    break;
				
                case 14:
                    result = Optimization.Statistics.Min(values);
                    break;
				
                case 15:
                    result = Optimization.Statistics.Max(values);
                    break;
				
                case 16:
                    result = Optimization.Statistics.Sum(values);
                    break;
				
                default: 
                    throw new COptQuestException(- 13102);
				
            }
            return result;
        }

        public virtual double CalculateStatistic(COptQuestSingleObjective obj, int statistic, double statisticValue)
        {
            if (solutions.Count == 0)
            {
                throw new COptQuestException(- 15300);
            }
            double[] values = new double[solutions.Count];
            int index = 0;
            foreach (COptQuestSolution sol in solutions)
            {
                values[index++] = sol.GetObjectiveValue(obj);
            }
            return ComputeStatistic(values, statistic, statisticValue);
        }

        public virtual double CalculateSensitivity(COptQuestVariable var)
        {
            if (solutions.Count == 0)
            {
                throw new COptQuestException(- 15300);
            }
            double min = double.MaxValue;
            double max = double.MinValue;
            // A near-zero variable range returns -1 before any solution is examined.
            double range = var.getVarRange();
            if (Optimization.SearchEngine.IsNear(range, 0.0))
            {
                return - 1.0;
            }
            foreach (COptQuestSolution sol in solutions)
            {
                double value = sol.GetVariableValue(var);
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }
            // For example, a range of 10 with values spread from 2 to 6 gives 1 - 4/10 = 0.6. If
            // all values are equal, the result is 1.
            return 1.0 - (max - min) / range;
        }

        public virtual double CalculateSensitivity(COptQuestSingleObjective obj)
        {
            if (solutions.Count == 0)
            {
                throw new COptQuestException(- 15300);
            }
            double min = double.MaxValue;
            double max = double.MinValue;
            double range = 0.0;
            bool containsInfeasible = false;
            foreach (COptQuestSolution sol in solutions)
            {
                double value = sol.GetObjectiveValue(obj);
                min = Math.Min(min, value);
                max = Math.Max(max, value);
                // IsFeasible throws -11400 for any unevaluated solution in the set.
                if (sol.IsFeasible() == false)
                {
                    containsInfeasible = true;
                }
            }
            Optimization.EvaluatedSolutionManager solSet = searchEngine.GetElitePool();
            int feasibleCount = solSet.GetFeasibleCount();
            int infeasibleCount = solSet.GetInfeasibleCount();
            Optimization.Solution worstSolution;
            // The reference is the worst pool solution: the last of all entries if any solution in
            // the set is infeasible, otherwise the last feasible entry. GetNthBest is 1-based, so
            // the count itself selects the last entry.
            if (containsInfeasible)
            {
                worstSolution = solSet.GetNthBest(feasibleCount + infeasibleCount);
            }
            else
            {
                worstSolution = solSet.GetNthBest(feasibleCount);
            }
            COptQuestSolution diffSol = new COptQuestSolution(worstSolution);
            // If the range is exactly zero, the method returns -1. For example, with max 10, min 6
            // and a worst value of 2, the range is 8 and the result is 1 - 4/8 = 0.5. Abs keeps a
            // negative range from flipping the ratio's sign.
            range = max - diffSol.GetObjectiveValue(obj);
            if (range == 0.0)
            {
                return - 1.0;
            }
            return 1.0 - Math.Abs((max - min) / range);
        }
	
    }
}
