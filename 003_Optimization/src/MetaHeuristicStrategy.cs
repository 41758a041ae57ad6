using System;
using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// The default search (META_DEFAULT 0 and 1), a scatter search. Seeds and a diverse population
	/// fill the reference set; pairs holding a new member are combined and new members mutated; a
	/// round that brings nothing new rebuilds the set. Local searches start from each new best.
	/// </summary>
	internal class MetaHeuristicStrategy : SearchAlgorithm
	{
		private SimplexState simplexState;
		private SimplexOptimizer simplex;
		private Solution simplexBase;
		private DiscriminantAnalysis discriminant;

		internal MetaHeuristicStrategy(SearchEngine optQuestDef, int optQuestLicense) : base(optQuestDef, optQuestLicense)
		{
		}

		/// <summary>
		/// Queues the next solutions to evaluate </summary>
		protected internal override void OnBegin()
		{
			// nothing more once a MILP solved the problem and the user asked to stop on it
			if (!searchParameters.generateNewSolutions || (definition.SolvedByLinearProgram && definition.StopOnSuccessfulMILP))
			{
				return;
			}
			if (!isSeeded)
			{
				isSeeded = true;
				Seed();
			}
			else if (!StepSimplex())
			{
				if (!solutionPool.IsUnderfilled() && !Combine())
				{
					Rebuild();
				}
				if (QueuedCount() <= 0)
				{
					Diversify(Math.Max(1, solutionPool.GetReferenceSet().GetMaxSolutions() - solutionPool.Count()));
				}
			}
			// a small discrete space is finally enumerated
			if (QueuedCount() <= 0 && AreAllVariablesValid())
			{
				new EnumerationSearch(definition, variablePrecision, enumerationState).Generate();
			}
		}

		/// <summary>
		/// Improves each new best solution </summary>
		protected internal override void OnStart()
		{
			new GradientAnalysisHeuristic(definition, variablePrecision).Generate();
			new DiscreteMoveSearch(definition, variablePrecision).Generate();
		}

		protected internal override void ResetSearchFlags()
		{
			base.ResetSearchFlags();
			simplexState = null;
			simplexBase = null;
		}

		private int QueuedCount()
		{
			return definition.GetUnevaluatedSolutions().GetCount();
		}

		/// <summary>
		/// Starting solutions: portfolio, LP, zero, bounds and a diverse population </summary>
		private void Seed()
		{
			new PortfolioOptimizer(definition, variablePrecision).Generate();
			LinearProgramSearch lp = new LinearProgramSearch(definition, variablePrecision);
			if (definition.IsLinearProblem())
			{
				lp.Solve();
				if (definition.SolvedByLinearProgram && definition.StopOnSuccessfulMILP)
				{
					return;
				}
			}
			else
			{
				lp.Generate();
			}
			new ZeroSolutionGenerator(definition, variablePrecision).Generate();
			new BoundarySeedHeuristic(definition, variablePrecision).Generate();
			Diversify(searchParameters.DIVERSITY_NUMSOLUTIONS);
		}

		/// <summary>
		/// Queues up to count diverse solutions, widening the sample until one is new </summary>
		private void Diversify(int count)
		{
			int queued = QueuedCount();
			int maxSize = searchParameters.DIVERSITY_MEGA_INIT;
			while (QueuedCount() <= queued && maxSize <= searchParameters.DIVERSITY_MEGA_MAX)
			{
				new PopulationInitializer(definition, maxSize, count, variablePrecision, populationData).Generate();
				maxSize = (int)(maxSize * searchParameters.DIVERSITY_EXPANSION_FACTOR);
			}
		}

		/// <summary>
		/// Nelder-Mead from the best solution once the reference set is built, over continuous problems;
		/// it moves one vertex per evaluation and starts again from a better solution found by the others. </summary>
		/// <returns> whether solutions are queued </returns>
		private bool StepSimplex()
		{
			Solution best = historyPool.GetBestSolution();
			if (simplexState != null && simplexState.State == SimplexState.StateDone)
			{
				simplexState = null;
				simplexBase = best;
			}
			if (simplexState == null && best != simplexBase && !solutionPool.IsUnderfilled()
				&& !definition.IsFrontierMultiObjective() && definition.GetCombinationCount() < 0 && !definition.VariableGroups.HasPermutationVariables())
			{
				simplexBase = best;
				simplexState = new SimplexState(definition);
				simplexState.BaseSolution = best;
				simplexState.HasRequirements = definition.HasRequirements();
				simplex = new SimplexOptimizer(definition, searchParameters.ENDING_VARIABLE_PRECISION);
				simplex.SetOwner(simplexState);
			}
			// a vertex met again as an evaluated duplicate is fed back at once
			while (simplexState != null && simplexState.State != SimplexState.StateDone
				&& (simplexState.CurrentSolution == null || simplexState.CurrentSolution.isEvaluated()))
			{
				IList<Solution> made = simplex.GetGeneratedSolutions();
				int count = made.Count;
				simplex.Generate();
				if (made.Count == count)
				{
					simplexState.State = SimplexState.StateDone; // the vertex could not be mapped to a feasible one
				}
				else
				{
					simplexState.CurrentSolution = made[made.Count - 1];
				}
			}
			return QueuedCount() > 0;
		}

		/// <summary>
		/// One scatter search round over the pairs holding a new reference solution </summary>
		/// <returns> false when the reference set holds nothing new </returns>
		private bool Combine()
		{
			IList<Solution> refSet = solutionPool.GetSolutions();
			List<Solution> fresh = new List<Solution>();
			foreach (Solution sol in refSet)
			{
				if (solutionPool.Contains(sol) && IsSupported(sol))
				{
					fresh.Add(sol);
				}
			}
			GeneticOperator ga = new GeneticOperator(definition, variablePrecision);
			bool anyNew = fresh.Count > 0;
			for (int i = 0; i < refSet.Count; i++)
			{
				bool isNew = fresh.Contains(refSet[i]);
				if (isNew)
				{
					ga.Mutate(refSet[i]);
				}
				for (int j = i + 1; j < refSet.Count; j++)
				{
					if (isNew || fresh.Contains(refSet[j]))
					{
						ga.CombineByVariableType(refSet[i], refSet[j]);
					}
				}
			}
			solutionPool.Clear();
			if (anyNew)
			{
				new SwapSolutionGenerator(definition, variablePrecision).Generate();
				new RegressionSolver(definition, variablePrecision, regressionState).Generate();
			}
			return anyNew;
		}

		/// <summary>
		/// Whether a new reference solution joins the pattern frontier search: some weighting of the objectives
		/// makes it at least as good as every evaluated solution (the linear program's shortfall is zero) </summary>
		private bool IsSupported(Solution sol)
		{
			if (!definition.IsFrontierMultiObjective())
			{
				return true;
			}
			ParetoFrontSolver pareto = new ParetoFrontSolver(definition);
			return pareto.Solve(sol) && SearchEngine.IsNear(pareto.GetObjectiveValue(), 0);
		}

		/// <summary>
		/// Rebuilds the reference set: model based samples from it, then it keeps its best
		/// (the frontier moves to its next phase) and a discriminant cut may narrow the region </summary>
		private void Rebuild()
		{
			if (searchParameters.bKRIG_GENERATOR && !definition.IsFrontierMultiObjective() && definition.GetCombinationCount() < 0 && solutionPool.Count() > 1)
			{
				new KrigingSearch(definition, variablePrecision, solutionPool.GetSolutions(), krigingData).Generate();
			}
			if (searchParameters.bCROSSENTROPY)
			{
				SampleCrossEntropy();
			}
			if (discriminant != null)
			{
				discriminant.ClearDefinition();
				discriminant = null;
				definition.ClassifyConstraints();
			}
			solutionPool.AdvanceIteration();
			Solution best = historyPool.GetBestSolution();
			if (DiscriminantAnalysis.IsEnabled(definition) && best != null && !definition.VariableGroups.HasPermutationVariables())
			{
				discriminant = new DiscriminantAnalysis(definition, best);
				discriminant.Execute();
				// the mapping heuristics must fit the constraints the cut added
				definition.ClassifyConstraints();
			}
		}

		/// <summary>
		/// Cross entropy: samples from the distribution of the reference set </summary>
		private void SampleCrossEntropy()
		{
			IList<Solution> elite = solutionPool.GetSolutions();
			GeneticOperator generator = new GeneticOperator(definition, variablePrecision);
			for (int n = 0; n < elite.Count && elite.Count > 1; n++)
			{
				Solution sol = new Solution(definition);
				foreach (COptQuestVariable var in definition.VariableGroups.GetVariables(VariableClassifier.RealVariables))
				{
					if (var is OrConstraintVariable)
					{
						continue;
					}
					double sum = 0, squares = 0;
					foreach (Solution s in elite)
					{
						sum += s.getVariableValue(var);
						squares += s.getVariableValue(var) * s.getVariableValue(var);
					}
					double mean = sum / elite.Count;
					if (var.isZeroOne())
					{
						sol.setVariableValue(var, definition.RandomSource.NextChance(mean) ? 1.0 : 0.0);
					}
					else
					{
						sol.setVariableValue(var, definition.RandomSource.NextNormal(mean, Math.Sqrt(Math.Max(squares / elite.Count - mean * mean, 0))));
					}
				}
				SolutionOperators.BuildFromReferenceSet(definition, elite, sol);
				sol.setSolutionInfo(new SolutionInfo(SolutionInfo.CrossEntropy, definition.CurrentIteration, elite));
				generator.TryAddSolution(sol);
			}
		}
	}
}
