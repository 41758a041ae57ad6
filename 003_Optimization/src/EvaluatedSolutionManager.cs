using com.qualavan.optquest;

namespace Optimization
{
internal class EvaluatedSolutionManager
{
  private SearchEngine engine;
  private SolutionPool FeasibleSolutions;
  private SolutionPool InfeasibleSolutions;
  private SolutionPool RejectedSolutions;

  internal EvaluatedSolutionManager(SearchEngine def)
  {
    this.engine = def;
    CreatePools();
  }

  private void CreatePools()
  {
    FeasibleSolutions = new SolutionPool(engine, "FeasibleSolutions");
    InfeasibleSolutions = new SolutionPool(engine, "InfeasibleSolutions");
    RejectedSolutions = new SolutionPool(engine, "RejectedSolutions");
  }

  internal virtual void AddSolution(Solution sol)
  {
    lock (this)
    {
      sol.@lock();
      if (sol.isRejected())
      {
        RejectedSolutions.Add(sol);
      }
      else if (sol.isFeasible())
      {
        FeasibleSolutions.Add(sol);
      }
      else
      {
        InfeasibleSolutions.Add(sol);
      }
    }
  }

  internal virtual void AddRejectedSolution(Solution sol)
  {
    lock (this)
    {
      sol.@lock();
      RejectedSolutions.Add(sol);
    }
  }

  /// <summary>
  /// Returns number of feasible and infeasible solutions. Note: does not include rejected solutions.
  /// </summary>
  public virtual int GetCount()
  {
    lock (this)
    {
      return FeasibleSolutions.CountSolutions() + InfeasibleSolutions.CountSolutions();
    }
  }

  /// <summary>
  /// Returns number of feasible solutions.
  /// </summary>
  internal virtual int GetFeasibleCount()
  {
    lock (this)
    {
      return FeasibleSolutions.CountSolutions();
    }
  }

  /// <summary>
  /// Returns number of infeasible solutions.
  /// </summary>
  internal virtual int GetInfeasibleCount()
  {
    lock (this)
    {
      return InfeasibleSolutions.CountSolutions();
    }
  }

  /// <summary>
  /// Returns number of rejected solutions.
  /// </summary>
  internal virtual int GetRejectedCount()
  {
    lock (this)
    {
      return RejectedSolutions.CountSolutions();
    }
  }

  /// <summary>
  /// Returns number of feasible + infeasible + rejected solutions.
  /// </summary>
  internal virtual int GetTotalCount()
  {
    lock (this)
    {
      return FeasibleSolutions.CountSolutions() + InfeasibleSolutions.CountSolutions() + RejectedSolutions.CountSolutions();
    }
  }

  /// <summary>
  /// Indexing starts at one.
  ///  For example, GetNthBest(3) returns the 3rd solution of a sorted list.
  /// </summary>
  internal virtual Solution GetNthBest(int nthBest)
  {
    lock (this)
    {
      int offset = 0;
      Solution d = this.FeasibleSolutions.GetNthBest(nthBest);
      if (d == null)
      {
        offset = nthBest - this.FeasibleSolutions.CountSolutions();
        d = this.InfeasibleSolutions.GetNthBest(offset);
      }
      if (d == null)
      {
        offset = nthBest - this.FeasibleSolutions.CountSolutions() - this.InfeasibleSolutions.CountSolutions();
        d = this.RejectedSolutions.GetNthBest(offset);
      }
      return d;
    }
  }

  /// <summary>
  /// This method returns the solution stored at the specified index.
  /// Note: a solution's index never changes.
  /// </summary>
  internal virtual Solution GetSolutionAt(int index)
  {
    lock (this)
    {
      int offset = 0;
      Solution d = this.FeasibleSolutions.GetAt(index);
      if (d == null)
      {
        offset = index - this.FeasibleSolutions.CountSolutions();
        d = this.InfeasibleSolutions.GetAt(offset);
      }
      if (d == null)
      {
        offset = index - this.FeasibleSolutions.CountSolutions() - this.InfeasibleSolutions.CountSolutions();
        d = this.RejectedSolutions.GetAt(offset);
      }

      if (d == null)
      {
        throw new COptQuestException(-10000, "EvaluatedSolutionManager.GetSolutionAt() solution not found.");
      }
      return d;
    }
  }

  /// <summary>
  /// Return the best feasible or infeasible solution.
  /// </summary>
  public virtual Solution GetBest()
  {
    lock (this)
    {
      Solution d = this.FeasibleSolutions.GetBest();
      if (d == null)
      {
        d = this.InfeasibleSolutions.GetBest();
      }
      return d;
    }
  }

  internal virtual Solution GetByIteration(int iteration)
  {
    lock (this)
    {
      Solution d = this.FeasibleSolutions.FindByIteration(iteration);
      if (d == null)
      {
        d = this.InfeasibleSolutions.FindByIteration(iteration);
      }
      if (d == null)
      {
        d = this.RejectedSolutions.FindByIteration(iteration);
      }
      return d;
    }
  }

  internal virtual Solution FindSimilar(Solution newSol, double precision)
  {
    lock (this)
    {
      Solution d = this.FeasibleSolutions.FindDuplicate(newSol, precision);
      if (d == null)
      {
        d = this.InfeasibleSolutions.FindDuplicate(newSol, precision);
      }
      if (d == null)
      {
        d = this.RejectedSolutions.FindDuplicate(newSol, precision);
      }
      return d;
    }
  }

