/*
 * Builds neighbours of the history pool's best solution by changing one variable per candidate.
 * Generate needs IsEnabled, meaning the discrete-move flag plus an all-binary problem with binary
 * improvement algorithms on. It then sets head mode and calls RunSearch, which either flips binary
 * values or steps design and discrete variables. Each candidate goes through AddMovedSolution,
 * which tags it with DiscreteMove info and the parent's iteration, repairs constraints where that
 * applies, and offers it to TryAddSolution. Variable and value orders are seeded from the current
 * iteration number.
 */
using com.qualavan.optquest;

namespace Optimization
{
	internal class DiscreteMoveSearch:SolutionGenerator
	{
		
		internal DiscreteMoveSearch(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}
		
		override protected internal bool IsEnabled()
		{
			if (!searchParameters.bDISCRETEMOVE)
			{
				return false;
            }
			if (definition.AllBinary && searchParameters.bBINARYIMPROVEMENTALGORITHMS)
            {
				return true;
            }
			return false;
		}
		
		override public void Generate()
		{
			if (!IsEnabled())
            {
				return ;
            }
			Solution bestSolution = historyPool.GetBestSolution();
			if (bestSolution == null)
            {
				return ;
            }
			SetHeadMode(true);
			RunSearch(bestSolution);
		}
		
		internal virtual void RunSearch(Solution bestSolution)
		{
			// Coming from Generate, the IsEnabled check already makes the all-binary condition
			// true, so that route takes the flip branch.
			if (definition.UseSelectionHeuristic || (definition.AllBinary && searchParameters.bBINARYIMPROVEMENTALGORITHMS))
			{
				FlipBinaryVariables(bestSolution);
				return ;
			}
			MoveDiscreteVariables(bestSolution);
        }
		
		/// <summary>
		/// Builds DISCRETEMOVE_NUMBER copies of the best solution, each with at most one variable
		/// flipped. Both tests read val from before the change, so a 0 that became 1 is not set
		/// back to 0. A value near neither 0 nor 1, or a negative draw, leaves the copy unchanged,
		/// and it is still added.
		/// </summary>
		private void FlipBinaryVariables(Solution bestSolution)
		{
			SeededPermutation variableOrder = new SeededPermutation(23156 * definition.CurrentIteration);
			for (int ii = 0; ii < searchParameters.DISCRETEMOVE_NUMBER; ii++)
			{
				Solution newSol = new Solution(definition, bestSolution);
				variableOrder.InitRandom(0, variables.Count - 1);
				int varToMove = variableOrder.DrawRandom();
				if (varToMove >= 0)
				{
                    COptQuestVariable var = variables[varToMove];
					double val = newSol.getVariableValue(var);
					if (SearchEngine.IsNear(val, 0.0))
                    {
						newSol.setVariableValue(var, 1.0);
                    }
					if (SearchEngine.IsNear(val, 1.0))
                    {
						newSol.setVariableValue(var, 0.0);
                    }
                }
				AddMovedSolution(bestSolution, newSol, null);
            }
		}
		
		/// <summary>
		/// Draws variables from one permutation until DISCRETEMOVE_NUMBER variables have produced
		/// candidates or the draw turns negative. Each counted variable gives two candidates.
		/// Variables that are neither design nor discrete are passed over without counting.
		/// </summary>
		private void MoveDiscreteVariables(Solution bestSolution)
		{
			SeededPermutation variableOrder = new SeededPermutation(23156 * definition.CurrentIteration);
			variableOrder.InitRandom(0, variables.Count - 1);
			int count = 0;
			while (count < searchParameters.DISCRETEMOVE_NUMBER)
			{
                Solution newSol = new Solution(definition, bestSolution);
                Solution newSol2 = new Solution(definition, bestSolution);
                int varToMove = variableOrder.DrawRandom();
                if (varToMove < 0)
                {
                    break;
                }
                COptQuestVariable var = variables[varToMove];
                if (var is COptQuestDesignVariable)
                {
                    double currVal = bestSolution.getVariableValue(var);
                    SeededPermutation firstValueOrder = new SeededPermutation(25346 * definition.CurrentIteration);
                    firstValueOrder.InitRandom((int)var.GetLowerBound(), (int)var.GetUpperBound());
                    int newVal;
                    // Keeps the first drawn value that is not near the current one. A draw below
                    // the lower bound ends the search and leaves the copy at its current value.
                    while ((newVal = firstValueOrder.DrawRandom()) >= var.GetLowerBound())
                    {
                        if (!SearchEngine.IsNear(currVal, newVal))
                        {
                            newSol.setVariableValue(var, newVal);
                            break;
                        }
                    }
                    currVal = bestSolution.getVariableValue(var);
                    SeededPermutation secondValueOrder = new SeededPermutation(25226 * definition.CurrentIteration);
                    secondValueOrder.InitRandom((int)var.GetLowerBound(), (int)var.GetUpperBound());
                    while ((newVal = secondValueOrder.DrawRandom()) >= var.GetLowerBound())
                    {
                        if (!SearchEngine.IsNear(currVal, newVal))
                        {
                            newSol2.setVariableValue(var, newVal);
                            break;
                        }
                    }
                    AddMovedSolution(bestSolution, newSol, var);
                    AddMovedSolution(bestSolution, newSol2, var);
                    count++;
                }
                else if (var is COptQuestDiscreteVariable)
                {
                    // Steps one step size each way, e.g. value 5 with step 2 gives candidates 7
                    // and 3.
                    double val = bestSolution.getVariableValue(var);
                    newSol.setVariableValue(var, val + var.GetStepSize());
                    newSol2.setVariableValue(var, val - var.GetStepSize());
                    AddMovedSolution(bestSolution, newSol, var);
                    AddMovedSolution(bestSolution, newSol2, var);
                    count++;
                }
            }
        }
		
		private void AddMovedSolution(Solution bestSolution, Solution newSol, COptQuestVariable var)
		{
			// Repair applies only when a variable was moved, the problem has constraints and the
			// selection heuristic is off. The first valid version is added. Otherwise
			// RepairConstraint is called with a count starting at 2, and the candidate is dropped
			// once a repair fails or the count passes 100 times the variable count, e.g. 1000 for
			// 10 variables.
			if (var != null && definition.HasConstraints() && !definition.UseSelectionHeuristic)
			{
				int repairCount = 1;
                int num;
				while (true)
				{
					if (newSol.isValidSolution())
					{
                        SolutionInfo info = new SolutionInfo(SolutionInfo.DiscreteMove);
                        info.AddPathIteration(bestSolution.getIteration());
						newSol.setSolutionInfo(info);
						TryAddSolution(newSol);
						return ;
                    }
					repairCount++;
					if (repairCount > 100 * definition.GetVariableCount())
                    {
						return ;
                    }
					num = (RepairConstraint(newSol, repairCount, var)) ? 1 : 0;
                    if (num == 0)
                    {
                        break;
                    }
                }
				return ;
            }
			// Flip candidates and unconstrained cases are added here without a validity check.
			SolutionInfo info2 = new SolutionInfo(SolutionInfo.DiscreteMove);
			info2.AddPathIteration(bestSolution.getIteration());
			newSol.setSolutionInfo(info2);
			TryAddSolution(newSol);
		}
	}
}
