using Xunit;

namespace Optimization.Tests
{
	public class SimplexSolverTests
	{
		private static SimplexSolver Model(int variables, int constraints)
		{
			SimplexSolver solver = new SimplexSolver(new RandomGenerator(), "test");
			solver.SetVariableCount(variables);
			solver.SetConstraintCount(constraints);
			return solver;
		}

		private static void Row(SimplexSolver solver, int row, double a, double b, int type, double rhs)
		{
			solver.SetConstraintCoefficient(row, 1, a);
			solver.SetConstraintCoefficient(row, 2, b);
			solver.SetConstraintType(row, type);
			solver.SetRightHandSide(row, rhs);
		}

		[Fact]
		public void LinearProgramReachesItsOptimum()
		{
			// maximize 3x + 2y s.t. x + y <= 4, x + 3y <= 6, x <= 3
			SimplexSolver solver = Model(2, 3);
			Row(solver, 1, 1, 1, 0, 4);
			Row(solver, 2, 1, 3, 0, 6);
			Row(solver, 3, 1, 0, 0, 3);
			solver.SetObjectiveCoefficient(1, 3);
			solver.SetObjectiveCoefficient(2, 2);
			solver.SetMaximize();

			solver.Optimize("lp");

			Assert.True(solver.IsFeasible());
			Assert.Equal(3, solver.GetVariableValue(1), 9);
			Assert.Equal(1, solver.GetVariableValue(2), 9);
			Assert.Equal(11, solver.GetObjectiveValue(), 9);
		}

		[Fact]
		public void IntegerProgramBranchesPastTheRoundedRelaxation()
		{
			// maximize 5x + 8y s.t. x + y <= 6, 5x + 9y <= 45, x, y integer in [0, 10]:
			// the LP optimum (2.25, 3.75) rounds to (2, 4), which is infeasible; the integer optimum is (0, 5)
			SimplexSolver solver = Model(2, 2);
			Row(solver, 1, 1, 1, 0, 6);
			Row(solver, 2, 5, 9, 0, 45);
			for (int j = 1; j <= 2; j++)
			{
				solver.SetVariableInteger(j, true);
				solver.SetVariableUpperBound(j, 10);
			}
			solver.SetObjectiveCoefficient(1, 5);
			solver.SetObjectiveCoefficient(2, 8);
			solver.SetMaximize();

			solver.Optimize("mip");

			Assert.True(solver.IsFeasible());
			Assert.Equal(0, solver.GetVariableValue(1), 9);
			Assert.Equal(5, solver.GetVariableValue(2), 9);
			Assert.Equal(40, solver.GetObjectiveValue(), 9);
		}

		[Fact]
		public void InfeasibleLinearProgramIsReportedNotFeasible()
		{
			// x + y >= 5 with x, y in [0, 2]
			SimplexSolver solver = Model(2, 1);
			Row(solver, 1, 1, 1, 2, 5);
			solver.SetVariableUpperBound(1, 2);
			solver.SetVariableUpperBound(2, 2);
			solver.SetObjectiveCoefficient(1, 1);

			solver.Optimize("infeasible");

			Assert.False(solver.IsFeasible());
		}
	}
}
