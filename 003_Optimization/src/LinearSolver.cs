using com.qualavan.optquest;

namespace Optimization
{
/// <summary>
/// <code>LinearSolver</code> sets up and solves a linear program over the
/// problem's variables and copies the result into a solution.
/// 
/// The formulation assumes: 
///           Minimize   c^Tx 
///          Subject to: Dx <= d 
///                      U x  = u
/// 
/// where  
/// 
///           x is the variable values (column vector of unknowns) 
///           c is the objective function coefficients (column vector) 
///           D is the inequality constraint matrix 
///           d the constraint RHS values (column vector) 
///           U is the equality constraint matrix 
///           u the constraint RHS values (column vector) 
/// </summary>
internal class LinearSolver : SolutionMapper
{
  private bool solved;

  /// <summary>
  /// Creates a new LP solver 
  /// </summary>
  internal LinearSolver(SearchEngine def) : base(def, "LinearSolver")
  {
  }

  /// <summary>
  /// Creates the base data matrix and an adjusted constraint matrix here for use by all methods.
  /// 
  /// The formulation assumes: 
  ///           Minimize   c^Tx 
  ///          Subject to: Dx <= d 
  ///                      U x  = u 
  /// 
  /// where  
  /// 
  ///           x is the variable values (column vector of unknowns) 
  ///           c is the objective function coefficients (column vector) 
  ///           D is the inequality constraint matrix 
  ///           d the constraint RHS values (column vector) 
  ///           U is the equality constraint matrix 
  ///           u the constraint RHS values (column vector) 
  /// 
  /// Discrete variables are scaled by their step size.
  /// </summary>
  internal override void Initialize()
  {
    Prepare(null);
  }

  /// <summary>
  /// Creates the base data matrix and an adjusted constraint matrix here for use by all methods.
  /// Overloaded to take in a custom set of coefficients as an objective function.
  /// </summary>
  internal virtual void Prepare(double[] coefficients)
  {
    base.Initialize();

    if (problem.GetObjective().IsMaximize())
    {
      SetMaximize();
    }
    else
    {
      SetMinimize();
    }

    if (coefficients != null)
    {
      for (int j = 0; j < coefficients.Length; j++)
      {
        double coeff = coefficients[j];
        COptQuestVariable v = problem.GetVariableAt(j);
        if (v is COptQuestDiscreteVariable)
        {
          coeff *= v.GetStepSize();
        }
        SetObjectiveCoefficient(v.getNetlipID(), coeff);
      }
    }
    else if (problem.GetObjective() is COptQuestObjectiveFunction)
    {
      COptQuestObjectiveFunction objFn = (COptQuestObjectiveFunction)problem.GetObjective();
      int len = objFn.GetNumCoefficients();
      for (int j = 0; j < len; j++)
      {
        double coeff = objFn.GetCoefficientAt(j);
        COptQuestVariable v = objFn.GetVariableAt(j);
        if (v is COptQuestDiscreteVariable)
        {
          coeff *= v.GetStepSize();
        }
        SetObjectiveCoefficient(v.getNetlipID(), coeff);
      }
    }
    else if (problem.GetObjective() is COptQuestStringObjective)
    {
      COptQuestStringObjective stringObjective = (COptQuestStringObjective)problem.GetObjective();
      for (int j = 0; j < problem.GetVariableCount(); j++)
      {
        COptQuestVariable v = problem.GetVariableAt(j);
        if (!(v is COptQuestUserControlledVariable) && !(v is OrConstraintVariable))
        {
          double coeff = stringObjective.getLinearCoefficient(v);
          if (v is COptQuestDiscreteVariable)
          {
            coeff *= v.GetStepSize();
          }
          SetObjectiveCoefficient(v.getNetlipID(), coeff);
        }
      }
    }
    else if (problem.GetObjective() is COptQuestPortfolioObjective)
    {
      COptQuestPortfolioObjective portfolio = (COptQuestPortfolioObjective)problem.GetObjective();
      for (int j = 0; j < problem.GetVariableCount(); j++)
      {
        COptQuestVariable v = problem.GetVariableAt(j);
        if (!(v is OrConstraintVariable))
        {
          double coeff = portfolio.getLinearCoefficient(v);
          if (v is COptQuestDiscreteVariable)
          {
            coeff *= v.GetStepSize();
          }
          SetObjectiveCoefficient(v.getNetlipID(), coeff);
        }
      }
    }
  }

  /// <summary>
  /// Solves the LP and, if a solution was found, copies it into the given solution. </summary>
  /// <param name="sol"> the solution that receives the variable values </param>
  internal virtual void SolveInto(Solution sol)
  {
    ClearSolution();
    DisableTargets();

    Optimize("Linear Solver");

    if (base.IsSolved())
    {
      double val;
      foreach (COptQuestVariable varOpt in variables)
      {
        val = GetVariableValue(varOpt.getNetlipID());
        if (varOpt is COptQuestDiscreteVariable)
        {
          val = (val * varOpt.GetStepSize()) + varOpt.GetLowerBound();
          int steps = (int)(0.5 + (((val - varOpt.GetLowerBound())) / varOpt.GetStepSize()));
          val = varOpt.GetLowerBound() + steps * varOpt.GetStepSize();
        }

        sol.setVariableValue(varOpt, val);
      }
      /*
      * Depending on the problem defintion, we may not have set
      * the solution yet.
      */
      if (problem.GetObjective() is COptQuestStringObjective)
      {
        ((COptQuestStringObjective)problem.GetObjective()).computeValue(sol);
      }
      else if (problem.GetObjective() is COptQuestObjectiveFunction)
      {
        ((COptQuestObjectiveFunction)problem.GetObjective()).computeValue(sol);
      }
      else if (problem.GetObjective() is COptQuestPortfolioObjective)
      {
        ((COptQuestPortfolioObjective)problem.GetObjective()).computeValue(sol);
      }
      else if (problem.GetObjective() is COptQuestSingleObjective)
      {
        sol.setObjectiveValue((COptQuestSingleObjective)problem.GetObjective(), GetObjectiveValue());
      }

      solved = true;
    }
    else
    {
      solved = false;
    }
  }

  /// <summary>
  /// Determines if an LP solution has been computed. </summary>
  /// <returns> true if a solution has been computed </returns>
  internal override bool IsSolved()
  {
    return solved;
  }
}
}
