/*
 * Builds starting solutions for portfolio problems from the observation series held by the project
 * variables. Generate checks that the generator is enabled and that the data is present, then
 * calls PrepareData. For each portfolio requirement, or once for the objective alone, it picks a
 * numbered construction with SelectAlgorithm and runs it through RunAlgorithm. Most constructions
 * fill rows of weight vectors by solving linear models with OptFolioSolver, and RunAlgorithm turns
 * those rows into Solution objects for TryAddSolution; SolveDefault adds its solutions directly.
 * PrepareData must run before any algorithm because they all read variableCount, observationCount
 * and maximumReturn. The covariance, deviation and correlation fields are shared and are rebuilt
 * on every MinStdDevMeanAtLeast call.
 */
using System;
using System.Collections.Generic;
namespace Optimization
{
	internal class PortfolioOptimizer : SolutionGenerator
	{
		/// <summary>
		/// Each algorithm replaces this with a new model before configuring rows and columns, so it
		/// only holds the model of the most recent solve.
		/// </summary>
		private OptFolioSolver solver;
		
		/// <summary>
		/// Loaded in the constructor and again in Generate, so each run sees the definition's
		/// variables as they are at that point.
		/// </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> projectVariables;
		
		/// <summary>
		/// Set by PrepareData. Matrix and deviation arrays are sized one larger than this, so
		/// GetIndex() values up to the count fit.
		/// </summary>
		private int variableCount;
		
		/// <summary>
		/// Taken from the first project variable only; every loop over observations uses this same
		/// length for all variables.
		/// </summary>
		private int observationCount;
		
		/// <summary>
		/// Sum over positive-mean variables of upper bound times mean. It is the ceiling for the
		/// mean-goal sweeps and for the bisection in MinStdDevMeanAtMost.
		/// </summary>
		private double maximumReturn;
		
		/// <summary>
		/// Once set, ComputeMaximumReturn keeps the cached value for the life of this instance.
		/// </summary>
		private bool maximumReturnComputed;
		
		/// <summary>
		/// Risk matrix read by the quadratic step of MinStdDevMeanAtLeast. It is filled by
		/// ComputeCovariance, ComputeSemiCovariance or ComputePartialCovariance.
		/// </summary>
		private double[][] covariance;
		
		/// <summary>
		/// Per-variable downside deviations. They are accumulated with += and rely on a fresh
		/// zeroed array from the semi or partial covariance builders.
		/// </summary>
		private double[] deviations;
		
		/// <summary>
		/// Pearson correlations of the full observation series, combined with the downside
		/// deviations to form a downside covariance.
		/// </summary>
		private double[][] correlations;
		
		internal const int BoundNone = 0;
		
		internal const int BoundLower = 1;
		
		internal const int BoundUpper = 2;
		
		internal const int StatisticVariance = 0;
		
		internal const int StatisticStdDev = 1;
		
		internal const int ReverseNone = 0;
		
		internal const int ReverseFlip = 1;
		
		/// <summary>
		/// Adds per-candidate printing and logging in RunAlgorithm, separate from traceEnabled.
		/// </summary>
		private bool verbose;
		
		/// <summary>
		/// The variable list loaded here is replaced at the start of every Generate call.
		/// </summary>
		internal PortfolioOptimizer(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
			projectVariables = def.GetVariablesByType(VariableClassifier.ProjectVariables);
		}
		
		/// <summary>
		/// Portfolio starts run only when random starting is on in the definition and the
		/// portfolio-algorithm flag is set in the search parameters.
		/// </summary>
		protected internal override bool IsEnabled()
		{
			if (!definition.UseRandomStart)
			{
				return false;
			}
			if (!searchParameters.bPORTFOLIOALGORITHMS)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Entry point. It exits quietly when the generator is disabled or the data cannot support
		/// the statistics. Otherwise it runs one algorithm per portfolio requirement, or one for
		/// the objective alone.
		/// </summary>
		public override void Generate()
		{
			if (!IsEnabled())
			{
				return;
			}
			// Reloaded so the variable list matches the current definition rather than the one
			// seen at construction.
			projectVariables = definition.GetVariablesByType(VariableClassifier.ProjectVariables);
			if (projectVariables.Count <= 0)
			{
				return;
			}
			// Every algorithm needs observation series, so any project variable with no
			// observations cancels the whole run, not just that variable.
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable && ((com.qualavan.optquest.COptQuestProjectVariable) variable).GetNumberOfObservations() <= 0)
				{
					return;
				}
			}
			if (traceEnabled)
			{
				DebugLog.WriteText(" ");
				DebugLog.WriteText("COptFolio Start ================================================");
				DebugLog.WriteText(" ");
			}
			// PrepareData has to come before SelectAlgorithm, which throws when observationCount
			// is not positive.
			PrepareData();
			int added = -1;
			bool noPortfolioRequirement = true;
			com.qualavan.optquest.COptQuestRequirement requirement = null;
			// Collects the chosen algorithm codes for the trace line, for example "(1,2)" after
			// two requirements.
			string text = "(";
			// Requirements of other kinds are skipped. Each portfolio requirement gets its own
			// algorithm run, and added keeps only the count of the last run.
			for (int i = 0; i < definition.GetRequirements().Count; i++)
			{
				requirement = definition.GetRequirements()[i];
				com.qualavan.optquest.COptQuestPortfolioRequirement portfolioRequirement = requirement as com.qualavan.optquest.COptQuestPortfolioRequirement;
				if (portfolioRequirement != null)
				{
					int algorithm = SelectAlgorithm(portfolioRequirement);
					added = RunAlgorithm(algorithm, portfolioRequirement);
					text = text + algorithm + ",";
					// A negative count is treated as a failure status and stops generation with an
					// exception.
					if (added < 0)
					{
						throw new com.qualavan.optquest.COptQuestException(-10000, "COptFolio: status = " + added);
					}
					noPortfolioRequirement = false;
				}
			}
			// With no portfolio requirement, SelectAlgorithm receives null and chooses from the
			// objective statistic alone.
			if (noPortfolioRequirement)
			{
				int algorithm = SelectAlgorithm(null);
				added = RunAlgorithm(algorithm, null);
				text = text + algorithm + ",";
				if (added < 0)
				{
					throw new com.qualavan.optquest.COptQuestException(-10000, "COptFolio: status = " + added);
				}
			}
			// At least one code and comma is always appended above, so this removes the trailing
			// comma before closing the bracket.
			text = text.Substring(0, text.Length - 1);
			text += ")";
			if (traceEnabled)
			{
				DebugLog.WriteText("COptFolioStart" + text + ": added " + added + " solutions.");
			}
		}
		
		/// <summary>
		/// Must run before any algorithm. The first entry of projectVariables is cast directly, so
		/// a non-project first entry throws InvalidCastException.
		/// </summary>
		private void PrepareData()
		{
			variableCount = projectVariables.Count;
			com.qualavan.optquest.COptQuestProjectVariable firstVariable = (com.qualavan.optquest.COptQuestProjectVariable) projectVariables[0];
			observationCount = firstVariable.GetNumberOfObservations();
			ComputeMaximumReturn();
		}
		
		/// <summary>
		/// Maps an algorithm code from SelectAlgorithm to a construction method. Each method fills
		/// rows of candidates with weights indexed by GetIndex() and returns how many rows it
		/// filled. Code 0 returns at once, because SolveDefault adds its own solutions. For all
		/// other codes, each filled row becomes a Solution. The return value is the number
		/// TryAddSolution accepted, so rejected rows do not count.
		/// </summary>
		private int RunAlgorithm(int algorithm, com.qualavan.optquest.COptQuestPortfolioRequirement req)
		{
			double statisticValue = 0.0;
			int useProbability = 1;
			int useSemi = 0;
			int useStdDev = 1;
			// One row per possible solution, each sized to hold GetIndex() values up to the
			// variable count.
			double[][] candidates = new double[searchParameters.PORTFOLIO_MAX_SOLUTION][];
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				candidates[i] = new double[projectVariables.Count + 1];
			}
			double lowerBound;
			double upperBound;
			// Without a requirement both bounds are zero. MinStdDevMeanAtLeast then uses a mean
			// goal of 0, and the sweeps start from 0 anyway.
			if (req == null)
			{
				lowerBound = 0.0;
				upperBound = 0.0;
			}
			else
			{
				lowerBound = req.GetLowerBound();
				upperBound = req.GetUpperBound();
			}
			