  internal virtual int GetStoredReplicationCount(Solution sol)
  {
    lock (this)
    {
      Solution existingSol = FindSimilar(sol, 0.0);
      if (existingSol != null)
      {
        return existingSol.replicationCount();
      }
      return 0;
    }
  }

  internal virtual bool ContainsDuplicate(Solution newSol, double precision)
  {
    lock (this)
    {
      if (FeasibleSolutions.ContainsDuplicate(newSol, precision))
      {
        return true;
      }
      if (InfeasibleSolutions.ContainsDuplicate(newSol, precision))
      {
        return true;
      }
      return RejectedSolutions.ContainsDuplicate(newSol, precision);
    }
  }

  internal virtual void RecomputeFrontierObjectives()
  {
    lock (this)
    {
      /* Check for Nondominated Solutions.*/
      if (engine.IsFrontierMultiObjective())
      {
        COptQuestFrontierMultiObjective frontier = (COptQuestFrontierMultiObjective) engine.GetObjective();
        for (int h = 0; h < FeasibleSolutions.CountSolutions(); h++)
        {
          Solution sol = FeasibleSolutions.GetAt(h);
          frontier.computeValue(sol);
        }
      }
    }
  }

  internal virtual void RevalidateSolutions()
  {
    lock (this)
    {
      Solution sol;

      for (int i = FeasibleSolutions.CountSolutions() - 1;i >= 0;i--)
      {
        sol = FeasibleSolutions.GetAt(i);
        if (!sol.areVariablesValid(1e-05))
        {
          FeasibleSolutions.Remove(sol);
          RejectedSolutions.Add(sol);
          continue;
        }
        foreach (COptQuestStringConstraint strCon in engine.StringConstraints)
        {
          if (strCon.getChanged())
          {
            strCon.calculateRequirementValues(sol);
          }
        }
        if (!sol.areConstraintsValid(false))
        {
          FeasibleSolutions.Remove(sol);
          RejectedSolutions.Add(sol);
        }
        else if (!sol.isFeasible())
        {
          FeasibleSolutions.Remove(sol);
          InfeasibleSolutions.Add(sol);
        }
        UpdateObjectives(sol);
      }

      for (int i = InfeasibleSolutions.CountSolutions() - 1;i >= 0;i--)
      {
        sol = InfeasibleSolutions.GetAt(i);
        if (!sol.areVariablesValid(1e-05))
        {
          InfeasibleSolutions.Remove(sol);
          RejectedSolutions.Add(sol);
          continue;
        }
        foreach (COptQuestStringConstraint strCon in engine.StringConstraints)
        {
          if (strCon.getChanged())
          {
            strCon.calculateRequirementValues(sol);
          }
        }
        if (!sol.areVariablesValid(1e-05) || !sol.areConstraintsValid(false))
        {
          InfeasibleSolutions.Remove(sol);
          RejectedSolutions.Add(sol);
        }
        else if (sol.isFeasible())
        {
          InfeasibleSolutions.Remove(sol);
          FeasibleSolutions.Add(sol);
        }
        UpdateObjectives(sol);
      }

      for (int i = RejectedSolutions.CountSolutions() - 1;i >= 0;i--)
      {
        sol = RejectedSolutions.GetAt(i);
        UpdateObjectives(sol);
        foreach (COptQuestStringConstraint strCon in engine.StringConstraints)
        {
          if (strCon.getChanged())
          {
            strCon.calculateRequirementValues(sol);
          }
        }
        /*do feasiblity test again if string constraint simulation could not compute the string
          LHS because of the missing information*/
        if (sol.areVariablesValid(1e-05) && sol.areConstraintsValid(false) && !sol.isRejected())
        {
          RejectedSolutions.Remove(sol);
          if (sol.isFeasible())
          {
            FeasibleSolutions.Add(sol);
          }
          else
          {
            InfeasibleSolutions.Add(sol);
          }
        }
      }
      FeasibleSolutions.isSorted = false;
      InfeasibleSolutions.isSorted = false;

      if (GetCount() >= 1)
      {
        FeasibleSolutions.UpdateBest();
        InfeasibleSolutions.UpdateBest();

        Solution bestSol = GetNthBest(1);
        engine.SetCurrentBest(bestSol);
        Solution worstSol = GetNthBest(GetCount());
        engine.SetWorstFeasible(worstSol);
      }
      else
      {
        engine.SetCurrentBest(null);
        engine.SetWorstFeasible(null);
      }
    }
  }

  private void UpdateObjectives(Solution theSolution)
  {
    if (engine.GetObjective() is COptQuestFrontierMultiObjective)
    {
      engine.GetObjective().computeValue(theSolution);
    }
    else if (engine.GetObjective() is COptQuestWeightedMultiObjective && engine.GetObjective().getChanged())
    {
      engine.GetObjective().computeValue(theSolution);
    }
    foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
    {
      if (obj.getChanged())
      {
        obj.computeValue(theSolution);
      }
    }
  }

  internal virtual void InvalidateSort()
  {
    lock (this)
    {
      FeasibleSolutions.InvalidateSort();
      InfeasibleSolutions.InvalidateSort();
    }
  }

  internal virtual void ComputeBucketStatistics()
  {
    lock (this)
    {
      FeasibleSolutions.ComputeBucketStatistics();
    }
  }
}
}
