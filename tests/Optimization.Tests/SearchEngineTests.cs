using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>The engine's model (SearchEngine) built directly, without a run.</summary>
	public class SearchEngineTests
	{
		private static SearchEngine Engine(params COptQuestVariable[] variables)
		{
			SearchEngine engine = new SearchEngine(new COptQuestSearchParameters());
			foreach (COptQuestVariable variable in variables)
			{
				variable.setID(engine.GetVariableCount());
				engine.AddVariable(variable);
			}
			return engine;
		}

		private static COptQuestPermutationVariable[] Permutation(string name, int count)
		{
			COptQuestPermutationVariable[] variables = new COptQuestPermutationVariable[count];
			for (int i = 0; i < count; i++)
				variables[i] = new COptQuestPermutationVariable(name + i);
			return variables;
		}

		// ---- the gate ----

		[Fact]
		public void AReleasedGateCanBeAcquiredAgain()
		{
			SearchEngine engine = Engine();
			Assert.True(engine.TryAcquireGate());
			Assert.False(engine.IsGateAvailable());
			engine.ReleaseGate();
			Assert.True(engine.IsGateAvailable());
			Assert.True(engine.TryAcquireGate());
		}

		// ---- constraints ----

		[Fact]
		public void AnOrConstraintIsRemoved()
		{
			COptQuestContinuousVariable x = new COptQuestContinuousVariable("x", 0, 10);
			SearchEngine engine = Engine(x);
			COptQuestOrConstraint or = new COptQuestOrConstraint("or");
			COptQuestLEConstraint low = new COptQuestLEConstraint("low", 2);
			low.AddVariable(x, 1);
			COptQuestGEConstraint high = new COptQuestGEConstraint("high", 8);
			high.AddVariable(x, 1);
			or.AddConstraint(low);
			or.AddConstraint(high);
			engine.AddOrConstraint(or);
			Assert.True(engine.RemoveConstraint((COptQuestCompoundConstraint)or));
			Assert.Equal(0, engine.GetOrConstraintCount());
			Assert.Equal(-1203, Assert.Throws<COptQuestException>(() => engine.RemoveConstraint((COptQuestCompoundConstraint)or)).ErrorNumber());

			// an or of linear clauses in an expression
			COptQuestStringConstraint clauses = new COptQuestStringConstraint("clauses", "x <= 2 or x >= 8");
			clauses.setEngine(engine);
			engine.AddConstraint(clauses);
			engine.ProcessStringConstraints();
			Assert.Equal(1, engine.GetOrConstraintCount());
			Assert.True(engine.RemoveConstraint(clauses));
			Assert.Equal(0, engine.GetOrConstraintCount());
			Assert.Empty(engine.StringConstraints);
		}

		// ---- permutations ----

		[Fact]
		public void UngroupedPermutationVariablesGetTheirOwnGroupSize()
		{
			// a user group of two, three permutation variables in no group and a continuous variable
			COptQuestPermutationVariable[] grouped = Permutation("g", 2), free = Permutation("p", 3);
			SearchEngine engine = Engine(grouped[0], grouped[1], free[0], free[1], free[2], new COptQuestContinuousVariable("x", 0, 1));
			COptQuestPermutationGroup group = new COptQuestPermutationGroup();
			group.AddVariable(grouped[0]);
			group.AddVariable(grouped[1]);
			engine.PermutationGroups.Add(group);
			engine.PrepareVariables();
			engine.AssignPermutationGroups();
			Assert.Equal(2, engine.PermutationGroups.Count);
			Assert.Equal(2, grouped[1].GetUpperBound());
			foreach (COptQuestPermutationVariable variable in free)
			{
				Assert.Equal(1, variable.GetGroupIndex());
				Assert.Equal(3, variable.GetUpperBound());
			}
		}

		[Fact]
		public void TheCombinationCountOfIntegersTimesPermutationsDoesNotOverflow()
		{
			// 100 * 100 integer combinations and 9! = 362880 orders, each under the limit; the product is past int
			SearchEngine engine = Engine(Permutation("p", 9));
			foreach (string name in new[] { "a", "b" })
				engine.AddVariable(new COptQuestIntegerVariable(name, 0, 99));
			engine.PrepareVariables();
			engine.AssignPermutationGroups();
			engine.SetIterationLimit(1000000);
			Assert.Equal(int.MaxValue, engine.GetCombinationCount());
		}
	}
}
