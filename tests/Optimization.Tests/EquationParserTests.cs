using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	public class EquationParserTests
	{
		[Fact]
		public void OrClauseSkipsAnOrInsideAName()
		{
			EquationParser parser = new EquationParser();
			Assert.Equal("color + x >= 2 ", parser.GetOrClause("color + x >= 2 or y <= 3", 1));
			Assert.Equal(" floor_y <= 3", parser.GetOrClause("x >= 2 or floor_y <= 3", 2));
		}
	}

	public class EquationParser2Tests
	{
		private static COptQuestOptimization Model()
		{
			COptQuestOptimization p = new COptQuestOptimization();
			p.AddVariable(new COptQuestContinuousVariable("x", 0, 10));
			p.AddVariable(new COptQuestContinuousVariable("y", 0, 10));
			return p;
		}

		private static int CheckFails(string equation)
		{
			COptQuestOptimization p = Model();
			COptQuestStringConstraint c = new COptQuestStringConstraint("c", equation);
			p.AddConstraint(c);
			return Assert.Throws<COptQuestException>(() => c.CheckExpression()).ErrorNumber();
		}

		[Fact]
		public void DanglingOperatorAfterASumIsAnError()
		{
			Assert.Equal(-11064, CheckFails("x + y * <= 5"));
			Assert.Equal(-11064, CheckFails("x + 2 * y ^ <= 5"));
		}

		[Fact]
		public void BoundOrNumberThatDoesNotReadIsAnError()
		{
			// neither a number nor an expression: no leftover value as the limit
			Assert.Equal(-11064, CheckFails("x <= 5-"));
			// a malformed number, in the expression and as a bound: an error, not a parse of itself without end
			Assert.Equal(-11064, CheckFails("x + 1.2.3 <= 5"));
			Assert.Equal(-11064, CheckFails("x <= 1.2.3"));
		}

		[Fact]
		public void ListBoundsMoveAsTheConstraintKindSays()
		{
			SearchEngine engine = BehindLicence.Context(Model().Wrapper);

			// a range keeps two limits, and its two lists move a term at a time
			EquationParser2 range = new EquationParser2(engine);
			Assert.Equal("x", range.ParseConstraint("(1,2,3) <= x <= (5,6,7)").Trim());
			Assert.Equal(1, range.GetParsedTermCount());
			range.ReparseSides();
			Assert.Equal(2, range.GetLowerLimit());
			Assert.Equal(6, range.GetUpperLimit());
			range.ReparseSides();
			Assert.Equal(3, range.GetParsedTermCount());
			Assert.Equal(3, range.GetListTermCount());
			Assert.Equal(3, range.GetLowerLimit());
			Assert.Equal(7, range.GetUpperLimit());

			EquationParser2 equal = new EquationParser2(engine);
			equal.ParseConstraint("x = (1,2,3)");
			Assert.Equal(1, equal.GetLowerLimit());
			equal.ReparseSides();
			Assert.Equal(2, equal.GetLowerLimit());
			Assert.Equal(2, equal.GetUpperLimit());
		}
	}
}