			int count;
			switch (algorithm)
			{
				
				case 0: 
					return SolveDefault();
				
				// The downside mode comes from the objective statistic, not the requirement.
				// Statistics 5, 7 and 9 select semideviation covariance (mode 1), 11, 12 and 13
				// select partial covariance (mode 2), and any other statistic keeps the ordinary
				// covariance. Without a requirement, mode 0 is used.
				case 1: 
					if (req != null)
					{
						int portfolioStatistic = ((com.qualavan.optquest.COptQuestPortfolioObjective) definition.GetObjective()).GetPortfolioStatistic();
						if (portfolioStatistic == 5)
						{
							useSemi = 1;
						}
						if (portfolioStatistic == 11)
						{
							useSemi = 2;
						}
						if (portfolioStatistic == 7)
						{
							useSemi = 1;
						}
						if (portfolioStatistic == 12)
						{
							useSemi = 2;
						}
						if (portfolioStatistic == 9)
						{
							useSemi = 1;
						}
						if (portfolioStatistic == 13)
						{
							useSemi = 2;
						}
					}
					// The requirement's lower bound becomes the mean goal of the quadratic model.
					count = MinStdDevMeanAtLeast(candidates, lowerBound, useSemi);
					break;
				
				// Uses the requirement statistic. Statistics 6, 7 and 12 measure risk as a
				// variance instead of a deviation, and the same 5/7/9 and 11/12/13 split picks the
				// downside mode. The upper bound is the risk limit that MinStdDevMeanAtMost tests
				// each candidate against.
				case 2: 
				{
					double portfolioStatisticValue = 0.0;
					useStdDev = 1;
					if (req != null)
					{
						int portfolioStatistic2 = req.GetPortfolioStatistic();
						if (portfolioStatistic2 == 6)
						{
							useStdDev = 0;
						}
						if (portfolioStatistic2 == 7)
						{
							useStdDev = 0;
						}
						if (portfolioStatistic2 == 12)
						{
							useStdDev = 0;
						}
						if (portfolioStatistic2 == 5)
						{
							useSemi = 1;
						}
						if (portfolioStatistic2 == 11)
						{
							useSemi = 2;
						}
						if (portfolioStatistic2 == 7)
						{
							useSemi = 1;
						}
						if (portfolioStatistic2 == 12)
						{
							useSemi = 2;
						}
						if (portfolioStatistic2 == 9)
						{
							useSemi = 1;
						}
						if (portfolioStatistic2 == 13)
						{
							useSemi = 2;
						}
						// For downside mode 1 this value is the target below which returns count
						// as shortfall.
						portfolioStatisticValue = req.GetPortfolioStatisticValue();
					}
					count = MinStdDevMeanAtMost(candidates, upperBound, useStdDev, useSemi, portfolioStatisticValue);
					break;
				}
				
				// Maximises the worst sampled return with the lower bound as the mean goal, using
				// every observation (grouping 1).
				case 3: 
					count = MaxPercentileMeanAtLeast(candidates, lowerBound, 1);
					break;
				
				// The requirement's statistic value is passed as the percentile level. Statistic
				// 10 switches the measure to the fraction of returns at or above that level.
				case 4: 
					useProbability = 0;
					statisticValue = 0.0;
					if (req != null)
					{
						statisticValue = req.GetPortfolioStatisticValue();
						if (req.GetPortfolioStatistic() == 10)
						{
							useProbability = 1;
						}
					}
					count = MaxPercentileOrProbability(candidates, statisticValue, lowerBound, useProbability);
					break;
				
				// Reads the objective statistic without checking req, using the same 5/7/9 and
				// 11/12/13 mapping to choose how the coefficient of variation is measured.
				case 5: 
				{
					int portfolioStatistic3 = ((com.qualavan.optquest.COptQuestPortfolioObjective) definition.GetObjective()).GetPortfolioStatistic();
					if (portfolioStatistic3 == 5)
					{
						useSemi = 1;
					}
					if (portfolioStatistic3 == 11)
					{
						useSemi = 2;
					}
					if (portfolioStatistic3 == 7)
					{
						useSemi = 1;
					}
					if (portfolioStatistic3 == 12)
					{
						useSemi = 2;
					}
					if (portfolioStatistic3 == 9)
					{
						useSemi = 1;
					}
					if (portfolioStatistic3 == 13)
					{
						useSemi = 2;
					}
					count = MinCoeffOfVarMeanAtLeast(candidates, lowerBound, useSemi);
					break;
				}
				
				case 6: 
					count = MaxMean(candidates);
					break;
				
				// The lower bound goes in as the first value argument and the statistic value as
				// the percentile level.
				case 7: 
					statisticValue = 0.0;
					if (req != null)
					{
						statisticValue = req.GetPortfolioStatisticValue();
					}
					count = MinStdDevPercentileAtLeast(candidates, lowerBound, statisticValue);
					break;
				
				// Codes outside 0–7 produce no candidates.
				default: 
					count = 0;
					break;
				
			}
			if (count > 0)
			{
				int newSolLen = 0;
				for (int j = 0; j < count; j++)
				{
					Solution solution = CreateSolution(candidates[j]);
					// Design variables are not part of the portfolio weights, so they receive
					// random values inside their bounds.
					if (problemVariables.HasDesignVariables())
					{
						RandomizeDesignVariables(solution);
					}
					if (verbose)
					{
						solution.printSolution();
					}
					solution.setSolutionInfo(new SolutionInfo(SolutionInfo.OptFolioStarting));
					if (TryAddSolution(solution))
					{
						if (verbose)
						{
							DebugLog.WriteText("Solution Added to Unevaluated");
						}
						newSolLen++;
					}
				}
				// The returned count covers only the solutions that TryAddSolution accepted.
				count = newSolLen;
			}
			candidates = null;
			return count;
		}
		
		/// <summary>
		/// Walks the base class's full variable list, not projectVariables, and draws each design
		/// variable uniformly between its bounds.
		/// </summary>
		private void RandomizeDesignVariables(Solution newSol)
		{
			foreach (com.qualavan.optquest.COptQuestVariable variable in variables)
			{
				if (variable is com.qualavan.optquest.COptQuestDesignVariable)
				{
					newSol.setVariableValue(variable, definition.RandomSource.NextDoubleInRange(variable.GetLowerBound(), variable.GetUpperBound()));
				}
			}
		}
		
		/// <summary>
		/// Copies the weight at each project variable's index into a new Solution. Any other entry
		/// in the list gets a random value within its bounds. The result is then mapped to
		/// feasibility without the MIP step and its switch variables are fixed, so it can differ
		/// from the raw weights.
		/// </summary>
		private Solution CreateSolution(double[] varValues)
		{
			Solution solution = new Solution(definition);
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					solution.setVariableValue(variable, varValues[variable.GetIndex()]);
				}
				else
				{
					solution.setVariableValue(variable, definition.RandomSource.NextDoubleInRange(variable.GetLowerBound(), variable.GetUpperBound()));
				}
			}
			solution.mapToFeasibleWithoutMIP();
			FixSwitchVariables(solution);
			return solution;
		}
		
		/// <summary>
		/// Decision table from the objective statistic, its direction and the requirement to an
		/// algorithm code. A lower requirement counts as bound kind 2; any other requirement, or
		/// none, counts as 0. Unsupported combinations return 0, which runs SolveDefault. For
		/// example, a maximised objective with statistic 1 and a lower requirement on statistic 3
		/// gives code 4. A minimised objective with statistic 4 and a lower requirement on
		/// statistic 1 gives code 1.
		/// </summary>
		private int SelectAlgorithm(com.qualavan.optquest.COptQuestPortfolioRequirement req)
		{
			if (observationCount <= 0)
			{
				throw new com.qualavan.optquest.COptQuestException(- 11087);
			}
			int objectiveStatistic = ((com.qualavan.optquest.COptQuestPortfolioObjective) definition.GetObjective()).GetPortfolioStatistic();
			int requirementStatistic;
			int requirementBound;
			if (req == null)
			{
				requirementStatistic = 0;
				requirementBound = 0;
			}
			else
			{
				requirementStatistic = req.GetPortfolioStatistic();
				if (req is com.qualavan.optquest.COptQuestPortfolioLowerRequirement)
				{
					requirementBound = 2;
				}
				else
				{
					requirementBound = 0;
				}
			}
			switch (objectiveStatistic)
			{
				
				// Objective statistics 1 and 2 must be maximised. Without a requirement this gives
				// the plain maximum mean (6), and risk limits go to the bisection (2).
				case 1: 
				case 2: 
					if (!definition.GetObjective().IsMaximize())
					{
						return 0;
					}
					switch (requirementStatistic)
					{
						
						case 0: 
							return 6;
						
						case 3: 
						case 10: 
							if (requirementBound != 2)
							{
								return 0;
							}
							return 4;
						
						case 4: 
						case 5: 
						case 6: 
						case 7: 
						case 11: 
						case 12: 
							if (requirementBound != 0)
							{
								return 0;
							}
							return 2;
						
						default: 
							return 0;
						
					}
				
				// Objective statistics 3 and 10, maximised. Statistic 3 alone uses the
				// worst-return model (3) and 10 alone uses code 5; a lower mean or median
				// requirement also uses 3.
				case 3: 
				case 10: 
					if (!definition.GetObjective().IsMaximize())
					{
						return 0;
					}
					switch (requirementStatistic)
					{
						
						case 0: 
							if (objectiveStatistic == 3)
							{
								return 3;
							}
							return 5;
						
						case 1: 
						case 2: 
							if (requirementBound == 2)
							{
								return 3;
							}
							if (requirementBound != 0)
							{
								return 0;
							}
							return 2;
						
						case 4: 
						case 5: 
						case 6: 
						case 7: 
						case 11: 
						case 12: 
							if (requirementBound != 0)
							{
								return 0;
							}
							return 2;
						
						default: 
							return 0;
						
					}
				
				// Risk objectives 4–7, 11 and 12 must be minimised. A lower bound on mean, median
				// or statistic 10 goes to the quadratic model (1), and a lower bound on statistic
				// 3 goes to code 7.
				case 4: 
				case 5: 
				case 6: 
				case 7: 
				case 11: 
				case 12: 
					if (!definition.GetObjective().IsMinimize())
					{
						return 0;
					}
					switch (requirementStatistic)
					{
						
						case 1: 
						case 2: 
						case 10: 
							if (requirementBound == 2)
							{
								return 1;
							}
							return 0;
						
						case 3: 
							if (requirementBound != 2)
							{
								return 0;
							}
							return 7;
						
						default: 
							return 0;
						
					}
				
				// Ratio objectives 8, 9 and 13 must be minimised and are only handled with a lower
				// requirement on mean or median (code 5).
				case 8: 
				case 9: 
				case 13: 
					if (!definition.GetObjective().IsMinimize())
					{
						return 0;
					}
					switch (requirementStatistic)
					{
						
						case 1: 
						case 2: 
							if (requirementBound != 2)
							{
								return 0;
							}
							return 5;
						
						default: 
							return 0;
						
					}
				
				default: 
					// Any objective statistic outside the table is rejected with an exception
					// rather than falling back to code 0.
					throw new com.qualavan.optquest.COptQuestException(- 13102);
				
			}
		}
		
		/// <summary>
		/// Linear fallback. Each project variable's objective coefficient is the objective
		/// statistic of that variable on its own. Each portfolio requirement with a nonzero
		/// statistic adds one constraint row and one slack column. Pass i tightens the requirement
		/// right-hand sides and tries one more solve. Every feasible pass adds a solution and
		/// counts it, whatever TryAddSolution returns. The loop ends at the first infeasible solve,
		/// at the pass whose real portfolio statistics meet every requirement, or after
		/// PORTFOLIO_MAX_SOLUTION passes.
		/// </summary>
		private int SolveDefault()
		{
			int extraVariables = 0;
			int extraConstraints = 0;
			int added = 0;
			int index = 0;
			com.qualavan.optquest.COptQuestPortfolioRequirement requirement = null;
			// First pass only sizes the model: one extra column and one extra row per requirement
			// whose statistic is not 0.
			while (index < definition.GetRequirements().Count)
			{
				if (definition.GetRequirements()[index] is com.qualavan.optquest.COptQuestPortfolioRequirement)
				{
					requirement = (com.qualavan.optquest.COptQuestPortfolioRequirement) definition.GetRequirements()[index];
					if (requirement.GetPortfolioStatistic() != 0)
					{
						extraVariables++;
						extraConstraints++;
					}
				}
				index++;
			}
			if (traceEnabled)
			{
				DebugLog.WriteText("\nExtra Vars = " + extraVariables);
				DebugLog.WriteText("Extra Cons = " + extraConstraints);
			}
			solver = new OptFolioSolver(definition);
			solver.ConfigureProblem(extraVariables, extraConstraints);
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				Solution solution = new Solution(definition);
				// The solver is reset from this solution before the per-pass coefficients below
				// are written over it.
				solver.ApplyObjectiveAndCoefficients(solution, null);
				double coefficientSum = 0.0;
				com.qualavan.optquest.COptQuestPortfolioObjective objective = (com.qualavan.optquest.COptQuestPortfolioObjective) definition.GetObjective();
				com.qualavan.optquest.COptQuestProjectVariable projectVariable = null;
				if (traceEnabled)
				{
					DebugLog.WriteText("\nPortfolio Statistic = " + objective.GetPortfolioStatistic());
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
						double coefficient = 0.0;
						switch (objective.GetPortfolioStatistic())
						{
							
							case 1: 
								coefficient = projectVariable.GetMean();
								break;
							
							case 2: 
								coefficient = projectVariable.GetMedian();
								break;
							
							case 3: 
								coefficient = projectVariable.GetPercentile(objective.GetPortfolioStatisticValue());
								break;
							
							case 4: 
								coefficient = projectVariable.GetStandardDeviation();
								break;
							
							case 5: 
								coefficient = projectVariable.GetLowerSemideviation(objective.GetPortfolioStatisticValue());
								break;
							
							case 11: 
								coefficient = projectVariable.GetLowerPartialDeviation(projectVariable.GetMean());
								break;
							
							case 6: 
								coefficient = projectVariable.GetVariance();
								break;
							
							case 7: 
								coefficient = projectVariable.GetLowerSemivariance(objective.GetPortfolioStatisticValue());
								break;
							
							case 12: 
								coefficient = projectVariable.GetLowerPartialVariance(projectVariable.GetMean());
								break;
							
							case 8: 
								coefficient = projectVariable.GetCoefficientOfVariation();
								break;
							
							case 9: 
								coefficient = projectVariable.GetLowerSemideviationRatio(objective.GetPortfolioStatisticValue());
								break;
							
							case 13: 
								coefficient = projectVariable.GetLowerPartialDeviationRatio(projectVariable.GetMean());
								break;
							
							case 10: 
								coefficient = projectVariable.GetFractionMeetingTarget(objective.GetPortfolioStatisticValue(), definition.GetObjective().IsMaximize());
								break;
							
							default: 
								throw new com.qualavan.optquest.COptQuestException(- 13102);
							
						}
						if (traceEnabled)
						{
							DebugLog.WriteText("Variable " + variable.GetIndex() + " = " + coefficient);
						}
						coefficientSum += coefficient;
						solver.SetObjectiveCoefficient(variable.GetIndex(), coefficient);
					}
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("\n");
				}
				// Slack columns cost 1000 times the sum of the variable coefficients, with the
				// sign flipped when maximising, so using slack works against the objective. For
				// example, a coefficient sum of 0.2 gives 200 when minimising and −200 when
				// maximising.
				coefficientSum *= 1000.0;
				if (definition.GetObjective().IsMaximize())
				{
					coefficientSum *= - 1.0;
				}
				// Slack columns are numbered from one past the variable count, in the same
				// requirement order as the rows below, so the n-th counted requirement uses column
				// Count+n.
				int column = projectVariables.Count;
				index = 0;
				while (index < definition.GetRequirements().Count)
				{
					if (definition.GetRequirements()[index] is com.qualavan.optquest.COptQuestPortfolioRequirement)
					{
						requirement = (com.qualavan.optquest.COptQuestPortfolioRequirement) definition.GetRequirements()[index];
						if (requirement.GetPortfolioStatistic() != 0)
						{
							column++;
							if (traceEnabled)
							{
								DebugLog.WriteText("Sum Coeff Variable " + column + " = " + coefficientSum);
							}
							solver.SetObjectiveCoefficient(column, coefficientSum);
						}
					}
					index++;
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("\n");
				}
				// Requirement rows come after the definition's own constraints, and the first one
				// is GetConstraintCount()+1.
				int row = definition.GetConstraintCount();
				double value = 0.0;
				index = 0;
				while (index < definition.GetRequirements().Count)
				{
					if (definition.GetRequirements()[index] is com.qualavan.optquest.COptQuestPortfolioRequirement)
					{
						requirement = (com.qualavan.optquest.COptQuestPortfolioRequirement) definition.GetRequirements()[index];
						if (requirement.GetPortfolioStatistic() != 0)
						{
							row++;
							if (traceEnabled)
							{
								DebugLog.WriteText("Constraint Num = " + row);
							}
							foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
							{
								if (variable is com.qualavan.optquest.COptQuestProjectVariable)
								{
									projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
									value = 0.0;
									switch (requirement.GetPortfolioStatistic())
									{
										
										case 1: 
											value = projectVariable.GetMean();
											break;
										
										case 2: 
											value = projectVariable.GetMedian();
											break;
										
										case 3: 
											value = projectVariable.GetPercentile(requirement.GetPortfolioStatisticValue());
											break;
										
										case 4: 
											value = projectVariable.GetStandardDeviation();
											break;
										
										case 5: 
											value = projectVariable.GetLowerSemideviation(requirement.GetPortfolioStatisticValue());
											break;
										
										case 11: 
											value = projectVariable.GetLowerPartialDeviation(projectVariable.GetMean());
											break;
										
										case 6: 
											value = projectVariable.GetVariance();
											break;
										
										case 7: 
											value = projectVariable.GetLowerSemivariance(requirement.GetPortfolioStatisticValue());
											break;
										
										case 12: 
											value = projectVariable.GetLowerPartialVariance(projectVariable.GetMean());
											break;
										
										case 8: 
											value = projectVariable.GetCoefficientOfVariation();
											break;
										
										case 9: 
											value = projectVariable.GetLowerSemideviationRatio(requirement.GetPortfolioStatisticValue());
											break;
										
										case 13: 
											value = projectVariable.GetLowerPartialDeviationRatio(projectVariable.GetMean());
											break;
										
										case 10: 
											value = projectVariable.GetFractionMeetingTarget(requirement.GetPortfolioStatisticValue(), definition.GetObjective().IsMaximize());
											break;
										
										default: 
											throw new com.qualavan.optquest.COptQuestException(- 13102);
										
									}
									if (traceEnabled)
									{
										DebugLog.WriteText("Constraint Variable " + variable.GetIndex() + " = " + value);
									}
									solver.SetConstraintCoefficient(row, variable.GetIndex(), value);
								}
							}
							// Recovers the slack column from the row offset. For example, with 5
							// variables, 3 constraints and row 4, the slack is column 6, matching
							// the objective loop above.
							int slackColumn = projectVariables.Count + row - definition.GetConstraintCount();
							if (requirement is com.qualavan.optquest.COptQuestPortfolioLowerRequirement)
							{
								solver.SetConstraintCoefficient(row, slackColumn, 1.0);
								if (traceEnabled)
								{
									DebugLog.WriteText("\nRight-Hand Side: " + requirement.GetLowerBound() + requirement.GetLowerBound() * (double) i / (double) searchParameters.PORTFOLIO_MAX_SOLUTION);
								}
								// The lower right-hand side grows by i/N of itself each pass. With
								// N=10 and a lower bound of 5, pass 0 uses 5 and pass 3 uses 6.5.
								// The slack enters with +1 and row type 2.
								solver.SetRightHandSide(row, requirement.GetLowerBound() + (double) i / (double) searchParameters.PORTFOLIO_MAX_SOLUTION * requirement.GetLowerBound());
								solver.SetConstraintType(row, 2);
							}
							else
							{
								solver.SetConstraintCoefficient(row, slackColumn,  - 1.0);
								if (traceEnabled)
								{
									DebugLog.WriteText("\nRight-Hand Side: " + requirement.GetLowerBound() + requirement.GetLowerBound() * (double) i / (double) searchParameters.PORTFOLIO_MAX_SOLUTION);
								}
								// The upper right-hand side shrinks by i/N of itself each pass,
								// with the slack at −1 and row type 0. With N=10 and an upper
								// bound of 8, pass 3 uses 5.6.
								solver.SetRightHandSide(row, requirement.GetUpperBound() - (double) i / (double) searchParameters.PORTFOLIO_MAX_SOLUTION * requirement.GetUpperBound());
								solver.SetConstraintType(row, 0);
							}
						}
					}
					index++;
				}
				solver.Optimize("OptFolio Start Default");
				if (traceEnabled)
				{
					DebugLog.WriteText("\nObjective value from solver = " + solver.GetObjectiveValue() + "\n");
				}
				// Once a tightened model is infeasible, tighter passes are not tried.
				if (!solver.IsFeasible())
				{
					break;
				}
				double[] weights = new double[projectVariables.Count + 1];
				double[] returns = new double[((com.qualavan.optquest.COptQuestProjectVariable) projectVariables[0]).GetNumberOfObservations()];
				if (traceEnabled)
				{
					DebugLog.WriteText("\nSolution");
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					weights[variable.GetIndex()] = solver.GetVariableValue(variable.GetIndex());
					if (traceEnabled)
					{
						DebugLog.WriteText("Variable " + variable.GetIndex() + " = " + weights[variable.GetIndex()]);
					}
				}
				solver.ReadSolutionFromModel(solution);
				solution.setSolutionInfo(new SolutionInfo(SolutionInfo.OptFolioStarting));
				TryAddSolution(solution);
				added++;
				// Checks the requirements against the portfolio's actual returns over the
				// observations, since the linear coefficients only add up per-variable statistics.
				ComputePortfolioReturns(weights, returns);
				bool satisfied = true;
				index = 0;
				while (index < definition.GetRequirements().Count)
				{
					if (definition.GetRequirements()[index] is com.qualavan.optquest.COptQuestPortfolioRequirement)
					{
						requirement = (com.qualavan.optquest.COptQuestPortfolioRequirement) definition.GetRequirements()[index];
						if (requirement.GetPortfolioStatistic() != 0)
						{
							value = 0.0;
							switch (requirement.GetPortfolioStatistic())
							{
								
								case 1: 
									value = Statistics.Mean(returns);
									break;
								
								case 2: 
									value = Statistics.Median(returns);
									break;
								
								case 3: 
									value = Statistics.Percentile(returns, requirement.GetPortfolioStatisticValue());
									break;
								
								case 4: 
									value = Statistics.StandardDeviationAboutMean(returns, Statistics.Mean(returns));
									break;
								
								case 5: 
									value = Statistics.LowerSemideviation(returns, requirement.GetPortfolioStatisticValue());
									break;
								
								case 11: 
									value = Statistics.LowerPartialDeviation(returns, Statistics.Mean(returns));
									break;
								
								case 6: 
									value = Statistics.VarianceAboutMean(returns, Statistics.Mean(returns));
									break;
								
								case 7: 
									value = Statistics.LowerSemivariance(returns, requirement.GetPortfolioStatisticValue());
									break;
								
								case 12: 
									value = Statistics.LowerPartialVariance(returns, Statistics.Mean(returns));
									break;
								
								case 8: 
									value = Statistics.CoefficientOfVariation(returns);
									break;
								
								case 9: 
									value = Statistics.LowerSemideviationRatio(returns, requirement.GetPortfolioStatisticValue());
									break;
								
								case 13: 
									value = Statistics.LowerPartialDeviationRatio(returns, Statistics.Mean(returns));
									break;
								
								case 10: 
									value = Statistics.FractionMeetingTarget(returns, requirement.GetPortfolioStatisticValue(), definition.GetObjective().IsMaximize());
									break;
								
								default: 
									weights = null;
									returns = null;
									throw new com.qualavan.optquest.COptQuestException(- 13102);
								
							}
							// Only lower and upper requirement types are checked; any other
							// requirement type leaves satisfied unchanged.
							if (requirement is com.qualavan.optquest.COptQuestPortfolioLowerRequirement && value < requirement.GetLowerBound())
							{
								satisfied = false;
							}
							if (requirement is com.qualavan.optquest.COptQuestPortfolioUpperRequirement && value > requirement.GetUpperBound())
							{
								satisfied = false;
							}
						}
					}
					index++;
				}
				weights = null;
				returns = null;
				// Stops at the first pass whose actual portfolio statistics meet every requirement
				// bound.
				if (satisfied)
				{
					break;
				}
			}
			return added;
		}
		
		/// <summary>
		/// Minimises the quadratic risk w·Σ·w subject to a mean of at least meanGoal, by repeated
		/// linearisation. Each iteration sets the objective to the gradient Σ·w and solves the
		/// linear model. It then searches along the segment from the current weights to the
		/// solver's point, in steps of 1/10000, for the lowest risk. Each accepted iterate is
		/// stored as a candidate, so the rows returned are successive improvements. Iteration stops
		/// on an infeasible solve, when the gain is below 0.0001, or after PORTFOLIO_MAX_SOLUTION
		/// rows.
		/// </summary>
		private int MinStdDevMeanAtLeast(double[][] solutions, double meanGoal, int useSemi)
		{
			if (traceEnabled)
			{
				DebugLog.WriteText("\nMinStdDevSTMeanGE Called\n");
			}
			int count = 0;
			int constraintCount = definition.GetConstraintCount();
			double[] weights = new double[variableCount + 1];
			double[] trial = new double[variableCount + 1];
			double[] coefficients = new double[variableCount + 1];
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					double initialValue;
					if (variable.isZeroOne())
					{
						initialValue = 1.0;
					}
					else
					{
						initialValue = 0.5;
					}
					// Starting weights are 1 for zero-one variables and 0.5 for the rest. They are
					// replaced by the first solver result before any line search.
					weights[variable.GetIndex()] = initialValue;
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("initialValues[" + variable.GetIndex() + "] = " + weights[variable.GetIndex()]);
				}
			}
			// Rebuilds the shared covariance on every call, so repeated calls from
			// MinStdDevMeanAtMost use a fresh matrix each time.
			if (useSemi == 1)
			{
				ComputeSemiCovariance();
			}
			else if (useSemi == 2)
			{
				ComputePartialCovariance();
			}
			else
			{
				ComputeCovariance();
			}
			solver = new OptFolioSolver(definition);
			// One extra row for the mean goal, placed after the definition's constraints.
			solver.ConfigureProblem(0, 1);
			count = 0;
			for (int iteration = 1; iteration <= searchParameters.PORTFOLIO_MAX_SOLUTION; iteration++)
			{
				if (traceEnabled)
				{
					DebugLog.WriteText("\nNumber of constraints + 1 = " + (constraintCount + 1) + "\n");
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
						if (traceEnabled)
						{
							DebugLog.WriteText("Mean of variable " + variable.GetIndex() + " = " + projectVariable.GetMean());
						}
						solver.SetConstraintCoefficient(constraintCount + 1, variable.GetIndex(), projectVariable.GetMean());
					}
				}
				solver.SetRightHandSide(constraintCount + 1, meanGoal);
				// Row type 2 holds the portfolio mean, the sum of each variable's mean times its
				// weight, at or above meanGoal.
				solver.SetConstraintType(constraintCount + 1, 2);
				if (traceEnabled)
				{
					DebugLog.WriteText("\n>= " + meanGoal);
				}
				// Keeps the magnitude of index 1's gradient and any smaller magnitude visited
				// after it, as a scale for the objective.
				double minCoefficient = 0.0;
				foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
				{
					coefficients[row.GetIndex()] = 0.0;
					if (row is com.qualavan.optquest.COptQuestProjectVariable)
					{
						foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
						{
							if (column is com.qualavan.optquest.COptQuestProjectVariable)
							{
								coefficients[row.GetIndex()] += weights[column.GetIndex()] * covariance[row.GetIndex()][column.GetIndex()];
							}
						}
						if (row.GetIndex() == 1 || System.Math.Abs(coefficients[row.GetIndex()]) < minCoefficient)
						{
							minCoefficient = System.Math.Abs(coefficients[row.GetIndex()]);
						}
					}
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("\nminCoefficient = " + minCoefficient);
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("\nObjectives");
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						// Dividing every coefficient by the same positive number leaves the
						// solver's optimal point unchanged and only shrinks large values. For
						// example, gradients 4 and 8 become 1 and 2.
						if (minCoefficient > 1.0)
						{
							coefficients[variable.GetIndex()] /= minCoefficient;
						}
						solver.SetObjectiveCoefficient(variable.GetIndex(), coefficients[variable.GetIndex()]);
						if (traceEnabled)
						{
							DebugLog.WriteText("Variable " + variable.GetIndex() + " = " + coefficients[variable.GetIndex()]);
						}
					}
				}
				solver.Optimize("OptFolio Start Min StdDev ST Mean GE");
				if (!solver.IsFeasible())
				{
					if (!traceEnabled)
					{
						break;
					}
					DebugLog.WriteText("\nInfeasible\n");
					break;
				}
				// Risk of the current weights, the baseline that the line search must improve on.
				double currentObjective = 0.0;
				foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
				{
					if (row is com.qualavan.optquest.COptQuestProjectVariable)
					{
						foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
						{
							if (column is com.qualavan.optquest.COptQuestProjectVariable)
							{
								currentObjective += weights[row.GetIndex()] * weights[column.GetIndex()] * covariance[row.GetIndex()][column.GetIndex()];
							}
						}
					}
				}
				// The first iteration has no earlier solver point to move from, so it takes the
				// solver's weights directly.
				if (iteration == 1)
				{
					foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
					{
						weights[variable.GetIndex()] = solver.GetVariableValue(variable.GetIndex());
					}
				}
				else
				{
					int increments = 10000;
					int maxSteps = 10000;
					int bestStep = 1;
					double bestObjective = 0.0;
					double previousObjective = currentObjective;
					for (int step = 1; step < maxSteps; step++)
					{
						foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
						{
							if (variable is com.qualavan.optquest.COptQuestProjectVariable)
							{
								// Zero-one variables are not interpolated. For steps below 5000
								// they keep their rounded current value, and from step 5000 they
								// switch to the opposite value.
								if (variable.isZeroOne())
								{
									if (step < increments / 2)
									{
										if (weights[variable.GetIndex()] < 0.5)
										{
											trial[variable.GetIndex()] = 0.0;
										}
										else
										{
											trial[variable.GetIndex()] = 1.0;
										}
									}
									else if (weights[variable.GetIndex()] > 0.5)
									{
										trial[variable.GetIndex()] = 0.0;
									}
									else
									{
										trial[variable.GetIndex()] = 1.0;
									}
								}
								else
								{
									// Linear blend toward the solver's point. Step 2500 puts the
									// trial 25% of the way from the current weights.
									trial[variable.GetIndex()] = weights[variable.GetIndex()] + (double) step / (double) increments * (solver.GetVariableValue(variable.GetIndex()) - weights[variable.GetIndex()]);
								}
							}
						}
						double trialObjective = 0.0;
						foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
						{
							if (row is com.qualavan.optquest.COptQuestProjectVariable)
							{
								foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
								{
									if (column is com.qualavan.optquest.COptQuestProjectVariable)
									{
										trialObjective += trial[row.GetIndex()] * trial[column.GetIndex()] * covariance[row.GetIndex()][column.GetIndex()];
									}
								}
							}
						}
						if (step == 1 || trialObjective < bestObjective)
						{
							bestObjective = trialObjective;
							bestStep = step;
						}
						// The search ends as soon as risk starts to rise, so only the first
						// descent along the segment is explored.
						if (trialObjective > previousObjective)
						{
							break;
						}
						previousObjective = trialObjective;
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("\nBest Obj = " + bestObjective);
						DebugLog.WriteText("Worst Obj = " + currentObjective);
					}
					// Accepts the best step only if it lowers risk by more than 0.0001. Otherwise
					// the weights from the previous iteration are the last stored row.
					if (bestObjective + 0.0001 > currentObjective)
					{
						if (!traceEnabled)
						{
							break;
						}
						DebugLog.WriteText("\nCannot improve\n");
						break;
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("\nBest Increment = " + bestStep);
						DebugLog.WriteText("Number of Increment = " + increments);
					}
					foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
					{
						if (variable is com.qualavan.optquest.COptQuestProjectVariable)
						{
							double value = weights[variable.GetIndex()] + (double) bestStep / (double) increments * (solver.GetVariableValue(variable.GetIndex()) - weights[variable.GetIndex()]);
							if (traceEnabled)
							{
								DebugLog.WriteText("Variable " + variable.GetIndex() + ": " + weights[variable.GetIndex()] + " | " + value);
							}
							weights[variable.GetIndex()] = value;
						}
					}
				}
				if (traceEnabled)
				{
					DebugLog.WriteText("\nStoring solution.\n");
				}
				// The whole list is copied by index, including entries that are not project
				// variables.
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					solutions[count][variable.GetIndex()] = weights[variable.GetIndex()];
					if (traceEnabled)
					{
						DebugLog.WriteText("Variable " + variable.GetIndex() + ": " + weights[variable.GetIndex()]);
					}
				}
				count++;
				if (count >= searchParameters.PORTFOLIO_MAX_SOLUTION)
				{
					break;
				}
			}
			weights = null;
			trial = null;
			coefficients = null;
			return count;
		}
		
		/// <summary>
		/// Bisection on the mean goal between 0 and maximumReturn. Each midpoint runs
		/// MinStdDevMeanAtLeast and measures each candidate's real risk from its returns. The first
		/// candidate under the limit is stored and raises the lower end; if none qualifies, the
		/// upper end drops. For example, with a maximum of 10, midpoint 5 passing leads next to
		/// 7.5, and 5 failing leads to 2.5. The search ends when the bracket closes, the upper end
		/// nears 0, or the rows are full.
		/// </summary>
		private int MinStdDevMeanAtMost(double[][] solutions, double stddev, int useStdDevOrVar, int useSemi, double reqGoal)
		{
			double[][] candidates = new double[searchParameters.PORTFOLIO_MAX_SOLUTION][];
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				candidates[i] = new double[projectVariables.Count + 1];
			}
			double[] returns = new double[observationCount];
			if (traceEnabled)
			{
				DebugLog.WriteText("\nMinStdDevSTMeanLE Called\n");
				DebugLog.WriteText("Std Dev = " + stddev);
				DebugLog.WriteText("useStdDevOrVar = " + useStdDevOrVar);
				DebugLog.WriteText("useSemi = " + useSemi);
				DebugLog.WriteText("reqGoal = " + reqGoal);
			}
			int count = 0;
			double low = 0.0;
			double high = maximumReturn;
			bool found;
			do
			{
				found = false;
				double midpoint = (high + low) / 2.0;
				int added = 1;
				added = MinStdDevMeanAtLeast(candidates, midpoint, useSemi);
				if (traceEnabled)
				{
					DebugLog.WriteText("\nNew Num Added for " + midpoint + " = " + added);
				}
				for (int j = 0; j < added; j++)
				{
					ComputePortfolioReturns(candidates[j], returns);
					if (traceEnabled)
					{
						double realMean = Statistics.Mean(returns);
						DebugLog.WriteArray(candidates[j]);
						DebugLog.WriteText("Real Mean = " + realMean);
					}
					double target;
					double risk;
					// Mode 1 measures shortfall below the requirement's target value, mode 2 below
					// the portfolio's own mean, and mode 0 the full spread about the mean.
					// useStdDevOrVar chooses deviation or variance in each mode.
					if (useSemi == 1)
					{
						target = reqGoal;
						if (useStdDevOrVar == 1)
						{
							risk = Statistics.LowerSemideviation(returns, target);
						}
						else
						{
							risk = Statistics.LowerSemivariance(returns, target);
						}
					}
					else if (useSemi == 2)
					{
						target = Statistics.Mean(returns);
						if (useStdDevOrVar == 1)
						{
							risk = Statistics.LowerPartialDeviation(returns, target);
						}
						else
						{
							risk = Statistics.LowerPartialVariance(returns, target);
						}
					}
					else
					{
						target = Statistics.Mean(returns);
						if (useStdDevOrVar == 1)
						{
							risk = Statistics.StandardDeviationAboutMean(returns, target);
						}
						else
						{
							risk = Statistics.VarianceAboutMean(returns, target);
						}
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("\nVariance: " + risk + " < Std Dev: " + stddev);
					}
					// Strict comparison: a candidate whose risk equals the limit does not qualify.
					if (risk < stddev)
					{
						if (traceEnabled)
						{
							DebugLog.WriteText("\nStoring Solution");
							DebugLog.WriteArray(candidates[j]);
						}
						foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
						{
							solutions[count][variable.GetIndex()] = candidates[j][variable.GetIndex()];
						}
						count++;
						// When the rows fill up here, found stays false and the bracket moves
						// down, but the loop condition ends the search on the count anyway.
						if (count >= searchParameters.PORTFOLIO_MAX_SOLUTION)
						{
							break;
						}
						found = true;
						break;
					}
				}
				if (found)
				{
					low = midpoint;
				}
				else
				{
					high = midpoint;
				}
			}
			while (!SearchEngine.IsNear(high, low) && (!SearchEngine.IsNear(high, 0.0) && count < searchParameters.PORTFOLIO_MAX_SOLUTION));
			return count;
		}
		
		/// <summary>
		/// Linear model with one extra column z at index Count+1, bounded to ±999999 and maximised.
		/// Each used observation gives a row: weighted observations minus z against 0, with type 2
		/// as the mean row uses. This keeps z at or below the portfolio's return in that
		/// observation, so maximising z raises the worst sampled return. When meanGoal is
		/// non-negative, a mean row at the end adds the mean goal. At most one solution is
		/// returned, in row 0.
		/// </summary>
		private int MaxPercentileMeanAtLeast(double[][] solutions, double meanGoal, int grouping)
		{
			int constraintCount = definition.GetConstraintCount();
			if (traceEnabled)
			{
				DebugLog.WriteText("\nMaxPercentileSTMeanGE called\n");
				DebugLog.WriteText("meanGoal = " + meanGoal);
				DebugLog.WriteText("grouping = " + grouping);
				DebugLog.WriteText("Number of Observations = " + observationCount);
			}
			solver = new OptFolioSolver(definition);
			// Caps the model at about 10000 coefficients, using integer division. For example, 40
			// variables allow at most 250 observation rows. More than 10000 variables allows none.
			int usedObservations = System.Math.Min(10000 / projectVariables.Count, observationCount);
			if (meanGoal >= 0.0)
			{
				solver.ConfigureProblem(1, usedObservations + 1);
			}
			else
			{
				solver.ConfigureProblem(1, usedObservations);
			}
			solver.SetMaximize();
			solver.SetVariableLowerBound(projectVariables.Count + 1,  - 999999.0);
			solver.SetVariableUpperBound(projectVariables.Count + 1, 999999.0);
			// With grouping above 1, only every grouping-th observation gets a row. Row numbers
			// still follow the observation index, so the skipped rows stay empty.
			for (int observation = 0; observation < usedObservations; observation += grouping)
			{
				int row = constraintCount + observation + 1;
				if (traceEnabled)
				{
					DebugLog.WriteText("const+index+1 = " + row);
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
						if (traceEnabled)
						{
							DebugLog.WriteHeader(string.Concat(new object[]
							{
								"+ (", 
								projectVariable.GetObservationAt(observation), 
								"*", 
								variable.GetIndex(), 
								") "
							}));
						}
						solver.SetConstraintCoefficient(row, variable.GetIndex(), projectVariable.GetObservationAt(observation));
					}
				}
				solver.SetConstraintCoefficient(row, projectVariables.Count + 1,  - 1.0);
				solver.SetRightHandSide(row, 0.0);
				solver.SetConstraintType(row, 2);
				if (traceEnabled)
				{
					DebugLog.WriteHeader("+ -1.0" + (projectVariables.Count + 1) + " >= 0\n");
				}
			}
			if (meanGoal >= 0.0)
			{
				// Placed after every reserved observation row. This last row is why the model was
				// configured with usedObservations + 1 rows.
				int meanRow = constraintCount + usedObservations + 1;
				if (traceEnabled)
				{
					DebugLog.WriteText("\n\nConstraints + Observations + 1 = " + meanRow);
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
						if (traceEnabled)
						{
							DebugLog.WriteHeader(" + " + projectVariable.GetMean() + " " + variable.GetIndex());
						}
						solver.SetConstraintCoefficient(meanRow, variable.GetIndex(), projectVariable.GetMean());
					}
				}
				solver.SetRightHandSide(meanRow, meanGoal);
				solver.SetConstraintType(meanRow, 2);
				if (traceEnabled)
				{
					DebugLog.WriteText("\n\nmeanGoal " + meanGoal);
				}
			}
			solver.SetObjectiveCoefficient(projectVariables.Count + 1, 1.0);
			if (traceEnabled)
			{
				DebugLog.WriteText("Solve...\n");
			}
			solver.Optimize("OptFolio Start Max Percentile ST Mean GE");
			if (solver.IsFeasible())
			{
				if (traceEnabled)
				{
					DebugLog.WriteText("\nValue of variable " + (projectVariables.Count + 1) + " = " + solver.GetVariableValue(projectVariables.Count + 1));
				}
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					solutions[0][variable.GetIndex()] = solver.GetVariableValue(variable.GetIndex());
				}
				if (traceEnabled)
				{
					DebugLog.WriteArray(solutions[0]);
				}
				return 1;
			}
			if (traceEnabled)
			{
				DebugLog.WriteText("Infeasible\n");
			}
			return 0;
		}
		
		/// <summary>
		/// Sweeps the mean goal from 0 upward in steps of maximumReturn/N through
		/// MaxPercentileMeanAtLeast. Every candidate returned is stored. The observation grouping
		/// grows by 5 after each step (1, 6, 11, …), so later models use fewer rows. The sweep
		/// stops at the first infeasible model, when the goal passes the maximum, or when the rows
		/// are full. For example, with a maximum of 8 and N=4 the goals are 0, 2, 4, 6 and 8.
		/// </summary>
		private int MaxPercentileOrProbability(double[][] solutions, double percentile, double reqGoal, long useProbOrPer)
		{
			double[][] candidates = new double[searchParameters.PORTFOLIO_MAX_SOLUTION][];
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				candidates[i] = new double[projectVariables.Count + 1];
			}
			double[] returns = new double[observationCount];
			
			int count = 0;
			int grouping = 1;
			double meanGoal = 0.0;
			double maxMean = maximumReturn;
			do
			{
				int found = MaxPercentileMeanAtLeast(candidates, meanGoal, grouping);
				if (found == 0)
				{
					break;
				}
				grouping += 5;
				for (int j = 0; j < found; j++)
				{
					ComputePortfolioReturns(candidates[j], returns);
					double value;
					if (useProbOrPer == 1L)
					{
						value = Statistics.FractionAtOrAbove(returns, percentile);
					}
					else
					{
						value = Statistics.Percentile(returns, percentile);
					}
					if (traceEnabled)
					{
						DebugLog.WriteText(string.Concat(new object[]
						{
							value, 
							" < ", 
							reqGoal, 
							" < ", 
							percentile, 
							"\n"
						}));
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("Storing Solution\n");
					}
					foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
					{
						solutions[count][variable.GetIndex()] = candidates[j][variable.GetIndex()];
					}
					if (traceEnabled)
					{
						DebugLog.WriteArray(solutions[count]);
					}
					count++;
					if (count >= searchParameters.PORTFOLIO_MAX_SOLUTION)
					{
						break;
					}
				}
				// If maximumReturn is near zero, the loop condition stops after the first pass,
				// because the do-while body always runs once.
				meanGoal += maxMean / (double) searchParameters.PORTFOLIO_MAX_SOLUTION;
			}
			while (!(meanGoal > maxMean) && (!SearchEngine.IsNear(maxMean, 0.0) && count < searchParameters.PORTFOLIO_MAX_SOLUTION));
			return count;
		}
		
		/// <summary>
		/// Uses the same mean-goal sweep with full observation rows, but keeps only candidates
		/// whose real mean reaches reqGoal. The coefficient of variation divides a deviation
		/// measure by the mean, with the measure chosen by useSemi. Unlike
		/// MaxPercentileOrProbability, an infeasible step does not end the sweep; it simply moves
		/// on to the next goal.
		/// </summary>
		private int MinCoeffOfVarMeanAtLeast(double[][] solutions, double reqGoal, int useSemi)
		{
			double[][] candidates = new double[searchParameters.PORTFOLIO_MAX_SOLUTION][];
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				candidates[i] = new double[projectVariables.Count + 1];
			}
			double[] returns = new double[observationCount];
			int count = 0;
			double best =  - 1.0;
			if (traceEnabled)
			{
				DebugLog.WriteText("\nMinCoeffOfVarSTMeanGE called\n");
				DebugLog.WriteText("reqGoal = " + reqGoal);
				DebugLog.WriteText("useSemi = " + useSemi);
			}
			double maxMean = maximumReturn;
			double meanGoal = 0.0;
			do
			{
				int found = MaxPercentileMeanAtLeast(candidates, meanGoal, 1);
				for (int j = 0; j < found; j++)
				{
					ComputePortfolioReturns(candidates[j], returns);
					double mean = Statistics.Mean(returns);
					double coefficient;
					if (useSemi == 1)
					{
						coefficient = Statistics.LowerSemideviation(returns, mean) / mean;
					}
					else if (useSemi == 2)
					{
						coefficient = Statistics.LowerPartialDeviation(returns, mean) / mean;
					}
					else
					{
						coefficient = Statistics.StandardDeviationAboutMean(returns, mean) / mean;
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("\nbest = " + best);
						DebugLog.WriteText("coeff = " + coefficient);
						DebugLog.WriteText("mean = " + mean);
					}
					// The filter uses the portfolio's actual mean over the observations, not the
					// model's mean row.
					if (mean >= reqGoal)
					{
						if (traceEnabled)
						{
							DebugLog.WriteText("Storing Solution\n");
						}
						foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
						{
							solutions[count][variable.GetIndex()] = candidates[j][variable.GetIndex()];
						}
						count++;
						if (traceEnabled)
						{
							DebugLog.WriteArray(solutions[count - 1]);
						}
						if (count >= searchParameters.PORTFOLIO_MAX_SOLUTION)
						{
							break;
						}
						best = coefficient;
					}
				}
				meanGoal += maxMean / (double) searchParameters.PORTFOLIO_MAX_SOLUTION;
			}
			while (!(meanGoal > maxMean) && (!SearchEngine.IsNear(maxMean, 0.0) && count < searchParameters.PORTFOLIO_MAX_SOLUTION));
			return count;
		}
		
		/// <summary>
		/// Linear model with no extra rows or columns that maximises the sum of each project
		/// variable's mean times its weight. It returns one solution in row 0, or none when the
		/// model is infeasible.
		/// </summary>
		private int MaxMean(double[][] solutions)
		{
			if (traceEnabled)
			{
				DebugLog.WriteText("MaxMean Called\n");
			}
			solver = new OptFolioSolver(definition);
			solver.ConfigureProblem(0, 0);
			solver.SetMaximize();
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
					if (traceEnabled)
					{
						DebugLog.WriteHeader("+ " + projectVariable.GetMean() + " " + variable.GetIndex());
					}
					solver.SetObjectiveCoefficient(variable.GetIndex(), projectVariable.GetMean());
				}
			}
			if (traceEnabled)
			{
				DebugLog.WriteText(" ");
			}
			solver.Optimize("OptFolio Start MaxMean");
			if (solver.IsFeasible())
			{
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						solutions[0][variable.GetIndex()] = solver.GetVariableValue(variable.GetIndex());
					}
				}
				if (traceEnabled)
				{
					DebugLog.WriteArray(solutions[0]);
				}
				return 1;
			}
			return 0;
		}
		
		/// <summary>
		/// Runs the mean-goal sweep with full observation rows and stores every candidate found
		/// until the goal passes maximumReturn or the rows are full.
		/// </summary>
		private int MinStdDevPercentileAtLeast(double[][] solutions, double reqGoal, double percentile)
		{
			if (traceEnabled)
			{
				DebugLog.WriteText("\nMinStdDevSTPerGE called\n");
				DebugLog.WriteText("reqGoal = " + reqGoal);
				DebugLog.WriteText("percentile = " + percentile);
			}
			double[][] candidates = new double[searchParameters.PORTFOLIO_MAX_SOLUTION][];
			for (int i = 0; i < searchParameters.PORTFOLIO_MAX_SOLUTION; i++)
			{
				candidates[i] = new double[projectVariables.Count + 1];
			}
			double[] returns = new double[observationCount];
			int count = 0;
			double maxMean = maximumReturn;
			double meanGoal = 0.0;
			do
			{
				int found = MaxPercentileMeanAtLeast(candidates, meanGoal, 1);
				for (int j = 0; j < found; j++)
				{
					ComputePortfolioReturns(candidates[j], returns);
					double value = Statistics.Percentile(returns, percentile);
					if (traceEnabled)
					{
						DebugLog.WriteText(string.Concat(new object[]
						{
							value, 
							" > ", 
							reqGoal, 
							" for mean = ", 
							meanGoal, 
							"\n"
						}));
					}
					if (traceEnabled)
					{
						DebugLog.WriteText("Storing Solution\n");
					}
					foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
					{
						solutions[count][variable.GetIndex()] = candidates[j][variable.GetIndex()];
					}
					count++;
					if (traceEnabled)
					{
						DebugLog.WriteArray(solutions[count - 1]);
					}
					if (count >= searchParameters.PORTFOLIO_MAX_SOLUTION)
					{
						break;
					}
				}
				meanGoal += maxMean / (double) searchParameters.PORTFOLIO_MAX_SOLUTION;
			}
			while (!(meanGoal > maxMean) && (!SearchEngine.IsNear(maxMean, 0.0) && count < searchParameters.PORTFOLIO_MAX_SOLUTION));
			return count;
		}
		
		/// <summary>
		/// Fills dotproduct[i] with the sum over variables of weight times observation i. For
		/// example, weights 0.5 and 1 with observations 4 and 2 give 4. The foreach casts every
		/// list entry to a project variable, so any other entry throws InvalidCastException.
		/// </summary>
		private void ComputePortfolioReturns(double[] values, double[] dotproduct)
		{
			// Clears only as many entries as the first variable has observations, matching how the
			// caller sized the array.
			for (int i = 0; i < ((com.qualavan.optquest.COptQuestProjectVariable) projectVariables[0]).GetNumberOfObservations(); i++)
			{
				dotproduct[i] = 0.0;
			}
			foreach (com.qualavan.optquest.COptQuestProjectVariable variable in projectVariables)
			{
				for (int i = 0; i < variable.GetNumberOfObservations(); i++)
				{
					dotproduct[i] += values[variable.GetIndex()] * variable.GetObservationAt(i);
				}
			}
		}
		
		/// <summary>
		/// Downside covariance: entry (i,j) = d_i × d_j × ρ_ij, using semideviations for d and
		/// full-series correlations for ρ. Arrays are allocated fresh because the deviation builder
		/// accumulates with +=.
		/// </summary>
		private void ComputeSemiCovariance()
		{
			covariance = new double[variableCount + 1][];
			for (int i = 0; i < variableCount + 1; i++)
			{
				covariance[i] = new double[variableCount + 1];
			}
			deviations = new double[variableCount + 1];
			correlations = new double[variableCount + 1][];
			for (int i = 0; i < variableCount + 1; i++)
			{
				correlations[i] = new double[variableCount + 1];
			}
			ComputeSemideviations();
			ComputeCorrelations();
			foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
			{
				if (row is com.qualavan.optquest.COptQuestProjectVariable)
				{
					foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
					{
						if (column is com.qualavan.optquest.COptQuestProjectVariable)
						{
							covariance[row.GetIndex()][column.GetIndex()] = deviations[row.GetIndex()] * deviations[column.GetIndex()] * correlations[row.GetIndex()][column.GetIndex()];
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same construction as ComputeSemiCovariance, but d comes from partial deviations that
		/// average only over below-mean observations.
		/// </summary>
		private void ComputePartialCovariance()
		{
			covariance = new double[variableCount + 1][];
			for (int i = 0; i < variableCount + 1; i++)
			{
				covariance[i] = new double[variableCount + 1];
			}
			deviations = new double[variableCount + 1];
			correlations = new double[variableCount + 1][];
			for (int i = 0; i < variableCount + 1; i++)
			{
				correlations[i] = new double[variableCount + 1];
			}
			ComputePartialDeviations();
			ComputeCorrelations();
			foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
			{
				if (row is com.qualavan.optquest.COptQuestProjectVariable)
				{
					foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
					{
						if (column is com.qualavan.optquest.COptQuestProjectVariable)
						{
							covariance[row.GetIndex()][column.GetIndex()] = deviations[row.GetIndex()] * deviations[column.GetIndex()] * correlations[row.GetIndex()][column.GetIndex()];
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sample covariance with an n−1 divisor. If even the smallest absolute entry is above 1,
		/// the whole matrix is divided by it. For example, a smallest entry of 4 divides every
		/// entry by 4, which scales the risk but keeps the same minimising weights.
		/// </summary>
		private void ComputeCovariance()
		{
			double minAbs = double.MaxValue;
			covariance = new double[variableCount + 1][];
			for (int i = 0; i < variableCount + 1; i++)
			{
				covariance[i] = new double[variableCount + 1];
			}
			foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
			{
				if (row is com.qualavan.optquest.COptQuestProjectVariable)
				{
					foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
					{
						if (column is com.qualavan.optquest.COptQuestProjectVariable)
						{
							com.qualavan.optquest.COptQuestProjectVariable first = (com.qualavan.optquest.COptQuestProjectVariable) row;
							com.qualavan.optquest.COptQuestProjectVariable second = (com.qualavan.optquest.COptQuestProjectVariable) column;
							covariance[row.GetIndex()][column.GetIndex()] = 0.0;
							for (int j = 0; j < observationCount; j++)
							{
								covariance[row.GetIndex()][column.GetIndex()] += (first.GetMean() - first.GetObservationAt(j)) * (second.GetMean() - second.GetObservationAt(j));
							}
							covariance[row.GetIndex()][column.GetIndex()] /= (double) (observationCount - 1);
							if (System.Math.Abs(covariance[row.GetIndex()][column.GetIndex()]) < minAbs)
							{
								minAbs = System.Math.Abs(covariance[row.GetIndex()][column.GetIndex()]);
							}
						}
					}
				}
			}
			if (traceEnabled)
			{
				DebugLog.WriteText("minAbs = " + minAbs);
			}
			if (minAbs > 1.0)
			{
				foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
				{
					if (row is com.qualavan.optquest.COptQuestProjectVariable)
					{
						foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
						{
							if (column is com.qualavan.optquest.COptQuestProjectVariable)
							{
								covariance[row.GetIndex()][column.GetIndex()] /= minAbs;
							}
						}
					}
				}
			}
			foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
			{
				if (traceEnabled)
				{
					DebugLog.WriteArray(covariance[row.GetIndex()]);
				}
			}
		}
		
		/// <summary>
		/// Squares the gaps of below-mean observations but divides by all observations minus one,
		/// then takes the root. With one observation or none, the result is 0.
		/// </summary>
		private void ComputeSemideviations()
		{
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
					for (int i = 0; i < observationCount; i++)
					{
						if (projectVariable.GetObservationAt(i) < projectVariable.GetMean())
						{
							deviations[variable.GetIndex()] += (projectVariable.GetObservationAt(i) - projectVariable.GetMean()) * (projectVariable.GetObservationAt(i) - projectVariable.GetMean());
						}
					}
				}
			}
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					if (observationCount <= 1)
					{
						deviations[variable.GetIndex()] = 0.0;
					}
					else
					{
						deviations[variable.GetIndex()] = System.Math.Sqrt(deviations[variable.GetIndex()] / (double) (observationCount - 1));
					}
				}
			}
		}
		
		/// <summary>
		/// Like ComputeSemideviations, but the divisor is the number of below-mean observations
		/// minus one. For example, three values below the mean with squared gaps totalling 8 give
		/// sqrt(8/2) = 2. With one or no values below the mean, the result is 0.
		/// </summary>
		private void ComputePartialDeviations()
		{
			int[] belowMeanCounts = new int[projectVariables.Count + 1];
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
					belowMeanCounts[variable.GetIndex()] = 0;
					for (int i = 0; i < observationCount; i++)
					{
						if (projectVariable.GetObservationAt(i) < projectVariable.GetMean())
						{
							deviations[variable.GetIndex()] += (projectVariable.GetObservationAt(i) - projectVariable.GetMean()) * (projectVariable.GetObservationAt(i) - projectVariable.GetMean());
							belowMeanCounts[variable.GetIndex()]++;
						}
					}
				}
			}
			foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
			{
				if (variable is com.qualavan.optquest.COptQuestProjectVariable)
				{
					if (belowMeanCounts[variable.GetIndex()] <= 1)
					{
						deviations[variable.GetIndex()] = 0.0;
					}
					else
					{
						deviations[variable.GetIndex()] = System.Math.Sqrt(deviations[variable.GetIndex()] / (double) (belowMeanCounts[variable.GetIndex()] - 1));
					}
				}
			}
		}
		
		/// <summary>
		/// Pearson correlation from running sums over all observations. The diagonal is 1, and a
		/// near-zero denominator, as with a constant series, is also set to 1 instead of dividing.
		/// </summary>
		private void ComputeCorrelations()
		{
			foreach (com.qualavan.optquest.COptQuestVariable row in projectVariables)
			{
				if (row is com.qualavan.optquest.COptQuestProjectVariable)
				{
					foreach (com.qualavan.optquest.COptQuestVariable column in projectVariables)
					{
						double sumFirst = 0.0;
						double sumSecond = 0.0;
						double sumProduct = 0.0;
						double sumFirstSquares = 0.0;
						double sumSecondSquares = 0.0;
						if (column is com.qualavan.optquest.COptQuestProjectVariable)
						{
							if (row.GetIndex() == column.GetIndex())
							{
								correlations[row.GetIndex()][column.GetIndex()] = 1.0;
							}
							else
							{
								com.qualavan.optquest.COptQuestProjectVariable first = (com.qualavan.optquest.COptQuestProjectVariable) row;
								com.qualavan.optquest.COptQuestProjectVariable second = (com.qualavan.optquest.COptQuestProjectVariable) column;
								for (int i = 0; i < observationCount; i++)
								{
									sumFirst += first.GetObservationAt(i);
									sumSecond += second.GetObservationAt(i);
									sumProduct += first.GetObservationAt(i) * second.GetObservationAt(i);
									sumFirstSquares += first.GetObservationAt(i) * first.GetObservationAt(i);
									sumSecondSquares += second.GetObservationAt(i) * second.GetObservationAt(i);
								}
								double numerator = (double) observationCount * sumProduct - sumFirst * sumSecond;
								double denominator = System.Math.Sqrt(((double) observationCount * sumFirstSquares - sumFirst * sumFirst) * ((double) observationCount * sumSecondSquares - sumSecond * sumSecond));
								if (SearchEngine.IsNear(denominator, 0.0))
								{
									correlations[row.GetIndex()][column.GetIndex()] = 1.0;
								}
								else
								{
									correlations[row.GetIndex()][column.GetIndex()] = numerator / denominator;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sums upper bound times mean over positive-mean variables only. For example, means 3 and
		/// −1 with upper bounds 2 and 5 give 6. Negative-mean variables are left out because a
		/// portfolio aiming for the largest mean would hold none of them.
		/// </summary>
		private void ComputeMaximumReturn()
		{
			if (!maximumReturnComputed)
			{
				maximumReturn = 0.0;
				foreach (com.qualavan.optquest.COptQuestVariable variable in projectVariables)
				{
					if (variable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						com.qualavan.optquest.COptQuestProjectVariable projectVariable = (com.qualavan.optquest.COptQuestProjectVariable) variable;
						if (projectVariable.GetMean() > 0.0)
						{
							maximumReturn += projectVariable.GetUpperBound() * projectVariable.GetMean();
						}
					}
				}
				maximumReturnComputed = true;
			}
		}
	}
}
