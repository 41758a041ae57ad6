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
		protected internal override bool TryGenerate()
		{
			return definition.IsLinearProblem();
		}

		internal virtual void Solve()
		{
			if (!TryGenerate())
			{
				return;
			}

			definition.AssignIds();
			LinearSolver feasibilityPump = new LinearSolver(definition);
			feasibilityPump.Initialize();
			Solution x = new Solution(definition);
			feasibilityPump.SolveInto(x);
			if (!feasibilityPump.IsSolved())
			{
				definition.SetTerminationReason(12);
				throw new COptQuestException(-1201);
			}

			x.setSolutionInfo(new SolutionInfo(50));
			if (TryAddSolution(x) && !feasibilityPump.IsNotProvenOptimal())
			{
				definition.ResetRequested = true;
			}
		}

		internal virtual void Solve(double[] coefficients, int infoAlgorithm)
		{
			definition.AssignIds();
			LinearSolver fp = new LinearSolver(definition);
			fp.Prepare(coefficients);
			fp.SetOptimalityGap(0);
			Solution @new = new Solution(definition);
			fp.SolveInto(@new);
			if (fp.IsSolved())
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
			LinearSolver fp = new LinearSolver(definition);
			fp.Initialize();
			Solution solution = new Solution(definition);
			fp.SolveInto(solution);
			if (fp.IsSolved())
			{
				solution.setSolutionInfo(new SolutionInfo(27));
				TryAddSolution(solution);
			}
		}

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
