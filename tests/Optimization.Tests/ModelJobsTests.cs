using System;
using System.Globalization;
using com.qualavan.optquest;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	public class LinearObjectiveJob
	{
		[Fact]
		public void LinearObjectiveIsMaximizedWithoutTheListener()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 3);
			int y = l.Server.AddContinuousVariable("y", 1, 4);
			int f = l.Server.AddObjectiveFunction("f", true);
			l.Server.AddVariableToObjectiveFunction(x, 3);
			l.Server.AddVariableToObjectiveFunction(y, -2);
			l.Optimize(100);
			int best = l.Server.GetBestSolution();
			Assert.Equal(7, l.Server.GetSolutionObjectiveValue(best, f), 3);
			Assert.Equal(3, l.Value(best, x), 3);
			Assert.Equal(1, l.Value(best, y), 3);
		}
	}

	public class ExpressionObjectiveJob
	{
		[Fact]
		public void ExpressionObjectiveIsMinimized()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			int y = l.Server.AddIntegerVariable("y", -5, 5);
			int f = l.Server.AddStringObjective("f", "(x - 1)^2 + (y + 2)^2 + 4", false);
			l.Server.CheckObjectiveExpression(f);
			l.Optimize(300);
			int best = l.Server.GetBestSolution();
			Assert.Equal(4, l.Server.GetSolutionObjectiveValue(best, f), 2);
			Assert.Equal(1, l.Value(best, x), 1);
			Assert.Equal(-2, l.Value(best, y));
		}
	}

	public class ProblemLogNumbers
	{
		[Fact]
		public void ProblemLogWritesNumbersWithAPointUnderACommaCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				COptQuestContinuousVariable x = new COptQuestContinuousVariable("x", -0.5, 1.5);
				COptQuestLEConstraint c = new COptQuestLEConstraint("c", 2.5);
				c.AddVariable(x, 0.75);
				COptQuestObjectiveFunction f = new COptQuestObjectiveFunction("f");
				f.AddVariable(x, 1.25);
				new COptQuestWeightedMultiObjective("w").AddObjective(f, 0.5);
				string xml = x.toXML() + c.toXML() + f.toXML();
				foreach (string number in new[] { "-0.5", "1.5", "2.5", "0.75", "1.25", "0.5" })
					Assert.Contains(">" + number + "<", xml);
				Assert.DoesNotContain(",", xml);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}

	public class LinearConstraintsJob
	{
		[Fact]
		public void LinearConstraintsBoundTheOptimum()
		{
			// maximize 3x + 2y s.t. x + y + s = 4, x + 3y <= 6, -x >= -3 -> 11 at (3, 1, 0); x + y <= 1 is removed
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 10);
			int y = l.Server.AddContinuousVariable("y", 0, 10);
			int s = l.Server.AddContinuousVariable("s", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", true);
			l.Objective = id => 3 * l.Value(id, x) + 2 * l.Value(id, y);
			int eq = l.Server.AddEQConstraint("sum", 4);
			l.Server.AddVariableToConstraint(eq, x, 1);
			l.Server.AddVariableToConstraint(eq, y, 1);
			l.Server.AddVariableToConstraint(eq, s, 1);
			l.Server.SetConstraintTolerance(eq, 1e-6);
			int le = l.Server.AddLEConstraint("le", 6);
			l.Server.AddVariableToConstraint(le, x, 1);
			l.Server.AddVariableToConstraint(le, y, 3);
			int ge = l.Server.AddGEConstraint("ge", -3);
			l.Server.AddVariableToConstraint(ge, x, -1);
			int removed = l.Server.AddLEConstraint("removed", 1);
			l.Server.AddVariableToConstraint(removed, x, 1);
			l.Server.AddVariableToConstraint(removed, y, 1);
			l.Server.RemoveConstraint(removed);
			l.Optimize(200);
			int best = l.Server.GetBestSolution();
			Assert.Equal(11, l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId), 3);
			Assert.Equal(3, l.Value(best, x), 3);
			Assert.Equal(1, l.Value(best, y), 3);
			Assert.True(l.Server.IsSolutionFeasible(best));
		}
	}

	public class ExpressionConstraintsJob
	{
		[Fact]
		public void StringConstraintsBoundTheOptimum()
		{
			// maximize 3x + 2y, x in [0, 3], s.t. x + y <= 4, x + 3*y <= 6 -> 11 at (3, 1)
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 3);
			int y = l.Server.AddContinuousVariable("y", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", true);
			l.Objective = id => 3 * l.Value(id, x) + 2 * l.Value(id, y);
			int c1 = l.Server.AddStringConstraint("c1", "x + y <= 4");
			int c2 = l.Server.AddStringConstraint("c2", "x + 3*y <= 6");
			l.Server.CheckConstraintExpression(c1);
			l.Server.SetConstraintTolerance(c2, 1e-6);
			Assert.True(l.Server.StringConstraintIsLinear(c1));
			Assert.False(l.Server.StringConstraintHasUserVariables(c1));
			l.Optimize(200);
			int best = l.Server.GetBestSolution();
			Assert.Equal(11, l.Server.SolutionSolveExpression(best, "3*x + 2*y"), 3);
			Assert.Equal(4, l.Server.GetSolutionConstraintLHSValue(best, c1), 3);
			Assert.Equal(4, l.Server.GetSolutionConstraintRHSValue(best, c1));
			Assert.True(l.Server.IsSolutionStringConstraintFeasible(best, c2));
		}
	}

	public class InfeasibleSolutionsJob
	{
		[Fact]
		public void SolutionsViolatingANonlinearConstraintAreCountedInfeasible()
		{
			// maximize x + y, x, y in [0, 4], s.t. x*y <= 1 (tolerance 0.001) -> 4.25025 at (4, 0.25025) or (0.25025, 4)
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 4);
			int y = l.Server.AddContinuousVariable("y", 0, 4);
			int c = l.Server.AddStringConstraint("c", "x*y <= 1");
			l.Server.SetConstraintTolerance(c, 1e-3);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", true);
			int violated = 0, lastViolating = 0;
			l.Objective = id =>
			{
				if (l.Value(id, x) * l.Value(id, y) > 1 + 1e-3)
				{
					violated++;
					lastViolating = id;
				}
				return l.Value(id, x) + l.Value(id, y);
			};
			l.Optimize(150);
			Assert.True(violated > 0);
			Assert.Equal(violated, l.Server.GetNumberOfInfeasibleSolutions());
			Assert.Equal(150 - violated, l.Server.GetNumberOfFeasibleSolutions());
			Assert.False(l.Server.IsSolutionFeasible(lastViolating));
			Assert.False(l.Server.IsSolutionStringConstraintFeasible(lastViolating, c));
			Assert.Equal(l.Value(lastViolating, x) * l.Value(lastViolating, y), l.Server.GetSolutionConstraintLHSValue(lastViolating, c), 9);
			int best = l.Server.GetBestSolution();
			Assert.True(l.Server.IsSolutionFeasible(best));
			Assert.InRange(l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId), 4, 4.2503);
		}
	}

	public class ModelErrorsTests
	{
		static void Fails(int error, Action call)
		{
			Assert.Equal(error.ToString(), Assert.ThrowsAny<Exception>(call).Message);
		}

		[Fact]
		public void BadIdsAreRefused()
		{
			OptQuestServer s = new OptQuestServer();
			int x = s.AddContinuousVariable("x", 0, 1);
			Fails(-16106, () => s.AddVariableToObjectiveFunction(x, 1));
			s.AddObjectiveFunction("f", true);
			Fails(-16101, () => s.AddVariableToObjectiveFunction(99, 1));
			int c = s.AddLEConstraint("c", 1);
			Fails(-16101, () => s.AddVariableToConstraint(c, 99, 1));
			Fails(-16102, () => s.CheckObjectiveExpression(99));
			Fails(-16103, () => s.AddVariableToConstraint(99, x, 1));
			Fails(-16103, () => s.SetConstraintTolerance(99, 0.1));
			Fails(-16103, () => s.RemoveConstraint(99));
			Fails(-16103, () => s.StringConstraintIsLinear(c));
			Fails(-16104, () => s.SetRequirementTolerance(99, 0.1));
			Fails(-16105, () => s.AddStringObjectiveToWeightedMultiObjective1("g", "x", true, 1));
			Fails(-16107, () => s.GetNumberOfVariablesInGroup(99));
			int g = s.AddPermutationGroup();
			Fails(-16108, () => s.AddVariableToPermutationGroup(g, x));
		}

		[Fact]
		public void ExpressionsAreCheckedBeforeTheRun()
		{
			OptQuestServer s = new OptQuestServer();
			s.AddContinuousVariable("x", 0, 1);
			int f = s.AddStringObjective("f", "3*x +", true);
			int c = s.AddStringConstraint("c", "x + <= 4");
			Fails(-11064, () => s.CheckObjectiveExpression(f));
			Fails(-11064, () => s.CheckConstraintExpression(c));
			Assert.True(s.StringConstraintIsLinear(s.AddStringConstraint("d", "x + 1 <= 4")));
			Assert.False(s.StringConstraintIsLinear(s.AddStringConstraint("e", "x*x <= 4")));
			s.AddUserControlledVariable("u");
			Assert.True(s.StringConstraintHasUserVariables(s.AddStringConstraint("g", "x + u <= 4")));
		}
	}
}
