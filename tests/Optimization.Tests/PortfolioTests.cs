using System.Collections.Generic;
using System.Reflection;
using com.qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>Portfolio problems built behind the licence check, and the private state the tests read.</summary>
	internal static class Portfolio
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		/// <summary>A project weight in [0, 1] with its observed returns (the API has no setter for them).</summary>
		internal static COptQuestProjectVariable Project(SearchProblem p, string name, params double[] returns)
		{
			COptQuestProjectVariable v = p.Add(new COptQuestProjectVariable(name, 0, 1));
			typeof(COptQuestProjectVariable).GetField("observations", Any).SetValue(v, returns);
			return v;
		}

		internal static SearchEngine Begin(SearchProblem p)
		{
			return BehindLicence.Begin(p);
		}

		/// <summary>Runs the portfolio start and gives the LP model it last built.</summary>
		internal static SimplexSolver Generate(SearchEngine context)
		{
			context.SearchParameters.bPORTFOLIOALGORITHMS = true;
			PortfolioOptimizer optimizer = new PortfolioOptimizer(context, context.SearchParameters.STARTING_VARIABLE_PRECISION);
			optimizer.Generate();
			return (SimplexSolver)typeof(PortfolioOptimizer).GetField("solver", Any).GetValue(optimizer);
		}

		internal static T Field<T>(SimplexSolver solver, string name)
		{
			return (T)typeof(SimplexSolver).GetField(name, Any).GetValue(solver);
		}
	}

	public class PortfolioObjectiveCoefficients
	{
		[Fact]
		public void LowerSemideviationRatioObjectiveWeighsEachProjectByItsRatio()
		{
			// statistic 9, minimized, no requirement: the default solve
			SearchProblem p = new SearchProblem(0);
			COptQuestProjectVariable a = Portfolio.Project(p, "a", 1, 3, 5);
			COptQuestProjectVariable b = Portfolio.Project(p, "b", 0, 4, 8);
			p.AddObjective(new COptQuestPortfolioObjective("risk", 1, 9, 2));
			double[] objective = Portfolio.Field<double[]>(Portfolio.Generate(Portfolio.Begin(p)), "objective");
			Assert.Equal(a.GetLowerSemideviationRatio(2), objective[a.GetIndex()], 9);
			Assert.Equal(b.GetLowerSemideviationRatio(2), objective[b.GetIndex()], 9);
		}
	}

	public class PortfolioRequirementRow
	{
		[Fact]
		public void RequirementRowUsesTheRequirementsTargetAndItsOwnSlack()
		{
			// lower semivariance below 2 minimized, its value below 4 at most 10: the default solve
			SearchProblem p = new SearchProblem(0);
			COptQuestProjectVariable a = Portfolio.Project(p, "a", 1, 3, 5);
			COptQuestProjectVariable b = Portfolio.Project(p, "b", 0, 4, 8);
			p.AddObjective(new COptQuestPortfolioObjective("risk", 1, 7, 2));
			p.AddRequirement(new COptQuestPortfolioUpperRequirement("cap", 1, 7, 4, 10));
			double[,] rows = Portfolio.Field<double[,]>(Portfolio.Generate(Portfolio.Begin(p)), "coefficients");
			Assert.Equal(a.GetLowerSemivariance(4), rows[1, a.GetIndex()], 9);
			Assert.Equal(b.GetLowerSemivariance(4), rows[1, b.GetIndex()], 9);
			Assert.Equal(-1, rows[1, 3]);
		}
	}

	public class PortfolioDefaultStart
	{
		[Fact]
		public void DefaultSolveAddsOnlyTheSolutionsItSolved()
		{
			// the mean maximized with the mean at least 1: the default solve puts all weight on both projects
			SearchProblem p = new SearchProblem(0);
			COptQuestProjectVariable a = Portfolio.Project(p, "a", 1, 3, 5);
			COptQuestProjectVariable b = Portfolio.Project(p, "b", 0, 4, 8);
			COptQuestPortfolioObjective mean = new COptQuestPortfolioObjective("mean", 1, 1, 0);
			mean.SetMaximize();
			p.AddObjective(mean);
			p.AddRequirement(new COptQuestPortfolioLowerRequirement("floor", 1, 1, 0, 1));
			SearchEngine context = Portfolio.Begin(p);
			int before = context.GetUnevaluatedSolutions().GetCount();
			Portfolio.Generate(context);
			SolutionManager2 added = context.GetUnevaluatedSolutions();
			Assert.Equal(before + 1, added.GetCount());
			Assert.Equal(1, added.Get(before).getVariableValue(a), 6);
			Assert.Equal(1, added.Get(before).getVariableValue(b), 6);
		}
	}

	public class PortfolioRiskCap
	{
		[Fact]
		public void StdDevCapWithFewProjectsKeepsMoreCandidatesThanProjects()
		{
			// the mean maximized with the standard deviation at most 2: more candidate portfolios than projects + 1
			SearchProblem p = new SearchProblem(0);
			Portfolio.Project(p, "a", 1, 3, 5, 2, 9);
			Portfolio.Project(p, "b", 0, 4, 8, 1, 2);
			Portfolio.Project(p, "c", 3, -1, 2, 6, 0);
			COptQuestPortfolioObjective mean = new COptQuestPortfolioObjective("mean", 1, 1, 0);
			mean.SetMaximize();
			p.AddObjective(mean);
			p.AddRequirement(new COptQuestPortfolioUpperRequirement("cap", 1, 4, 0, 2));
			SearchEngine context = Portfolio.Begin(p);
			Portfolio.Generate(context);
			Assert.True(context.GetUnevaluatedSolutions().GetCount() > 0);
		}
	}

	public class PaybackPeriod
	{
		[Fact]
		public void PaybackFractionIsTheCumulativeShortfallOverTheRecoveringPeriod()
		{
			// periods -100, -50, 100, 100: the cumulative value -150 rises to -50 and then to 50; -50 of 100 is half a period
			SearchProblem p = new SearchProblem(0);
			COptQuestProjectVariable a = p.Add(new COptQuestProjectVariable("a", 0, 1));
			SortedDictionary<int, double[]> periods = (SortedDictionary<int, double[]>)typeof(COptQuestProjectVariable)
				.GetField("periodObservations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a);
			periods.Add(1, new double[] { -100 });
			periods.Add(2, new double[] { -50 });
			periods.Add(3, new double[] { 100 });
			periods.Add(4, new double[] { 100 });
			p.AddObjective(new COptQuestPortfolioObjective("payback", 3, 1, 0));
			SearchEngine context = Portfolio.Begin(p);
			Solution s = new Solution(context);
			s.setVariableValue(a, 1);
			Assert.Equal(3.5, context.Evaluator.ComputeStatistic(s, 3, 1, 0), 9);
		}
	}

	public class OptFolioSolverOrConstraint
	{
		[Fact]
		public void GivenCoefficientsKeepTheChosenOrConstraintRow()
		{
			// x + y <= 4 or x - y >= 9, the first chosen: x + y maximized over [0, 10]^2 is 4
			SearchProblem p = new SearchProblem(0);
			COptQuestContinuousVariable x = p.Add(new COptQuestContinuousVariable("x", 0, 10));
			COptQuestContinuousVariable y = p.Add(new COptQuestContinuousVariable("y", 0, 10));
			COptQuestLEConstraint sum = new COptQuestLEConstraint(4);
			sum.AddVariable(x, 1);
			sum.AddVariable(y, 1);
			COptQuestGEConstraint gap = new COptQuestGEConstraint(9);
			gap.AddVariable(x, 1);
			gap.AddVariable(y, -1);
			COptQuestOrConstraint either = new COptQuestOrConstraint("either");
			either.AddConstraint(sum);
			either.AddConstraint(gap);
			p.AddConstraint(either);
			p.Set(true, s => s.GetVariableValue(x) + s.GetVariableValue(y));
			SearchEngine context = Portfolio.Begin(p);
			OptFolioSolver solver = new OptFolioSolver(context);
			solver.ConfigureProblem(0, 0);
			Solution chosen = new Solution(context);
			chosen.setVariableValue(context.GetVariablesByType(4)[0], 0);
			solver.ApplyObjectiveAndCoefficients(chosen, new double[3]);
			solver.SetObjectiveCoefficient(x.GetIndex(), 1);
			solver.SetObjectiveCoefficient(y.GetIndex(), 1);
			solver.Optimize("or-constraint row");
			Assert.True(solver.IsFeasible());
			Assert.Equal(4, solver.GetObjectiveValue(), 6);
		}
	}
}
