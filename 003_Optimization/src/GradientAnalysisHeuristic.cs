using System;
using com.qualavan.optquest;

namespace Optimization
{
/// <summary>
/// A local search method aimed at exploring the gradient between solutions.
/// A selection operator is used to choose an additional solution in addition to the best current
/// solution, and a new candidate is generated in a promising direction
/// based on the gradient between these two solutions.
/// </summary>
internal class GradientAnalysisHeuristic : SolutionGenerator
{
  /// <summary>
  /// Creates a new gradient analysis instance. </summary>
  /// <param name="varPrecision">
  ///          is the distance between two variable values for the variable to
  ///          be considered different </param>
  internal GradientAnalysisHeuristic(SearchEngine def, double varPrecision) : base(def, varPrecision)
  {
  }

  /// <summary>
  /// This method returns true if the gradient analysis is allowed to run. </summary>
  protected internal override bool IsEnabled()
  {
    if (!searchParameters.bGRADIENTANALYSIS)
    {
      return false;
    }

    return true;
  }

  public override void Generate()
  {
    if (!IsEnabled())
    {
      return;
    }

    long startTime = Clock.CurrentTimeMillis();

    int startIteration = definition.GetEffectiveIterations();
    startIteration = (int)(startIteration * searchParameters.GRADIENT_START);
    if (definition.CurrentIteration < startIteration)
    {
      return;
    }

    if (traceEnabled)
    {
      DebugLog.WriteText("\nGradient Analysis ===========================================\n");
    }

    Solution bestSolution = historyPool.GetBestSolution();
    if (bestSolution == null)
    {
      return;
    }

    CreateGradientSolution(bestSolution);

    definition.SolutionStatistics.StepTimings[SolutionInfo.GradientAnalysis] = definition.SolutionStatistics.StepTimings[SolutionInfo.GradientAnalysis] + (Clock.CurrentTimeMillis() - startTime);
  }

  /// <summary>
  /// Interpolates based on selection operator 1 or 2. </summary>
  internal virtual void CreateGradientSolution(Solution bestSolution)
  {
    Solution otherSolution = null;
    double distance = 1e+25;

    if (searchParameters.GRADIENT_SELECTION_OPERATOR == 2)
    {
      foreach (Solution sol in historyPool.GetSolutions())
      {
        if ((object) bestSolution != (object) sol)
        {
          double dist = 0;
          foreach (COptQuestVariable var in variables)
          {
            double delta = bestSolution.getVariableValue(var) - sol.getVariableValue(var);
            dist += delta * delta;
          }
          if (dist < distance)
          {
            distance = dist;
            otherSolution = sol;
          }
        }
      }
    }

    if (searchParameters.GRADIENT_SELECTION_OPERATOR == 1)
    {
      foreach (Solution sol in historyPool.GetSolutions())
      {
        if ((object) bestSolution != (object) sol)
        {
          double dist = Math.Abs(bestSolution.getObjectiveValue() - sol.getObjectiveValue());
          if (dist < distance)
          {
            distance = dist;
            otherSolution = sol;
          }
        }
      }
    }

    if (otherSolution != null)
    {
      Solution newSol = new Solution(definition, bestSolution);
      SolutionDirection del = new SolutionDirection(definition, otherSolution, bestSolution);

      del.MoveSolution(newSol, searchParameters.GRADIENT_INCREMENT);

      if (problemVariables.HasDesignVariables())
      {
        CopyDesignVariables(newSol);
      }

      // Add solution info type Gradient Analysis
      SolutionInfo solInfo = new SolutionInfo(SolutionInfo.GradientAnalysis);
      solInfo.AddPathIteration(bestSolution.getIteration());
      solInfo.AddPathIteration(otherSolution.getIteration());

      newSol.setSolutionInfo(solInfo);

      SetHeadMode(true);
      TryAddSolution(newSol);
    }
  }
}
}
