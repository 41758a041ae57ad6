using System;
using System.Collections.Generic;
using System.Linq;
using com.qualavan.optquest;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	public class RequirementsJob
	{
		[Fact]
		public void RequirementsBoundTheOptimum()
		{
			// maximize x + 2y, x, y integers in [0, 10], s.t. x + y <= 8 (tolerance 1), y in [1, 5], x >= 1 -> 14 at (4, 5)
			Listener l = new Listener();
			int x = l.Server.AddIntegerVariable("x", 0, 10);
			int y = l.Server.AddIntegerVariable("y", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", true);
			l.Objective = s => l.Value(s, x) + 2 * l.Value(s, y);
			int sum = l.Server.AddUpperRequirement("sum", 8);
			int dual = l.Server.AddDualRequirement("y", 1, 5);
			int lower = l.Server.AddLowerRequirement("x", 1);
			l.Server.SetRequirementTolerance(sum, 1);
			l.Values = s =>
			{
				l.Server.SetSolutionRequirementValue(s, sum, l.Value(s, x) + l.Value(s, y));
				l.Server.SetSolutionRequirementValue(s, dual, l.Value(s, y));
				l.Server.SetSolutionRequirementValue(s, lower, l.Value(s, x));
			};
			l.Optimize(200);
			int best = l.Server.GetBestSolution();
			Assert.Equal(14, l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId));
			Assert.Equal(9, l.Server.GetSolutionRequirementValue(best, sum));
			Assert.True(l.Server.IsSolutionRequirementFeasible(best, sum));
			Assert.True(l.Server.IsSolutionRequirementFeasible(best, dual));
			int infeasible = 0;
			for (int s = 1; s <= l.Server.GetNumberofCompletedIterations(); s++)
			{
				double vx = l.Value(s, x), vy = l.Value(s, y);
				bool feasible = vx >= 1 && vy >= 1 && vy <= 5 && vx + vy <= 9;
				Assert.Equal(feasible, l.Server.IsSolutionFeasible(s));
				Assert.Equal(vy >= 1 && vy <= 5, l.Server.IsSolutionRequirementFeasible(s, dual));
				infeasible += feasible ? 0 : 1;
			}
			Assert.True(infeasible > 0);
			Assert.Equal(infeasible, l.Server.GetNumberOfInfeasibleSolutions());
		}
	}

	public class WeightedMultiObjectiveJob
	{
		[Fact]
		public void WeightedSumOfTheSixFormsIsMinimized()
		{
			// x: x, weight 1; y: maximize, goal 8; x + y scaled over [0, 20]; z: (z - 4)^2, z maximize goal 6 weight 0.5,
			// z maximize weight 2 scaled over [0, 10] -> x = 0, y = 8, z = 4.35
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 10);
			int y = l.Server.AddContinuousVariable("y", 0, 10);
			int z = l.Server.AddContinuousVariable("z", 0, 10);
			l.Server.AddWeightedMultiObjective("w", false);
			l.Server.AddStringObjectiveToWeightedMultiObjective1("fx", "x", false, 1);
			l.Server.AddStringObjectiveToWeightedMultiObjective2("fy", "y", true, 1, 8);
			int fxy = l.Server.AddStringObjectiveToWeightedMultiObjective3("fxy", "x + y", false, 1, 0, 20);
			int u1 = l.Server.AddUserControlledObjectiveToWeightedMultiObjective1("u1", false, 1);
			int u2 = l.Server.AddUserControlledObjectiveToWeightedMultiObjective2("u2", true, 0.5, 6);
			int u3 = l.Server.AddUserControlledObjectiveToWeightedMultiObjective3("u3", true, 2, 0, 10);
			l.Values = s =>
			{
				double vz = l.Value(s, z);
				l.Server.SetSolutionObjectiveValue(s, u1, (vz - 4) * (vz - 4));
				l.Server.SetSolutionObjectiveValue(s, u2, vz);
				l.Server.SetSolutionObjectiveValue(s, u3, vz);
			};
			l.Optimize(300);
			int best = l.Server.GetBestSolution();
			double bx = l.Value(best, x), by = l.Value(best, y), bz = l.Value(best, z);
			double hand = bx + Math.Max(0, 8 - by) + (bx + by) / 20 + (bz - 4) * (bz - 4) + 0.5 * Math.Max(0, 6 - bz) - 2 * bz / 10;
			COptQuestSolution sol = BehindLicence.Optimization(l.Server).GetBestSolution();
#pragma warning disable CS0612
			Assert.Equal(hand, sol.GetObjectiveValue(), 9);
#pragma warning restore CS0612
			Assert.Equal(bx + by, l.Server.GetSolutionObjectiveValue(best, fxy), 9);
			Assert.Equal(0.4775, hand, 0.001);
			Assert.Equal(0, bx, 0.01);
			Assert.Equal(8, by, 0.01);
			Assert.Equal(4.35, bz, 0.01);
		}
	}

	public class PatternFrontierJob
	{
		[Fact]
		public void FrontierOfTwoObjectivesIsFound()
		{
			// minimize x + y and 3 - x + y, x, y integers in [0, 3] -> the frontier is y = 0: (0, 3), (1, 2), (2, 1), (3, 0)
			Listener l = new Listener();
			int x = l.Server.AddIntegerVariable("x", 0, 3);
			int y = l.Server.AddIntegerVariable("y", 0, 3);
			l.Server.AddPatternFrontierObjective("frontier");
			int f1 = l.Server.AddStringObjectiveToPatternFrontierObjective("f1", "x + y", false);
			l.ObjectiveId = l.Server.AddUserControlledObjectiveToPatternFrontierObjective("f2", false);
			l.Objective = s => 3 - l.Value(s, x) + l.Value(s, y);
			l.Optimize(100);
			Assert.Equal(4, l.Server.GetPatternFrontierNumSolutions());
			double[] byF1 = new double[4];
			for (int i = 0; i < 4; i++)
			{
				int sol = l.Server.GetPatternFrontierSolution(i);
				Assert.Equal(0, l.Value(sol, y));
				Assert.Equal(3, l.Server.GetSolutionObjectiveValue(sol, f1) + l.Server.GetSolutionObjectiveValue(sol, l.ObjectiveId));
				byF1[i] = l.Server.GetSolutionObjectiveValue(l.Server.GetPatternFrontierSoluitonForObjective(f1, i), f1);
			}
			Assert.Equal(new double[] { 3, 2, 1, 0 }, byF1);
			Assert.Equal(-1, l.Server.GetPatternFrontierSolution(4));
		}

		[Fact]
		public void VariableConstraintGivesTheEfficientFrontier()
		{
			// maximize 2x + 3y, x, y integers in [0, 5], s.t. x + y <= 10, 8, 6 in turn -> 25 at (5, 5), 21 at (3, 5), 17 at (1, 5)
			Listener l = new Listener();
			int x = l.Server.AddIntegerVariable("x", 0, 5);
			int y = l.Server.AddIntegerVariable("y", 0, 5);
			int f = l.Server.AddStringObjective("f", "2*x + 3*y", true);
			int budget = l.Server.AddStringConstraint("budget", "x + y <= (10, 8, 6)");
			l.Optimize(150);
			Assert.Equal(3, l.Server.GetNumberEfficientFrontier());
			double[] points = new double[3], bounds = new double[3];
			for (int n = 1; n <= 3; n++)
			{
				points[n - 1] = l.Server.GetSolutionObjectiveValue(l.Server.GetNthEfficientFrontier(n), f);
				bounds[n - 1] = l.Server.GetSolutionConstraintRHSValue(l.Server.GetNthEfficientFrontier(n), budget);
				Assert.True(l.Server.IsNthEfficientFrontierFeasible(n));
			}
			Assert.Equal(new double[] { 25, 21, 17 }, points);
			Assert.Equal(new double[] { 10, 8, 6 }, bounds);
			Assert.Equal(new[] { l.Server.GetNthEfficientFrontier(1), l.Server.GetNthEfficientFrontier(2), l.Server.GetNthEfficientFrontier(3) }, l.FrontierIds);
		}
	}

	public class ReplicationsJob
	{
		[Fact]
		public void ReplicationsStopAtConfidenceOrMaximum()
		{
			// minimize 10 + (x - 3)^2 + noise (sd 0.5), x integer in [0, 6]; 3 to 8 replications, 95% within 5% of the mean
			Listener l = new Listener();
			Random noise = new Random(7);
			Dictionary<int, List<double>> seen = new Dictionary<int, List<double>>();
			bool inOrder = true;
			int x = l.Server.AddIntegerVariable("x", 0, 6);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Server.SetUseReplications(true);
			l.Server.SetMinimumReplications(3);
			l.Server.SetMaximumReplications(8);
			l.Server.SetReplicationConfidence(l.ObjectiveId, 1, 3, 5);
			l.Objective = s =>
			{
				if (!seen.ContainsKey(s))
					seen[s] = new List<double>();
				inOrder &= seen[s].Count + 1 == l.Server.GetReplication(s);
				double v = 10 + Math.Pow(l.Value(s, x) - 3, 2) + 0.5 * (noise.NextDouble() + noise.NextDouble() + noise.NextDouble() - 1.5) * 2;
				seen[s].Add(v);
				return v;
			};
			l.Optimize(7);
			double[] t95 = { 0, 12.706, 4.303, 3.182, 2.776, 2.571, 2.447, 2.365 };
			int reasons = 0;
			foreach (KeyValuePair<int, List<double>> e in seen)
			{
				int s = e.Key, n = e.Value.Count;
				double mean = e.Value.Average(), sd = Math.Sqrt(e.Value.Sum(v => (v - mean) * (v - mean)) / (n - 1));
				bool met = t95[n - 1] * sd / Math.Sqrt(n) <= 0.05 * Math.Abs(mean);
				Assert.InRange(n, 3, 8);
				Assert.True(l.Server.IsLastReplication(s));
				Assert.Equal(mean, l.Server.GetSolutionObjectiveValue(s, l.ObjectiveId), 9);
				Assert.Equal(sd, l.Server.GetReplicationStandardDeviation(s), 9);
				Assert.Equal(sd, l.Server.GetReplicationStandardDeviation(s, l.ObjectiveId), 9);
				Assert.Equal(met, l.Server.SolutionMetConfidence(s));
				Assert.Equal(n == 8 ? 1 : 2, l.Server.GetReplicationTerminationReason(s));
				reasons |= 1 << l.Server.GetReplicationTerminationReason(s);
			}
			Assert.True(inOrder);
			Assert.Equal(7, seen.Count);
			Assert.Equal(6, reasons);
			Assert.Equal(3, l.Value(l.Server.GetBestSolution(), x));
		}
	}

	public class ObjectiveRulesTests
	{
		[Fact]
		public void OneMultiObjectiveAndKnownObjectivesOnly()
		{
			OptQuestServer weighted = new OptQuestServer();
			weighted.AddWeightedMultiObjective("w", false);
			Fails(-11044, () => weighted.AddPatternFrontierObjective("p"));
			OptQuestServer frontier = new OptQuestServer();
			Fails(-16105, () => frontier.AddUserControlledObjectiveToPatternFrontierObjective("f", false));
			frontier.AddPatternFrontierObjective("p");
			Fails(-11044, () => frontier.AddWeightedMultiObjective("w", true));
			Fails(-16102, () => frontier.GetPatternFrontierSoluitonForObjective(99, 0));
			Fails(-16102, () => frontier.SetReplicationConfidence(99, 1, 3, 5));
			Assert.Equal(0, frontier.GetPatternFrontierNumSolutions());
			Assert.Equal(-1, frontier.GetPatternFrontierSolution(0));
		}

		static void Fails(int error, Action call)
		{
			Assert.Equal(error.ToString(), Assert.ThrowsAny<Exception>(call).Message);
		}
	}
}
