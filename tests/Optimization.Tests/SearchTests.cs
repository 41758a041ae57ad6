using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>The library's way: a subclass built with the search parameters evaluates each solution.</summary>
	internal class SearchProblem : COptQuestOptimization
	{
		internal COptQuestUserControlledObjective Objective = new COptQuestUserControlledObjective("f");
		internal Action<COptQuestSolution> Evaluation;

		internal SearchProblem(int meta) : base(new COptQuestSearchParameters { META_DEFAULT = meta })
		{
		}

		/// <summary>Adds the objective Evaluate sets to the function's value.</summary>
		internal void Set(bool maximize, Func<COptQuestSolution, double> function)
		{
			Evaluation = s => s.SetObjectiveValue(Objective, function(s));
			if (maximize)
				Objective.SetMaximize();
			AddObjective(Objective);
		}

		internal T Add<T>(T variable) where T : COptQuestVariable
		{
			AddVariable(variable);
			return variable;
		}

		public override void Evaluate(COptQuestSolution solution)
		{
			if (solution != null)
				Evaluation?.Invoke(solution);
		}

		/// <summary>Runs behind the licence check and gives the best solution.</summary>
		internal COptQuestSolution Run(int iterations)
		{
			SetMaximumIterations(iterations);
			BehindLicence.Begin(this);
			Optimize();
			return GetBestSolution();
		}

		/// <summary>The generators (SolutionInfo algorithms) the evaluated solutions came from.</summary>
		internal ISet<int> Generators()
		{
			HashSet<int> algorithms = new HashSet<int>();
			for (int i = 1; i <= GetNumberofCompletedIterations(); i++)
				algorithms.Add(GetIterationSolution(i).solution.getSolutionInfo().GetAlgorithm());
			return algorithms;
		}
	}

	public class SmoothFunctionSearch
	{
		[Fact]
		public void DefaultSearchFindsTheMinimum()
		{
			// minimize (x - 1)^2 + (y + 2)^2 + 3 over [-5, 5]^2 -> 3 at (1, -2)
			SearchProblem p = new SearchProblem(0);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", -5, 5));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", -5, 5));
			p.Set(false, s => Math.Pow(s.GetVariableValue(x) - 1, 2) + Math.Pow(s.GetVariableValue(y) + 2, 2) + 3);
			COptQuestSolution best = p.Run(300);
			Assert.Equal(3, best.GetObjectiveValue(p.Objective), 3);
			Assert.Equal(1, best.GetVariableValue(x), 2);
			Assert.Equal(-2, best.GetVariableValue(y), 2);
			Assert.True(p.Generators().Count >= 3, string.Join(",", p.Generators()));
		}
	}

	public class LinearConstraintsSearch
	{
		[Fact]
		public void DefaultSearchSolvesTheLinearProgram()
		{
			// maximize 5x + 4y s.t. 6x + 4y <= 24, x + 2y <= 6 -> 21 at (3, 1.5)
			SearchProblem p = new SearchProblem(1);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", 0, 10));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", 0, 10));
			COptQuestObjectiveFunction f = new COptQuestObjectiveFunction("f");
			f.AddVariable(x, 5);
			f.AddVariable(y, 4);
			f.SetMaximize();
			p.AddObjectiveFunction(f);
			COptQuestLEConstraint c1 = new COptQuestLEConstraint("c1", 24);
			c1.AddVariable(x, 6);
			c1.AddVariable(y, 4);
			p.AddConstraint(c1);
			COptQuestLEConstraint c2 = new COptQuestLEConstraint("c2", 6);
			c2.AddVariable(x, 1);
			c2.AddVariable(y, 2);
			p.AddConstraint(c2);
			COptQuestSolution best = p.Run(100);
			Assert.Equal(21, best.GetObjectiveValue(f), 4);
			Assert.Equal(3, best.GetVariableValue(x), 4);
			Assert.Equal(1.5, best.GetVariableValue(y), 4);
		}

		[Fact]
		public void DefaultSearchReachesAnOptimumInsideTheConstraint()
		{
			// minimize (x - 1)^2 + (y - 1)^2 s.t. 2x + y <= 10, x in [0, 4], y in [0, 6] -> 0 at (1, 1), strictly inside
			SearchProblem p = new SearchProblem(0);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", 0, 4));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", 0, 6));
			p.Set(false, s => Math.Pow(s.GetVariableValue(x) - 1, 2) + Math.Pow(s.GetVariableValue(y) - 1, 2));
			COptQuestLEConstraint c = new COptQuestLEConstraint("c", 10);
			c.AddVariable(x, 2);
			c.AddVariable(y, 1);
			p.AddConstraint(c);
			COptQuestSolution best = p.Run(300);
			Assert.Equal(0, best.GetObjectiveValue(p.Objective), 3);
			Assert.Equal(1, best.GetVariableValue(x), 2);
			Assert.Equal(1, best.GetVariableValue(y), 2);
		}
	}

	public class KnapsackSearch
	{
		[Fact]
		public void DefaultSearchFillsTheKnapsack()
		{
			// values 10 13 7 8 4 6, weights 5 7 4 3 2 4, capacity 14 -> 29 with items 0, 2, 3, 4
			double[] values = { 10, 13, 7, 8, 4, 6 }, weights = { 5, 7, 4, 3, 2, 4 };
			SearchProblem p = new SearchProblem(0);
			COptQuestBinaryVariable[] take = new COptQuestBinaryVariable[6];
			COptQuestLEConstraint capacity = new COptQuestLEConstraint("capacity", 14);
			for (int i = 0; i < 6; i++)
			{
				take[i] = p.Add(new COptQuestBinaryVariable("take" + i));
				capacity.AddVariable(take[i], weights[i]);
			}
			p.AddConstraint(capacity);
			p.Set(true, s => Enumerable.Range(0, 6).Sum(i => values[i] * s.GetVariableValue(take[i])));
			COptQuestSolution best = p.Run(200);
			Assert.Equal(29, best.GetObjectiveValue(p.Objective));
			Assert.Equal(new double[] { 1, 0, 1, 1, 1, 0 }, take.Select(t => best.GetVariableValue(t)));
			Assert.True(p.Generators().Count >= 3, string.Join(",", p.Generators()));
		}
	}

	public class SequencingSearch
	{
		[Fact]
		public void DefaultSearchFindsTheShortestTour()
		{
			// a round trip through four cities, each city's place in it a permutation variable -> 21 by 0, 2, 3, 1
			double[,] distance = { { 0, 2, 9, 10 }, { 1, 0, 6, 4 }, { 15, 7, 0, 8 }, { 6, 3, 12, 0 } };
			SearchProblem p = new SearchProblem(0);
			COptQuestPermutationGroup group = new COptQuestPermutationGroup();
			COptQuestPermutationVariable[] city = new COptQuestPermutationVariable[4];
			for (int i = 0; i < 4; i++)
			{
				city[i] = p.Add(new COptQuestPermutationVariable("city" + i));
				group.AddVariable(city[i]);
			}
			p.AddPermutationGroup(group);
			p.Set(false, s =>
			{
				int[] order = Enumerable.Range(0, 4).OrderBy(i => s.GetVariableValue(city[i])).ToArray();
				return Enumerable.Range(0, 4).Sum(i => distance[order[i], order[(i + 1) % 4]]);
			});
			Assert.Equal(21, p.Run(100).GetObjectiveValue(p.Objective));
			Assert.True(p.Generators().Count >= 3, string.Join(",", p.Generators()));
		}
	}

	public class DiversityMetaSearch
	{
		[Fact]
		public void DiversitySearchFindsTheMinimum()
		{
			// minimize (x - 2)^2 + |y + 1| over integers in [-4, 4] -> 0 at (2, -1)
			SearchProblem p = new SearchProblem(2);
			COptQuestIntegerVariable x = p.Add(new COptQuestIntegerVariable("x", -4, 4));
			COptQuestIntegerVariable y = p.Add(new COptQuestIntegerVariable("y", -4, 4));
			p.Set(false, s => Math.Pow(s.GetVariableValue(x) - 2, 2) + Math.Abs(s.GetVariableValue(y) + 1));
			Assert.Equal(0, p.Run(200).GetObjectiveValue(p.Objective));
		}
	}

	public class DesignOfExperimentsMetaSearch
	{
		[Fact]
		public void DesignOfExperimentsFindsTheBestCorner()
		{
			// maximize 2x - y + 3z over [0, 1]^3: the optimum is a corner of the design, (1, 0, 1) -> 5
			SearchProblem p = new SearchProblem(8);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", 0, 1));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", 0, 1));
			COptQuestContinuousVariable z = p.Add(new COptQuestContinuousVariable("z", 0, 1));
			p.Set(true, s => 2 * s.GetVariableValue(x) - s.GetVariableValue(y) + 3 * s.GetVariableValue(z));
			Assert.Equal(5, p.Run(100).GetObjectiveValue(p.Objective));
		}
	}

	public class KrigingMetaSearch
	{
		[Fact]
		public void KrigingSearchFindsTheMinimum()
		{
			// minimize (x - 1)^2 + (y + 2)^2 over integers in [-5, 5] -> 0 at (1, -2)
			SearchProblem p = new SearchProblem(15);
			COptQuestIntegerVariable x = p.Add(new COptQuestIntegerVariable("x", -5, 5));
			COptQuestIntegerVariable y = p.Add(new COptQuestIntegerVariable("y", -5, 5));
			p.Set(false, s => Math.Pow(s.GetVariableValue(x) - 1, 2) + Math.Pow(s.GetVariableValue(y) + 2, 2));
			COptQuestSolution best = p.Run(60);
			Assert.Equal(0, best.GetObjectiveValue(p.Objective));
			Assert.Equal(SolutionInfo.Krig, best.solution.getSolutionInfo().GetAlgorithm());
		}
	}

	public class FrontierSearch
	{
		[Fact]
		public void FrontierIsFoundAndTheLinearProgramRatesItsSolutions()
		{
			// minimize x + y and h(x) + y, h = 4, 3.5, 3, 1, 0, x, y integers in [0, 4]: the frontier is y = 0,
			// of which (0, 4), (3, 1), (4, 0) are supported (best for some weighting) and (1, 3.5), (2, 3) are not
			double[] h = { 4, 3.5, 3, 1, 0 };
			SearchProblem p = new SearchProblem(0);
			COptQuestIntegerVariable x = p.Add(new COptQuestIntegerVariable("x", 0, 4));
			COptQuestIntegerVariable y = p.Add(new COptQuestIntegerVariable("y", 0, 4));
			COptQuestFrontierMultiObjective frontier = new COptQuestFrontierMultiObjective("frontier");
			COptQuestUserControlledObjective f1 = new COptQuestUserControlledObjective("f1"), f2 = new COptQuestUserControlledObjective("f2");
			frontier.AddObjective(f1);
			frontier.AddObjective(f2);
			p.AddObjective(frontier);
			p.Evaluation = s =>
			{
				s.SetObjectiveValue(f1, s.GetVariableValue(x) + s.GetVariableValue(y));
				s.SetObjectiveValue(f2, h[(int)s.GetVariableValue(x)] + s.GetVariableValue(y));
			};
			p.Run(100);
			Assert.Equal(new double[] { 0, 1, 2, 3, 4 }, p.GetPatternFrontier().Select(s => s.GetObjectiveValue(f1)).OrderBy(v => v));
			// the linear program's shortfall: how much the best weighting leaves the solution behind an evaluated one
			double[] shortfall = { 0, 0.25, 0.5, 0, 0 };
			SearchEngine context = BehindLicence.Context(p.Wrapper);
			foreach (COptQuestSolution s in p.GetPatternFrontier())
			{
				ParetoFrontSolver lp = new ParetoFrontSolver(context);
				Assert.True(lp.Solve(s.solution));
				Assert.Equal(shortfall[(int)s.GetObjectiveValue(f1)], lp.GetObjectiveValue(), 6);
			}
		}
	}
}
