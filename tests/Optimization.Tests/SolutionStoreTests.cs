using System.Collections.Generic;
using System.Reflection;
using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>An engine with one continuous variable x and the given objective, built directly (no run).</summary>
	internal static class StoreEngine
	{
		internal static SearchEngine With(COptQuestVariable x, COptQuestObjective objective)
		{
			SearchEngine engine = new SearchEngine(new COptQuestSearchParameters());
			x.setID(0);
			engine.AddVariable(x);
			engine.SetObjective(objective);
			objective.setEngine(engine);
			engine.CollectObjectives();
			engine.CreatePools();
			return engine;
		}
	}

	public class ReplicationStatisticTests
	{
		[Fact]
		public void SpreadOfOneReplicationIsZero()
		{
			IList<double> one = new List<double> { 5.0 };
			Assert.Equal(0, Statistic.Compute(4, 0, one));
			Assert.Equal(0, Statistic.Compute(6, 0, one));
			Assert.Equal(0, Statistic.Compute(8, 0, one));
			Assert.Equal(5, Statistic.Compute(1, 0, one));
		}
	}

	public class SortedSolutionManagerTests
	{
		[Fact]
		public void PenalizedSortAddsBeforeAMaximumIsSet()
		{
			COptQuestUserControlledObjective f = new COptQuestUserControlledObjective("f");
			f.SetMinimize();
			SearchEngine engine = StoreEngine.With(new COptQuestContinuousVariable("x", 0, 1), f);
			SolutionManager set = new SolutionManager(engine, "ReferenceSet", SolutionManager.SortType.SORT_PENALIZEDOBJ);
			Solution worse = new Solution(engine), better = new Solution(engine);
			worse.setPenalizedObjectiveValue(2);
			better.setPenalizedObjectiveValue(1);
			set.AddSolution(worse);
			set.AddSolution(better);
			Assert.Equal(new[] { better, worse }, set.GetSolutions());
		}
	}

	public class EvaluatedPoolTests
	{
		[Fact]
		public void ChangedComponentObjectiveIsRecomputed()
		{
			COptQuestContinuousVariable x = new COptQuestContinuousVariable("x", 0, 10);
			COptQuestObjectiveFunction f = new COptQuestObjectiveFunction("f");
			f.AddVariable(x, 2);
			COptQuestWeightedMultiObjective w = new COptQuestWeightedMultiObjective("w");
			w.AddObjective(f, 1.0);
			w.setChanged(false);
			SearchEngine engine = StoreEngine.With(x, w);
			Solution sol = new Solution(engine);
			sol.setVariableValue(x, 3);

			typeof(EvaluatedSolutionManager).GetMethod("UpdateObjectives", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(engine.GetElitePool(), new object[] { sol });
			Assert.Equal(6, sol.getObjectiveValue(f));
		}
	}

	public class StaggeredSlotsTests
	{
		[Fact]
		public void ResetKeepsTheIterationWindowAsWideAsTheSlots()
		{
			COptQuestUserControlledObjective f = new COptQuestUserControlledObjective("f");
			SearchEngine engine = StoreEngine.With(new COptQuestContinuousVariable("x", 0, 1), f);
			engine.SetEvaluatorCount(3);
			engine.SetSemaphoreDisabled(true);
			SolutionManagerBase slots = new SolutionManagerBase(engine);
			Assert.True(slots.IsStaggered());
			Assert.Equal(3, slots.upperIteration - slots.lowestIteration + 1);

			slots.ResetSolutions();
			Assert.Equal(4, slots.lowestIteration);
			Assert.Equal(6, slots.upperIteration);
		}
	}
}
