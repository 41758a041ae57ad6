/*
 * Runs a linear-programming solve over the engine's problem and offers the resulting solution to
 * the search through TryAddSolution, tagged with a SolutionInfo code.
 */
using com.qualavan.optquest;
using com;


using System.Runtime.CompilerServices;
using System.Timers;
namespace Optimization
{
	internal class LinearProgramSearch : SolutionGenerator
	{
		internal LinearProgramSearch(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}
		protected internal override bool IsEnabled()
		{
			return definition.IsLinearProblem();
		}

		/// <summary>
		/// Runs only for linear problems; a failed solve sets the termination reason and throws,
		/// and SolvedByLinearProgram is set only when the solution is accepted and the solver has
		/// proven it optimal.
		/// </summary>
		internal virtual void Solve()
		{
			if (!IsEnabled())
			{
				return;
			}

			definition.AssignIds();
			LinearSolver solver = new LinearSolver(definition);
			solver.Initialize();
			Solution x = new Solution(definition);
			solver.SolveInto(x);
			if (!solver.IsSolved())
			{
				definition.SetTerminationReason(12);
				throw new COptQuestException(-1201);
			}

			x.setSolutionInfo(new SolutionInfo(SolutionInfo.LpGenerated));
			if (TryAddSolution(x) && !solver.IsNotProvenOptimal())
			{
				definition.SolvedByLinearProgram = true;
			}
		}

		/// <summary>
		/// Solves with the given coefficients and a zero optimality gap; an unsolved result is
		/// dropped without an error.
		/// </summary>
		internal virtual void Solve(double[] coefficients, int infoAlgorithm)
		{
			definition.AssignIds();
			LinearSolver solver = new LinearSolver(definition);
			solver.Prepare(coefficients);
			solver.SetOptimalityGap(0);
			Solution @new = new Solution(definition);
			solver.SolveInto(@new);
			if (solver.IsSolved())
			{
				@new.setSolutionInfo(new SolutionInfo(infoAlgorithm));
				TryAddSolution(@new);
			}
		}

		public override void Generate()
		{
			if (!CanGenerate(definition))
			{
				return;
			}

			definition.AssignIds();
			LinearSolver solver = new LinearSolver(definition);
			solver.Initialize();
			Solution solution = new Solution(definition);
			solver.SolveInto(solution);
			if (solver.IsSolved())
			{
				solution.setSolutionInfo(new SolutionInfo(27));
				TryAddSolution(solution);
			}
		}

		/// <summary>
		/// Design or permutation variables, or a nonlinear objective, rule out generation.
		/// </summary>
		private bool CanGenerate(SearchEngine def)
		{
			if (problemVariables.HasDesignVariables() || problemVariables.HasPermutationVariables() || !def.GetObjective().IsLinear())
			{
				return false;
			}
			return true;
		}

	}
}
