/*
 * Produces child solutions from one or two parents. It offers per-variable crossovers (uniform,
 * arithmetic, blend), single-variable mutations, and order-based crossovers and mutations for
 * permutation groups. Each entry method creates a child or copies the parent, records a
 * SolutionInfo with the parents' iterations and the operator used, changes values, and hands the
 * child to TryAddSolution. Operators are chosen by comparing one uniform draw with running sums of
 * probabilities from searchParameters. The permutation operators share instance fields, set per
 * group in a fixed order: InitializeMarks resets the markers, SelectPositions fixes two places,
 * and AssignValue marks each write, so one instance builds one child at a time.
 */
using com.qualavan.optquest;

namespace Optimization
{
	internal class GeneticOperator:SolutionGenerator
	{
		
		/// <summary>
		/// Indexed by permutation value; true once some child variable in the current group holds
		/// that value.
		/// </summary>
		private bool[] valueUsed;
		/// <summary>
		/// Indexed by variable ID across the whole problem, not by place in the group.
		/// </summary>
		private bool[] variableAssigned;
		/// <summary>
		/// Values that parent 2 holds at the places the random-subset operators copied from parent
		/// 1.
		/// </summary>
		private bool[] valueMarked;
		/// <summary>
		/// Per variable ID, the value partially mapped crossover will place there; only positive
		/// entries count as a mapping.
		/// </summary>
		private int[] mappedValues;
		/// <summary>
		/// Set by SelectPositions: the variable IDs of the two chosen places, the first one earlier
		/// in group order, and the parent's values at those places.
		/// </summary>
		private int firstPosition;
		private int secondPosition;
		private int firstValue;
		private int secondValue;
		
		internal GeneticOperator(SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}
		
		override protected internal bool IsEnabled()
		{
            return (true);
		}
		
		override public void Generate()
		{
			return ;
		}
		
		/// <summary>
		/// Appends group values from the start up to, but not including, the first value near
		/// pivot, and returns the next free index; e.g. values 3,1,4,2 with pivot 4 append 3 and 1.
		/// </summary>
		private int CollectUntilPivot(PermutationGroupReader iter, Solution s, int pivot, double[] values, int idx)
		{
			iter.Rewind();
            while (iter.HasNext())
            {
			    COptQuestVariable ivar = iter.Next();
			    double val = s.getVariableValue(ivar);
			    if (SearchEngine.IsNear(val, pivot))
                {
				    break;
                }
			    values[idx++]=val;
            }
			return idx;
		}
		
		/// <summary>
		/// Same as the single-pivot version, stopping at whichever pivot comes first.
		/// </summary>
		private int CollectUntilPivot(PermutationGroupReader iter, Solution s, int pivot1, int pivot2, double[] values, int idx)
		{
			iter.Rewind();
            while (iter.HasNext())
            {
			    COptQuestVariable ivar = iter.Next();
			    double val = s.getVariableValue(ivar);
			    if (SearchEngine.IsNear(val, pivot1) || SearchEngine.IsNear(val, pivot2))
                {
				    break;
                }
			    values[idx++]=val;
            }
			return idx;
		}
		
		/// <summary>
		/// Appends from the first pivot met through the second, inclusive; e.g. 3,1,4,2 with pivots
		/// 1 and 2 append 1,4,2.
		/// </summary>
		private int CollectBetweenPivots(PermutationGroupReader iter, Solution s, int pivot1, int pivot2, double[] values, int idx)
		{
			bool starts = false;
			bool ends = false;
			iter.Rewind();
            while (iter.HasNext())
            {
			    COptQuestVariable ivar = iter.Next();
			    double val = s.getVariableValue(ivar);
			    if (SearchEngine.IsNear(val, pivot1) || SearchEngine.IsNear(val, pivot2))
                {
				    if (starts == true)
                    {
					    ends = true;
                    }
				    else
				    {
					    starts = true;
                    }
                }
			    if (starts == true)
                {
				    values[idx++]=val;
                }
			    if (ends == true)
                {
				    break;
                }
            }
            return idx;
		}
		
		/// <summary>
		/// Appends everything after the pivot, excluding the pivot itself; e.g. 3,1,4,2 with pivot
		/// 1 append 4,2.
		/// </summary>
		private static int CollectAfterPivot(PermutationGroupReader iter, Solution s, int pivot, double[] values, int idx)
		{
			bool starts = false;
			iter.Rewind();
            while (iter.HasNext())
            {
			    COptQuestVariable ivar = iter.Next();
			    double val = s.getVariableValue(ivar);
			    if (starts == true)
                {
				    values[idx++]=val;
                }
			    if (SearchEngine.IsNear(val, pivot))
                {
				    starts = true;
                }
            }
			return idx;
		}
		
