using com.qualavan.optquest;

namespace Optimization
{
/// <summary>
/// Simple heuristics are included in the seed solution set to give the method
/// something to work with in certain cases. For example, the middle of the variable
/// ranges is tried as a seed value for the real valued variables, to simulate trial
/// solutions an engineer might make.
/// </summary>
internal class BoundarySeedHeuristic : SolutionGenerator
{
  /// <summary>
  /// Creates a new seed heuristic instance. </summary>
  /// <param name="varPrecision">
  ///          is the distance between two variable values for the variable to
  ///          be considered different </param>
  internal BoundarySeedHeuristic(SearchEngine def, double varPrecision) : base(def, varPrecision)
  {
  }

  protected internal override bool IsEnabled()
  {
    return true;
  }

  public override void Generate()
  {
    if (!IsEnabled())
    {
      return;
    }

    Solution sol;
    SolutionInfo solInfo = null;

    AddMidpointSolution(0.5);

    AddLowerBoundSolution();
    AddUpperBoundSolution();

    if (definition.HasRequirements())
    {
      AddMidpointSolution(0.25);
      AddMidpointSolution(0.75);
    }

    if (definition.HasConstraints() && !definition.UseSelectionHeuristic)
    {
      BinaryTester binaryTester = new BinaryTester(definition, "Binary");
      binaryTester.Initialize();

      sol = new Solution(definition);
      foreach (COptQuestVariable varOpt in variables)
      {
        sol.setVariableValue(varOpt, varOpt.GetLowerBound());
      }
      if (problemVariables.HasPermutationVariables())
      {
        SolutionOperators.AssignAscending(definition, sol);
      }
      binaryTester.SetZeroOneVariablesInteger(true);
      if (binaryTester.TryMapSolution(sol, null))
      {
        solInfo = new SolutionInfo(SolutionInfo.Low, definition.CurrentIteration, solutionPool.GetSolutions());
        sol.setSolutionInfo(solInfo);
        if (problemVariables.HasPermutationVariables())
        {
          solInfo.SetPartialAlgorithm(SolutionInfo.OneToN);
        }
        TryAddSolution(sol);
      }
      binaryTester.SetZeroOneVariablesInteger(false);

      sol = new Solution(definition);
      foreach (COptQuestVariable varOpt in variables)
      {
        sol.setVariableValue(varOpt, varOpt.GetLowerBound());
      }

      if (problemVariables.HasPermutationVariables())
      {
        SolutionOperators.AssignAscending(definition, sol);
      }
      if (binaryTester.TryMapSolution(sol, null))
      {
        solInfo = new SolutionInfo(SolutionInfo.High, definition.CurrentIteration, solutionPool.GetSolutions());
        sol.setSolutionInfo(solInfo);
        if (problemVariables.HasPermutationVariables())
        {
          solInfo.SetPartialAlgorithm(SolutionInfo.OneToN);
        }
        TryAddSolution(sol);
      }
    }
  }

  /// <summary>
  /// Adds a solution with all the variables at their lower bounds. </summary>
  internal virtual void AddLowerBoundSolution()
  {
    if (!IsEnabled())
    {
      return;
    }

    Solution newSol = new Solution(definition);
    foreach (COptQuestVariable varOpt in variables)
    {
      newSol.setVariableValue(varOpt, varOpt.GetLowerBound());
    }

    SolutionInfo solInfo = new SolutionInfo(SolutionInfo.Low, definition.CurrentIteration, solutionPool.GetSolutions());
    newSol.setSolutionInfo(solInfo);

    if (problemVariables.HasPermutationVariables())
    {
      solInfo.SetPartialAlgorithm(SolutionInfo.OneToN);
      SolutionOperators.AssignAscending(definition, newSol);
    }

    TryAddSolution(newSol);
  }

  internal virtual void AddUpperBoundSolution()
  {
    if (!IsEnabled())
    {
      return;
    }

    Solution newSol = new Solution(definition);
    foreach (COptQuestVariable varOpt in variables)
    {
      newSol.setVariableValue(varOpt, varOpt.GetUpperBound());
    }

    SolutionInfo solInfo = new SolutionInfo(SolutionInfo.High, definition.CurrentIteration, solutionPool.GetSolutions());
    newSol.setSolutionInfo(solInfo);

    if (problemVariables.HasPermutationVariables())
    {
      solInfo.SetPartialAlgorithm(SolutionInfo.NToOne);
      SolutionOperators.AssignDescending(definition, newSol);
    }

    TryAddSolution(newSol);
  }

  internal virtual void AddMidpointSolution(double fraction)
  {
    if (!IsEnabled())
    {
      return;
    }

    Solution newSol = new Solution(definition);
    foreach (COptQuestVariable varOpt in variables)
    {
      double val = varOpt.GetLowerBound() + (varOpt.GetUpperBound() - varOpt.GetLowerBound()) * fraction;
      newSol.setVariableValue(varOpt, val);
    }

    SolutionInfo solInfo = new SolutionInfo(SolutionInfo.MidOriginalBounds, definition.CurrentIteration, solutionPool.GetSolutions());
    newSol.setSolutionInfo(solInfo);

    if (problemVariables.HasPermutationVariables())
    {
      solInfo.SetPartialAlgorithm(SolutionInfo.OneTwoNMinusOne);
      SolutionOperators.AssignZigzag(definition, newSol);
    }

    TryAddSolution(newSol);
  }
}
}
