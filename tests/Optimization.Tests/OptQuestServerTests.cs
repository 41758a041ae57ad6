using System;
using System.Linq;
using Xunit;

namespace Optimization.Tests
{
	public class VariablesJob
	{
		[Fact]
		public void VariablesOfEachKindReachTheMinimum()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			int y = l.Server.AddDiscreteVariable("y", 0, 10, 0.5);
			int i = l.Server.AddIntegerVariable("i", 0, 10);
			int b = l.Server.AddBinaryVariable("b");
			int d = l.Server.AddDesignVariable("d", 0, 4, 2);
			int[] p = { l.Server.AddPermutationVariable("p1"), l.Server.AddPermutationVariable("p2"), l.Server.AddPermutationVariable("p3") };
			int u = l.Server.AddUserControlledVariable("u");
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Pow(l.Value(s, x) - 1, 2) + Math.Pow(l.Value(s, y) - 3.5, 2) + Math.Pow(l.Value(s, i) - 7, 2)
				+ (1 - l.Value(s, b)) + Math.Abs(l.Value(s, d) - 2) + Enumerable.Range(0, 3).Sum(k => Math.Abs(l.Value(s, p[k]) - (3 - k)));
			l.Values = s => l.Server.SetSolutionVariableValue(s, u, l.Value(s, i) + l.Value(s, y));
			l.Optimize(300);
			int best = l.Server.GetBestSolution();
			Assert.InRange(l.Value(best, x), 0.8, 1.2);
			Assert.Equal(3.5, l.Value(best, y), 6);
			Assert.Equal(7, l.Value(best, i));
			Assert.Equal(1, l.Value(best, b));
			Assert.Equal(2, l.Value(best, d));
			Assert.Equal(new double[] { 3, 2, 1 }, p.Select(v => l.Value(best, v)));
			Assert.Equal(10.5, l.Value(best, u));
			Assert.Equal(Math.Pow(l.Value(best, x) - 1, 2), l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId), 9);
			Assert.Equal(300, l.Server.GetNumberofCompletedIterations());
			Assert.Equal(300, l.Evaluated);
			Assert.Equal(300, l.Server.GetNumberOfFeasibleSolutions());
			Assert.Equal(0, l.Server.GetNumberOfInfeasibleSolutions());
		}
	}

	public class RunOutcomeJob
	{
		[Fact]
		public void ListenersErrorReachesTheCaller()
		{
			Listener l = new Listener();
			l.Server.AddContinuousVariable("x", 0, 1);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => throw new InvalidOperationException("evaluator failed");
			Assert.Equal("evaluator failed", Assert.Throws<InvalidOperationException>(() => l.Optimize(10)).Message);
		}

		[Fact]
		public void IterationNotRunGivesMinusOne()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 1);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => l.Value(s, x);
			l.Optimize(10);
			Assert.Equal(10, l.Server.GetIterationSolution(10));
			Assert.Equal(-1, l.Server.GetIterationSolution(11));
		}
	}

	public class PermutationGroupJob
	{
		[Fact]
		public void FiveJobsAreSequencedByWeightedShortestProcessingTime()
		{
			double[] time = { 3, 1, 4, 2, 5 }, weight = { 1, 3, 2, 4, 1 };
			Listener l = new Listener();
			int jobs = l.Server.AddPermutationGroup();
			int[] job = Enumerable.Range(1, 5).Select(k => l.Server.AddPermutationVariable("job" + k)).ToArray();
			foreach (int v in job)
				l.Server.AddVariableToPermutationGroup(jobs, v);
			int pair = l.Server.AddPermutationGroup();
			int a = l.Server.AddPermutationVariable("a"), b = l.Server.AddPermutationVariable("b");
			l.Server.AddVariableToPermutationGroup(pair, a);
			l.Server.AddVariableToPermutationGroup(pair, b);
			Assert.Equal(5, l.Server.GetNumberOfVariablesInGroup(jobs));
			Assert.Equal(2, l.Server.GetNumberOfVariablesInGroup(pair));
			Assert.True(l.Server.PermutationGroupContainsVariable(jobs, job[2]));
			Assert.False(l.Server.PermutationGroupContainsVariable(jobs, a));
			Assert.True(l.Server.PermutationGroupContainsVariable(pair, b));
			l.ObjectiveId = l.Server.AddUserControlledObjective("weighted completion", false);
			bool allPermutations = true;
			l.Objective = s =>
			{
				double[] position = job.Select(v => l.Value(s, v)).ToArray();
				allPermutations &= position.OrderBy(v => v).SequenceEqual(new double[] { 1, 2, 3, 4, 5 })
					&& l.Value(s, a) + l.Value(s, b) == 3 && l.Value(s, a) != l.Value(s, b);
				return Enumerable.Range(0, 5).Sum(j => weight[j] * Enumerable.Range(0, 5).Where(k => position[k] <= position[j]).Sum(k => time[k]))
					+ 10 * (l.Value(s, a) - 1);
			};
			l.Optimize(200);
			int best = l.Server.GetBestSolution();
			Assert.True(allPermutations);
			Assert.Equal(new double[] { 4, 1, 3, 2, 5 }, job.Select(v => l.Value(best, v)));
			Assert.Equal((1.0, 2.0), (l.Value(best, a), l.Value(best, b)));
			Assert.Equal(54, l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId));
			Assert.Equal(200, l.Server.GetNumberofCompletedIterations());
		}
	}
}