		/// <summary>
		/// Starts after whichever pivot comes first and never stops, so the second pivot and the
		/// values before it are appended again; WriteDistinctValues later drops these repeats.
		/// </summary>
		private static int CollectAfterPivots(PermutationGroupReader iter, Solution s, int pivot1, int pivot2, double[] values, int idx)
		{
			bool starts = false;
			iter.Rewind();
            while (iter.HasNext())
            {
			    COptQuestVariable ivar = iter.Next();
			    double val = s.getVariableValue(ivar);
			    if (starts == true)
                {
				    values[idx++]=val;
                }
			    if (SearchEngine.IsNear(val, pivot1) || SearchEngine.IsNear(val, pivot2))
                {
				    starts = true;
                }
            }
			return idx;
		}
		
		private void CrossoverPermutation(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			// Uses a running sum. With ORDER1 at 0.2 and ORDER2 at 0.3, a draw of 0.35 fails the
			// first test and passes the second, so OrderCrossover2 runs. A draw beyond the sum of
			// all five leaves the permutation values as they were before this call.
			double val = definition.RandomSource.NextDouble();
			double acum = searchParameters.GA_CROSSOVER_ORDER1;
			if (val < acum)
			{
				OrderCrossover1(newSol, info, s1, s2);
				return ;
			}
			acum+=searchParameters.GA_CROSSOVER_ORDER2;
			if (val < acum)
			{
				OrderCrossover2(newSol, info, s1, s2);
				return ;
			}
			acum+=searchParameters.GA_CROSSOVER_PMX;
			if (val < acum)
			{
				PartiallyMappedCrossover(newSol, info, s1, s2);
				return ;
			}
			acum+=searchParameters.GA_CROSSOVER_CYCLE;
			if (val < acum)
			{
				CycleCrossover(newSol, info, s1, s2);
				return ;
			}
			acum+=searchParameters.GA_CROSSOVER_POSITION;
			if (val < acum)
			{
				PositionCrossover(newSol, info, s1, s2);
				return ;
			}
		}
		
		private void InitializeMarks(PermutationGroupReader iter)
		{
			// New arrays for each group keep marks from one group out of the next. The value
			// arrays have one slot more than the group size, so values up to the group size fit.
			valueUsed = new bool[iter.GetVariableCount() + 1];
			valueMarked = new bool[iter.GetVariableCount() + 1];
			variableAssigned = new bool[definition.GetVariableCount()];
			mappedValues = new int[definition.GetVariableCount()];
			for (int i = 0; i < iter.GetVariableCount(); i++)
			{
				valueUsed[i] = false;
				variableAssigned[i] = false;
				valueMarked[i] = false;
				mappedValues[i] = (- 1);
			}
		}
		
		/// <summary>
		/// Every write in a permutation crossover goes through here, keeping valueUsed and
		/// variableAssigned in step with the child.
		/// </summary>
		private void AssignValue(Solution newSol, COptQuestVariable var, int value)
		{
			valueUsed[value] = true;
			variableAssigned[var.getID()] = true;
			newSol.setVariableValue(var, (double) value);
		}
		
