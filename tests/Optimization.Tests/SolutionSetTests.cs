using System;
using System.Collections.Generic;
using System.Linq;
using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	public class SolutionSetJob
	{
		/// <summary>Minimizes (x - 3)^2 + 2 (y - 7)^2 over the integers 0..9, requiring y <= 6, and records what it evaluated.</summary>
		class Grid : COptQuestOptimization
		{
			internal COptQuestIntegerVariable X = new COptQuestIntegerVariable("x", 0, 9), Y = new COptQuestIntegerVariable("y", 0, 9);
			internal COptQuestUserControlledObjective F = new COptQuestUserControlledObjective("f");
			internal COptQuestUpperRequirement R = new COptQuestUpperRequirement("y", 6);
			internal Dictionary<int, double> Evaluated = new Dictionary<int, double>();

			public override void Evaluate(COptQuestSolution solution)
			{
				double f = Math.Pow(solution.GetVariableValue(X) - 3, 2) + 2 * Math.Pow(solution.GetVariableValue(Y) - 7, 2);
				solution.SetObjectiveValue(F, f);
				solution.SetRequirementValue(R, solution.GetVariableValue(Y));
				Evaluated[solution.GetIteration()] = f;
			}

			/// <summary>Builds the problem and runs it, behind the licence check, for the given iterations.</summary>
			internal static Grid Run(int iterations)
			{
				Grid g = new Grid();
				g.AddVariable(g.X);
				g.AddVariable(g.Y);
				g.F.SetMinimize();
				g.AddObjective(g.F);
				g.AddRequirement(g.R);
				g.SetMaximumIterations(iterations);
				BehindLicence.Begin(g);
				g.Optimize();
				return g;
			}
		}

		class EvenX : ISolutionFilter
		{
			internal COptQuestVariable X;
			public bool IncludeInSet(COptQuestSolution solution) => solution.GetVariableValue(X) % 2 == 0;
		}

		class Feasible : ISolutionFilter
		{
			public bool IncludeInSet(COptQuestSolution solution) => solution.IsFeasible();
		}

		[Fact]
		public void SetsHoldTheRunsSolutionsInEachOrder()
		{
			Grid g = Grid.Run(60);
			Assert.Equal(60, g.Evaluated.Count);
			Assert.Equal(2, g.GetBestSolution().GetObjectiveValue(g.F));
			Assert.Equal(3, g.GetBestSolution().GetVariableValue(g.X));
			Assert.True(g.GetNumberOfInfeasibleSolutions() > 0);
			Func<int, (bool, double)> feasibleFirst = i => (g.GetIterationSolution(i).GetVariableValue(g.Y) > 6, g.Evaluated[i]);

			COptQuestSolutionSet set = g.GetSolutionSet();
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_NTHBEST);
			Assert.Equal(g.Evaluated.Keys.Select(feasibleFirst).OrderBy(k => k), set.GetSolutionsInSet().Select(s => feasibleFirst(s.GetIteration())));
			set.LoadSolutionSet(5, COptQuestSolutionSet.ORDER_NTHBEST);
			Assert.Equal(g.Evaluated.Keys.Select(feasibleFirst).OrderBy(k => k).Take(5), set.GetSolutionsInSet().Select(s => feasibleFirst(s.GetIteration())));
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_ITERATION);
			Assert.Equal(Enumerable.Range(1, 60), set.GetSolutionsInSet().Select(s => s.GetIteration()));
			Assert.Equal(g.Evaluated.OrderBy(e => e.Key).Select(e => e.Value), set.GetSolutionsInSet().Select(s => s.GetObjectiveValue(g.F)));
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_DONTCARE);
			Assert.Equal(Enumerable.Range(1, 60), set.GetSolutionsInSet().Select(s => s.GetIteration()).OrderBy(i => i));

			set.SetSolutionFilter(new EvenX { X = g.X });
			IEnumerable<int> even = Enumerable.Range(1, 60).Where(i => g.GetIterationSolution(i).GetVariableValue(g.X) % 2 == 0);
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_NTHBEST);
			Assert.Equal(even.Select(feasibleFirst).OrderBy(k => k), set.GetSolutionsInSet().Select(s => feasibleFirst(s.GetIteration())));
			Assert.All(set.GetSolutionsInSet(), s => Assert.Equal(0, s.GetVariableValue(g.X) % 2));
			set.LoadSolutionSet(3, COptQuestSolutionSet.ORDER_ITERATION);
			Assert.Equal(even.Take(3), set.GetSolutionsInSet().Select(s => s.GetIteration()));
			Assert.True(even.Count() < 60);
		}

		[Fact]
		public void MedianAndSensitivityOfASet()
		{
			Grid g = Grid.Run(21);
			COptQuestSolutionSet set = g.GetSolutionSet();
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_ITERATION);
			double[] x = set.GetSolutionsInSet().Select(s => s.GetVariableValue(g.X)).OrderBy(v => v).ToArray();
			Assert.Equal(21, x.Length);
			Assert.Equal(x[10], set.CalculateStatistic(g.X, 2, 0));
			Assert.NotEqual(x.Average(), set.CalculateStatistic(g.X, 2, 0));
			// only the feasible ones: the worst of them, which the range is taken from, is in the set
			set.SetSolutionFilter(new Feasible());
			set.LoadSolutionSet(-1, COptQuestSolutionSet.ORDER_NTHBEST);
			Assert.Equal(-1, set.CalculateSensitivity(g.F));
		}
	}
}
