using System;
using System.Reflection;
using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>A problem's engine, begun behind the licence check, for calling the repair and mapping code directly.</summary>
	internal static class RepairEngine
	{
		internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		internal static SearchEngine Begin(SearchProblem p)
		{
			p.Set(false, s => 0);
			return BehindLicence.Begin(p);
		}

		internal static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, Any).Invoke(target, args);
		}
	}

	public class OrConstraintLinkRepair
	{
		[Fact]
		public void SatisfyKeepsTheChoiceWithinTheConstraints()
		{
			// a link choosing one of three constraints: 0, 1 or 2
			OrConstraintVariable link = new OrConstraintVariable();
			link.SetUpperBound(2);
			Assert.Equal(2, link.Satisfy(5));
			Assert.Equal(2, link.Satisfy(2.3));
			Assert.Equal(0, link.Satisfy(-3));
			Assert.Equal(1, link.Satisfy(1.4));
		}
	}

	public class TabuRepair
	{
		[Fact]
		public void EqualityRepairLowersTheEnumerationValueAndKeepsItsTabus()
		{
			// k in {1, 2, 3, 4, 5}, k = 2: from k = 4 the repair must search downwards
			SearchProblem p = new SearchProblem(0);
			COptQuestEnumerationVariable k = p.Add(new COptQuestEnumerationVariable("k", new double[] { 1, 2, 3, 4, 5 }));
			COptQuestEQConstraint c = new COptQuestEQConstraint("c", 2);
			c.AddVariable(k, 1);
			p.AddConstraint(c);
			SearchEngine engine = RepairEngine.Begin(p);
			Solution sol = new Solution(engine);
			sol.setVariableValue(k, 4);
			Assert.True((bool)RepairEngine.Call(sol, "repairWithTabuSearch", 0.0001));
			Assert.Equal(2, sol.getVariableValue(k));

			// a tabu added to an empty list reaches the search's list
			object[] args = { null, k, 3.0, 1 };
			RepairEngine.Call(sol, "addTabu", args);
			Assert.NotNull(args[0]);
			Assert.Single((System.Collections.IList)args[0]);
		}
	}

	public class ConstraintRepair
	{
		[Fact]
		public void ViolatedConstraintsAreMovedTowardsFeasibility()
		{
			// x, y continuous in [0, 10], z discrete in 10, 12 .. 20: x - y >= -2, x + y >= 4, x + z <= 30
			SearchProblem p = new SearchProblem(0);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", 0, 10));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", 0, 10));
			COptQuestDiscreteVariable z = p.Add(new COptQuestDiscreteVariable("z", 10, 20, 2));
			COptQuestGEConstraint difference = new COptQuestGEConstraint("difference", -2);
			difference.AddVariable(x, 1);
			difference.AddVariable(y, -1);
			p.AddConstraint(difference);
			COptQuestGEConstraint sum = new COptQuestGEConstraint("sum", 4);
			sum.AddVariable(x, 1);
			sum.AddVariable(y, 1);
			p.AddConstraint(sum);
			COptQuestLEConstraint le = new COptQuestLEConstraint("le", 30);
			le.AddVariable(x, 1);
			le.AddVariable(z, 1);
			p.AddConstraint(le);
			SearchEngine engine = RepairEngine.Begin(p);

			// x + y = 2 violates x + y >= 4: the repair raises x or y
			Solution sol = new Solution(engine);
			sol.setVariableValue(x, 1);
			sol.setVariableValue(y, 1);
			sol.setVariableValue(z, 14);
			Assert.True(new GradientAnalysisHeuristic(engine, 0.0001).RepairConstraint(sol, 1, null));
			Assert.True(sol.getVariableValue(x) + sol.getVariableValue(y) > 2);

			// x - y = 0 leaves nothing to scale by: the values stay as they are
			sol.setVariableValue(x, 3);
			sol.setVariableValue(y, 3);
			Assert.False(sol.mapToConstraints(-1));
			Assert.Equal(new double[] { 3, 3 }, new[] { sol.getVariableValue(x), sol.getVariableValue(y) });

			// the mapper keeps a feasible solution where it is: z = 14, two steps above its lower bound, stays 14
			Assert.True(engine.SolutionMapper.TryMapSolution(sol, null));
			Assert.Equal(14, sol.getVariableValue(z));
			Assert.Equal(3, sol.getVariableValue(x), 6);
		}
	}
}