		/// <summary>
		/// Copies parent 1's segment from firstValue through secondValue to the same places, then
		/// fills the places after the segment and finally those before it with unused values in
		/// parent 2's order. Example: parent 1 is 4,2,3,1,5 with segment 2,3, and parent 2 is
		/// 5,1,4,3,2. The segment gives _,2,3,_,_, the places after it take 5 and then 1, and the
		/// wrap-around pass restarts parent 2 and gives the first place 4, so the child is
		/// 4,2,3,5,1.
		/// </summary>
		private void OrderCrossover1(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			info.SetPartialAlgorithm(SolutionInfo.GaCrossOrderOne);
			for (int i = 0; i < definition.PermutationGroups.Count; i++)
			{
				PermutationGroupReader x1 = new PermutationGroupReader(definition.PermutationGroups[i]);
				PermutationGroupReader x2 = new PermutationGroupReader(definition.PermutationGroups[i]);
				InitializeMarks(x1);
				SelectPositions(s1, i);
				x1.Rewind();
				bool inSegment = false;
				while (x1.HasNext())
				{
					COptQuestVariable var = x1.Next();
					int varValue = (int) s1.getVariableValue(var);
					if (!inSegment)
					{
						if (SearchEngine.IsNear(varValue, firstValue))
						{
							AssignValue(newSol, var, varValue);
							inSegment = true;
						}
						continue;
					}
					AssignValue(newSol, var, varValue);
					if (SearchEngine.IsNear(varValue, secondValue))
					{
						break;
					}
				}
				x2.Rewind();
				// x2 is not rewound between places, so parent 2's order carries across the places
				// being filled.
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					while (x2.HasNext())
					{
						COptQuestVariable v2Var = x2.Next();
						int varValueInV2 = (int) s2.getVariableValue(v2Var);
						if (!valueUsed[varValueInV2])
						{
							AssignValue(newSol, v1Var, varValueInV2);
							break;
						}
                    }
                }
				x1.Rewind();
				x2.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					if (!variableAssigned[v1Var.getID()])
					{
						while (x2.HasNext())
						{
							COptQuestVariable v2Var = x2.Next();
							int varValueInV2 = (int) s2.getVariableValue(v2Var);
							if (!valueUsed[varValueInV2])
							{
								AssignValue(newSol, v1Var, varValueInV2);
								break;
							}
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Each place is copied from parent 1 when NextBoolean is true, and parent 2's value at
		/// that place is marked. The second pass reads parent 1's values in group order and puts
		/// each marked, still unused value into the next unassigned place. The last pass fills what
		/// remains with unused values in parent 2's order.
		/// </summary>
		private void OrderCrossover2(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			info.SetPartialAlgorithm(SolutionInfo.GaCrossOrderTwo);
			for (int i = 0; i < definition.PermutationGroups.Count; i++)
			{
				PermutationGroupReader x1 = new PermutationGroupReader(definition.PermutationGroups[i]);
				PermutationGroupReader x2 = new PermutationGroupReader(definition.PermutationGroups[i]);
				InitializeMarks(x1);
				x1.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable var = x1.Next();
					if (definition.RandomSource.NextBoolean())
					{
						int varValue = (int) s1.getVariableValue(var);
						AssignValue(newSol, var, varValue);
						int valueInV2 = (int) s2.getVariableValue(var);
						valueMarked[valueInV2] = true;
                    }
                }
				x2.Rewind();
				x1.Rewind();
				while (x2.HasNext())
				{
					COptQuestVariable v2Var = x2.Next();
					int varValueInV1 = (int) s1.getVariableValue(v2Var);
					if (valueMarked[varValueInV1])
                    {
						if (!valueUsed[varValueInV1])
						{
							while (x1.HasNext())
							{
								COptQuestVariable v1Var = x1.Next();
								if (!variableAssigned[v1Var.getID()])
								{
									AssignValue(newSol, v1Var, varValueInV1);
									break;
								}
                            }
                        }
                    }
                }
				x1.Rewind();
				x2.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					if (!variableAssigned[v1Var.getID()])
					{
						while (x2.HasNext())
						{
							COptQuestVariable v2Var = x2.Next();
							int varValueInV2 = (int) s2.getVariableValue(v2Var);
							if (!valueUsed[varValueInV2])
							{
								AssignValue(newSol, v1Var, varValueInV2);
								break;
							}
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Copies parent 1's segment from firstValue through secondValue. For each copied place, it
		/// finds where parent 2 holds the copied value and records, at that variable, parent 2's
		/// value at the copied place. For example, copying 3 at a place where parent 2 has 7, while
		/// parent 2 holds 3 at place k, maps place k to 7. Unassigned places with a mapping take
		/// it, and the rest take unused values in parent 2's order.
		/// </summary>
		private void PartiallyMappedCrossover(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			info.SetPartialAlgorithm(SolutionInfo.Pmx);
			for (int i = 0; i < definition.PermutationGroups.Count; i++)
			{
				PermutationGroupReader x1 = new PermutationGroupReader(definition.PermutationGroups[i]);
				PermutationGroupReader x2 = new PermutationGroupReader(definition.PermutationGroups[i]);
				InitializeMarks(x1);
				SelectPositions(s1, i);
				x1.Rewind();
				bool inSegment = false;
				while (x1.HasNext())
				{
					COptQuestVariable var = x1.Next();
					int v1Value = (int) s1.getVariableValue(var);
					bool segmentStart = false;
					if (!inSegment)
					{
						if (!SearchEngine.IsNear(v1Value, firstValue))
						{
							continue;
						}
						inSegment = true;
						segmentStart = true;
					}
					AssignValue(newSol, var, v1Value);
					int varValueInV2 = (int) s2.getVariableValue(var);
					x2.Rewind();
					while (x2.HasNext())
					{
						COptQuestVariable v2Var = x2.Next();
						int v2Value = (int) s2.getVariableValue(v2Var);
						if (v1Value == v2Value)
						{
							mappedValues[v2Var.getID()] = varValueInV2;
							break;
						}
					}
					// segmentStart stops the first copied value from ending the segment straight
					// away.
					if (!segmentStart && v1Value == secondValue)
					{
						break;
					}
				}
				x1.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					if (mappedValues[v1Var.getID()] > 0)
					{
						if (!variableAssigned[v1Var.getID()])
						{
							AssignValue(newSol, v1Var, mappedValues[v1Var.getID()]);
                        }
                    }
                }
				x1.Rewind();
				x2.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					if (!variableAssigned[v1Var.getID()])
					{
						while (x2.HasNext())
						{
							COptQuestVariable v2Var = x2.Next();
							int varValueInV2 = (int) s2.getVariableValue(v2Var);
							if (!valueUsed[varValueInV2])
							{
								AssignValue(newSol, v1Var, varValueInV2);
								break;
							}
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Follows one cycle from firstValue: find where parent 1 holds the current value, copy it,
		/// then continue with parent 2's value at that place until firstValue comes back. Example:
		/// parents 1,2,3,4 and 2,1,4,3 with firstValue 1 copy 1 and 2, and the fill pass adds 4
		/// then 3, giving 1,2,4,3. Both parents must hold the same set of values in the group, or
		/// the loop may never return to firstValue.
		/// </summary>
		private void CycleCrossover(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			info.SetPartialAlgorithm(SolutionInfo.Cycle);
			for (int i = 0; i < definition.PermutationGroups.Count; i++)
			{
				PermutationGroupReader c = new PermutationGroupReader(definition.PermutationGroups[i]);
				PermutationGroupReader c2 = new PermutationGroupReader(definition.PermutationGroups[i]);
				InitializeMarks(c);
				SelectPositions(s1, i);
				int current = firstValue;
				do
				{
					c.Rewind();
					while (c.HasNext())
					{
						COptQuestVariable v1Var = c.Next();
						if ((int) s1.getVariableValue(v1Var) == current)
						{
							if (!valueUsed[current])
							{
								AssignValue(newSol, v1Var, current);
							}
							current = (int) s2.getVariableValue(v1Var);
							break;
						}
					}
				} while (current != firstValue);
				c.Rewind();
				c2.Rewind();
				while (c.HasNext())
				{
					COptQuestVariable v1Var = c.Next();
					if (!variableAssigned[v1Var.getID()])
					{
						while (c2.HasNext())
						{
							COptQuestVariable v2Var = c2.Next();
							int varValueInV2 = (int) s2.getVariableValue(v2Var);
							if (!valueUsed[varValueInV2])
							{
								AssignValue(newSol, v1Var, varValueInV2);
								break;
							}
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Copies a random subset of places from parent 1 and fills the other places with unused
		/// values in parent 2's order.
		/// </summary>
		private void PositionCrossover(Solution newSol, SolutionInfo info, Solution s1, Solution s2)
		{
			info.SetPartialAlgorithm(SolutionInfo.Position);
			for (int i = 0; i < definition.PermutationGroups.Count; i++)
			{
				PermutationGroupReader x1 = new PermutationGroupReader(definition.PermutationGroups[i]);
				PermutationGroupReader x2 = new PermutationGroupReader(definition.PermutationGroups[i]);
				InitializeMarks(x1);
				x1.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable var = x1.Next();
					if (definition.RandomSource.NextBoolean())
					{
						int varValue = (int) s1.getVariableValue(var);
						AssignValue(newSol, var, varValue);
						int valueInV2 = (int) s2.getVariableValue(var);
						valueMarked[valueInV2] = true;
                    }
                }
				x1.Rewind();
				x2.Rewind();
				while (x1.HasNext())
				{
					COptQuestVariable v1Var = x1.Next();
					if (!variableAssigned[v1Var.getID()])
					{
						while (x2.HasNext())
						{
							COptQuestVariable v2Var = x2.Next();
							int varValueInV2 = (int) s2.getVariableValue(v2Var);
							if (!valueUsed[varValueInV2])
							{
								AssignValue(newSol, v1Var, varValueInV2);
								break;
							}
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Writes the values from begIdx to endIdx in order to successive variables from iter,
		/// which must be rewound first. After writing a value it sets later near-equal entries to
		/// -1 and skips negative entries, so only the first copy of each value is written. Values
		/// must therefore be non-negative, and the array is changed in place.
		/// </summary>
		private static void WriteDistinctValues(PermutationGroupReader iter, Solution newSol, double[] values, int begIdx, int endIdx)
		{
			for (int i = begIdx; i <= endIdx; i++)
			{
				if (!(values[i] < 0.0))
				{
					COptQuestVariable var = iter.Next();
					newSol.setVariableValue(var, values[i]);
					for (int o = i + 1; o <= endIdx; o++)
					{
						if (SearchEngine.IsNear(values[i], values[o]))
						{
							values[o] = (- 1.0);
						}
					}
				}
			}
		}
		
		internal virtual void CombineSolutions(Solution s1, Solution s2)
		{
			if (!IsEnabled())
				return ;
			// SetAlgorithm runs once per variable, so the info ends up naming the operator used
			// for the last variable handled.
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s1.getIteration());
			info.AddPathIteration(s2.getIteration());
			Solution newSol = new Solution(definition);
			newSol.setSolutionInfo(info);
			foreach (COptQuestVariable var in variables)
			{
				if (!(var is OrConstraintVariable))
				{
					// With probability GA_ARITHMETICPROBABILITY the child takes a weighted mean,
					// e.g. weight 0.25 with parent values 4 and 8 gives 0.25*4 + 0.75*8 = 7.
					// Otherwise a random bit picks one parent's value. Or-constraint variables are
					// skipped and keep the new solution's own values.
					if (definition.RandomSource.NextChance(searchParameters.GA_ARITHMETICPROBABILITY))
					{
						double vWeight = definition.RandomSource.NextDouble();
						double val1 = s1.getVariableValue(var);
						double val2 = s2.getVariableValue(var);
						double newValue = (vWeight * val1 + (1.0 - vWeight) * val2);
						newSol.setVariableValue(var, newValue);
						info.SetAlgorithm(SolutionInfo.ArithmeticCrossover);
                    }
					else
					{
						if (definition.RandomSource.NextBit() == 1)
						{
							newSol.setVariableValue(var, s1.getVariableValue(var));
						}
						else
						{
							newSol.setVariableValue(var, s2.getVariableValue(var));
                        }
						info.SetAlgorithm(SolutionInfo.UniformCrossover);
                    }
                }
            }
			TryAddSolution(newSol);
		}
		
		internal virtual void CombineByVariableType(Solution s1, Solution s2)
		{
			if (!IsEnabled())
            {
				return ;
            }
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s1.getIteration());
			info.AddPathIteration(s2.getIteration());
			Solution newSol = new Solution(definition);
			newSol.setSolutionInfo(info);
			foreach (COptQuestVariable var in variables)
			{
				if (!(var is OrConstraintVariable))
				{
					// Categorical, 0/1 and design variables are only copied from a parent, never
					// averaged, so they keep a value one parent already had.
					if (var.isCategorical() || var.isZeroOne() || var is COptQuestDesignVariable)
                    {
						if (definition.RandomSource.NextBit() == 1)
						{
							newSol.setVariableValue(var, s1.getVariableValue(var));
						}
						else
						{
							newSol.setVariableValue(var, s2.getVariableValue(var));
                        }
						info.SetAlgorithm(SolutionInfo.UniformCrossover);
						continue;
                    }
					if (definition.RandomSource.NextChance(searchParameters.GA_ARITHMETICPROBABILITY))
					{
						double vWeight = definition.RandomSource.NextDouble();
						double val1 = s1.getVariableValue(var);
						double val2 = s2.getVariableValue(var);
						double newValue = (vWeight * val1 + (1.0 - vWeight) * val2);
						newSol.setVariableValue(var, newValue);
						info.SetAlgorithm(SolutionInfo.ArithmeticCrossover);
						continue;
                    }
					if (definition.RandomSource.NextBit() == 1)
					{
						newSol.setVariableValue(var, s1.getVariableValue(var));
					}
					else
					{
						newSol.setVariableValue(var, s2.getVariableValue(var));
                    }
					info.SetAlgorithm(SolutionInfo.UniformCrossover);
                }
            }
			// The permutation crossover runs last and overwrites whatever the loop above gave the
			// permutation variables.
			if (problemVariables.HasPermutationVariables())
			{
				CrossoverPermutation(newSol, info, s1, s2);
            }
			TryAddSolution(newSol);
		}
		
		internal virtual void CopyParents(Solution s1, Solution s2)
		{
			if (!IsEnabled())
				return ;
			Solution newSol = new Solution(definition);
			// Uniform crossover over every variable, or-constraint ones included.
			foreach (COptQuestVariable var in variables)
			{
				if (definition.RandomSource.NextBit() == 1)
				{
					newSol.setVariableValue(var, s1.getVariableValue(var));
				}
				else
				{
					newSol.setVariableValue(var, s2.getVariableValue(var));
                }
            }
			SolutionInfo info = new SolutionInfo(SolutionInfo.Crossover, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s1.getIteration());
			info.AddPathIteration(s2.getIteration());
			newSol.setSolutionInfo(info);
			TryAddSolution(newSol);
		}
		
		internal virtual void BlendCrossover(Solution s1, Solution s2)
		{
			if (!IsEnabled())
				return ;
			long beginTime = Clock.CurrentTimeMillis();
			Solution newSol1 = new Solution(definition);
			Solution newSol2 = new Solution(definition);
			// One random bit decides both children, so for each variable child 2 takes the parent
			// that child 1 did not.
			foreach (COptQuestVariable var in variables)
			{
				if (definition.RandomSource.NextBit() == 1)
				{
					newSol1.setVariableValue(var, s1.getVariableValue(var));
					newSol2.setVariableValue(var, s2.getVariableValue(var));
				}
				else
				{
					newSol1.setVariableValue(var, s2.getVariableValue(var));
					newSol2.setVariableValue(var, s1.getVariableValue(var));
                }
            }
			SolutionInfo info1 = new SolutionInfo(SolutionInfo.Crossover, definition.CurrentIteration, solutionPool.GetSolutions());
			info1.AddPathIteration(s1.getIteration());
			info1.AddPathIteration(s2.getIteration());
			newSol1.setSolutionInfo(info1);
			SolutionInfo info2 = new SolutionInfo(SolutionInfo.Crossover, definition.CurrentIteration, solutionPool.GetSolutions());
			info2.AddPathIteration(s1.getIteration());
			info2.AddPathIteration(s2.getIteration());
			newSol2.setSolutionInfo(info2);
			// Each child then gets its own order crossover of the permutation groups through
			// SolutionOperators. The elapsed time is added to the crossover step timing.
			if (problemVariables.HasPermutationVariables())
			{
				info1.SetPartialAlgorithm(SolutionInfo.CrossoverOrder);
				SolutionOperators.CrossoverPermutations(definition, newSol1, s1, s2, 0.5, 0.5, true, false);
				info2.SetPartialAlgorithm(SolutionInfo.CrossoverOrder);
				SolutionOperators.CrossoverPermutations(definition, newSol2, s1, s2, 0.5, 0.5, true, false);
            }
			TryAddSolution(newSol1);
			TryAddSolution(newSol2);
			definition.SolutionStatistics.StepTimings[SolutionInfo.Crossover] += Clock.CurrentTimeMillis() - beginTime;
		}
		
		internal virtual void MutateLimit(Solution s)
		{
			if (!IsEnabled())
				return ;
			Solution newSol = CopySolution(s);
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s.getIteration());
			newSol.setSolutionInfo(info);
			// The count check guards SelectVariableIndex, which draws from 0 to Count - 1; with no
			// variables, the unchanged copy is still offered.
			if (variables.Count > 0)
			{
				int varToMutate = SelectVariableIndex();
				MutateLimitValue(newSol, s, varToMutate);
				info.SetAlgorithm(SolutionInfo.CentralLimitMutate);
            }
			TryAddSolution(newSol);
		}
		
		internal virtual void MutateNormal(Solution s)
		{
			if (!IsEnabled())
				return ;
			Solution newSol = CopySolution(s);
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s.getIteration());
			newSol.setSolutionInfo(info);
			if (variables.Count > 0)
			{
				int varToMutate = SelectVariableIndex();
				MutateNormalValue(newSol, s, varToMutate);
				info.SetAlgorithm(SolutionInfo.NormalMutate);
            }
			TryAddSolution(newSol);
		}
		
		internal virtual void MutateUniform(Solution s)
		{
			if (!IsEnabled())
				return ;
			Solution newSol = CopySolution(s);
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s.getIteration());
			newSol.setSolutionInfo(info);
			if (variables.Count > 0)
			{
				int varToMutate = SelectVariableIndex();
				MutateUniformValue(newSol, varToMutate);
				info.SetAlgorithm(SolutionInfo.UniformMutate);
            }
			TryAddSolution(newSol);
		}
		
		internal virtual void Mutate(Solution s)
		{
			if (!IsEnabled())
				return ;
			Solution newSol = CopySolution(s);
			SolutionInfo info = new SolutionInfo(0, definition.CurrentIteration, solutionPool.GetSolutions());
			info.AddPathIteration(s.getIteration());
			newSol.setSolutionInfo(info);
			if (variables.Count > 0)
			{
				int varToMutate = SelectVariableIndex();
				COptQuestVariable variable = definition.GetVariableAt(varToMutate);
				// Binary variables are flipped and design variables redrawn. Any other variable
				// picks a mutation by running sum: probabilities 0.2, 0.3 and 0.5 send a draw of
				// 0.6 to uniform mutation, and a draw beyond the total leaves the copied value.
				if (variable.isZeroOne())
                {
					FlipBinary(newSol, s, varToMutate);
					info.SetAlgorithm(SolutionInfo.InvertBinaryMutate);
                }
				else if (variable is COptQuestDesignVariable)
				{
					MutateDesign(newSol, varToMutate);
					info.SetAlgorithm(SolutionInfo.RandomDesignMutate);
                }
				else
				{
					double val = definition.RandomSource.NextDouble();
					double acum = searchParameters.GA_MUTATECENTRALANDLIMITSPROB;
					if (val < acum)
					{
						MutateLimitValue(newSol, s, varToMutate);
						info.SetAlgorithm(SolutionInfo.CentralLimitMutate);
                    }
					else
					{
						acum += searchParameters.GA_MUTATENORMALPROB;
						if (val < acum)
						{
							MutateNormalValue(newSol, s, varToMutate);
							info.SetAlgorithm(SolutionInfo.NormalMutate);
						}
						else
						{
							acum += searchParameters.GA_MUTATEUNIFORMPROB;
							if (val < acum)
							{
								MutateUniformValue(newSol, varToMutate);
								info.SetAlgorithm(SolutionInfo.UniformMutate);
							}
						}
                    }
                }
            }
			// Permutation mutation is applied to the same child after the variable change.
			if (problemVariables.HasPermutationVariables())
			{
				MutatePermutation(newSol, info, s);
            }
			TryAddSolution(newSol);
		}
		
		private void MutatePermutation(Solution newSol, SolutionInfo info, Solution s)
		{
			// Picks swap, move-and-insert or reverse by the same running-sum rule; a draw beyond
			// the three probabilities changes nothing.
			double val = definition.RandomSource.NextDouble();
			double acum = searchParameters.GA_MUTATE_SWAPVALUES;
			if (val < acum)
			{
				SwapValues(newSol, info, s);
				return ;
			}
			acum += searchParameters.GA_MUTATE_MOVEANDINSERT;
			if (val < acum)
			{
				MoveAndInsert(newSol, info, s);
				return ;
			}
			acum += searchParameters.GA_MUTATE_REVERSESUBSEQUENCE;
			if (val < acum)
			{
				ReverseSubsequence(newSol, info, s);
				return ;
			}
		}
		
		/// <summary>
		/// Draws two places in group g and, when the group has more than one variable, makes them
		/// differ by moving the second one down, or up when both are 0. It then orders them, turns
		/// them into variable IDs and reads their values from s. For example, two draws of 3 become
		/// 3 and 2 and are then swapped to 2 and 3.
		/// </summary>
		private void SelectPositions(Solution s, int g)
		{
			PermutationGroupReader iter = new PermutationGroupReader(definition.PermutationGroups[g]);
			firstPosition = definition.RandomSource.NextInt(0, iter.GetVariableCount() - 1);
			secondPosition = definition.RandomSource.NextInt(0, iter.GetVariableCount() - 1);
			if (firstPosition == secondPosition)
			{
				if (firstPosition != 0)
				{
					secondPosition--;
				}
				else if (firstPosition != iter.GetVariableCount() - 1)
				{
					secondPosition++;
                }
            }
			if (firstPosition > secondPosition)
			{
				int tmp = firstPosition;
				firstPosition = secondPosition;
				secondPosition = tmp;
            }
			// from positions in the group to the variables' places in the solution
			firstPosition = iter.GetVariableAt(firstPosition).getID();
			secondPosition = iter.GetVariableAt(secondPosition).getID();
			firstValue = (int) s.getVariableValue(firstPosition);
			secondValue = (int) s.getVariableValue(secondPosition);
		}
		
		private void SwapValues(Solution newSol, SolutionInfo info, Solution s)
		{
			info.SetPartialAlgorithm(SolutionInfo.GaMutateSwap);
			for (int g = 0; g < definition.PermutationGroups.Count; g++)
			{
				SelectPositions(s, g);
				// Exchanges the two chosen values, one pair per group.
				newSol.setVariableValue(firstPosition, (double) secondValue);
				newSol.setVariableValue(secondPosition, (double) firstValue);
            }
		}
		
		private void MoveAndInsert(Solution newSol, SolutionInfo info, Solution s)
		{
			info.SetPartialAlgorithm(SolutionInfo.GaMutateMove);
			for (int g = 0; g < definition.PermutationGroups.Count; g++)
			{
				SelectPositions(s, g);
				PermutationGroupReader iter = new PermutationGroupReader(definition.PermutationGroups[g]);
				// Moves secondValue to just before firstValue. The array holds the values before
				// firstValue, then secondValue and firstValue, then everything after firstValue,
				// which repeats secondValue. For example, 3,1,4,2 with firstValue 1 and
				// secondValue 2 collects 3,2,1,4,2 and writes 3,2,1,4. The array is twice the
				// group size to hold the repeat.
				double[] values = new double[iter.GetVariableCount() * 2];
				int c = 0;
				c = CollectUntilPivot(iter, s, firstValue, values, c);
				values[c++]=secondValue;
				values[c++]=firstValue;
				c = CollectAfterPivot(iter, s, firstValue, values, c);
				iter.Rewind();
				WriteDistinctValues(iter, newSol, values, 0, c - 1);
            }
		}
		
		private void ReverseSubsequence(Solution newSol, SolutionInfo info, Solution s)
		{
			info.SetPartialAlgorithm(SolutionInfo.GaMutateReverse);
			for (int g = 0; g < definition.PermutationGroups.Count; g++)
			{
				SelectPositions(s, g);
				PermutationGroupReader iter = new PermutationGroupReader(definition.PermutationGroups[g]);
				// Reverses the block from firstValue to secondValue. For example, 3,1,4,2 with
				// values 1 and 2 collects 3, then 1,4,2, then 4,2. Reversing indices 1 to 3 gives
				// 3,2,4,1,4,2, which is written as 3,2,4,1.
				double[] values = new double[iter.GetVariableCount() * 2];
				int c = 0;
				c = CollectUntilPivot(iter, s, firstValue, secondValue, values, c);
				int firstBlockIdx = c;
				c = CollectBetweenPivots(iter, s, firstValue, secondValue, values, c);
				int secondBlockIdx = c - 1;
				c = CollectAfterPivots(iter, s, firstValue, secondValue, values, c);
				ReverseRange(values, firstBlockIdx, secondBlockIdx);
				iter.Rewind();
				WriteDistinctValues(iter, newSol, values, 0, c - 1);
            }
		}
		
		private static void ReverseRange(double[] values, int begIndex, int endIndex)
		{
			// Swaps inward from both ends, both indices inclusive.
			for (; begIndex < endIndex; begIndex++, endIndex--)
			{
				double tmp = values[begIndex];
				values[begIndex] = values[endIndex];
				values[endIndex] = tmp;
            }
		}
		
		private Solution CopySolution(Solution s)
		{
			return new Solution(definition, s);
		}
		
		private int SelectVariableIndex()
		{
			return definition.RandomSource.NextInt(0, variables.Count - 1);
		}
		
		private static void FlipBinary(Solution newSol, Solution s, int varToMutate)
		{
			// Both tests read the parent, so the value the first test sets is not flipped back by
			// the second.
			if (SearchEngine.IsNear(s.getVariableValue(varToMutate), 0.0))
            {
				newSol.setVariableValue(varToMutate, 1.0);
            }
			if (SearchEngine.IsNear(s.getVariableValue(varToMutate), 1.0))
            {
				newSol.setVariableValue(varToMutate, 0.0);
            }
		}
		
		private void MutateDesign(Solution newSol, int varToMutate)
		{
			double upper = definition.GetVariableAt(varToMutate).GetUpperBound();
			double lower = definition.GetVariableAt(varToMutate).GetLowerBound();
			// The bounds are cast to int before the draw.
			double val = definition.RandomSource.NextUniformInt((int) lower, (int) upper);
			newSol.setVariableValue(varToMutate, val);
		}
		
		private void MutateUniformValue(Solution newSol, int varToMutate)
		{
			double upper = definition.GetVariableAt(varToMutate).GetUpperBound();
			double lower = definition.GetVariableAt(varToMutate).GetLowerBound();
			double val = definition.RandomSource.NextDouble();
			// Scales a draw in [0,1) onto the range, e.g. bounds 10 and 20 with a draw of 0.3 give
			// 13.
			val = val * (upper - lower) + lower;
			newSol.setVariableValue(varToMutate, val);
		}
		
		private void MutateNormalValue(Solution newSol, Solution s, int varToMutate)
		{
			double upper = definition.GetVariableAt(varToMutate).GetUpperBound();
			double lower = definition.GetVariableAt(varToMutate).GetLowerBound();
			double xt = s.getVariableValue(varToMutate);
			// The step is one hundredth of the range: bounds 0 and 50 with a Gaussian draw of 1.2
			// move the value by 0.6.
			double step = (upper - lower) / 100.0;
			double val = definition.RandomSource.NextGaussian();
			val = xt + step * val;
			newSol.setVariableValue(varToMutate, val);
		}
		
		private void MutateLimitValue(Solution newSol, Solution s, int varToMutate)
		{
			double upper = definition.GetVariableAt(varToMutate).GetUpperBound();
			double lower = definition.GetVariableAt(varToMutate).GetLowerBound();
			double random = definition.RandomSource.NextDouble();
			// A draw below GA_MUTATELIMITPROBABILITY sets the lower bound, a draw above one minus
			// it sets the upper, and anything else sets the midpoint. With 0.1 and bounds 0 and
			// 10, draws of 0.05, 0.95 and 0.5 give 0, 10 and 5.
			if (random < searchParameters.GA_MUTATELIMITPROBABILITY)
			{
				newSol.setVariableValue(varToMutate, lower);
			}
			else if (random > 1.0 - searchParameters.GA_MUTATELIMITPROBABILITY)
			{
				newSol.setVariableValue(varToMutate, upper);
			}
			else
			{
				newSol.setVariableValue(varToMutate, (upper - lower) / 2.0 + lower);
            }
			double xt = s.getVariableValue(varToMutate);
			double step = (upper - lower) / 2.0 + lower;
			double val = definition.RandomSource.NextGaussian();
			val = xt + step * val;
			newSol.setVariableValue(varToMutate, val);
		}
	}
}
