using System.Collections.Generic;

namespace Optimization
{
	using COptQuestPermutationGroup = com.qualavan.optquest.COptQuestPermutationGroup;
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

	/// <summary>
	/// This class contains a number of convenient methods for manipulating permutation variables.
	/// These methods are used by the mutation and crossover operators on the
	/// permutation variables. These methods provided an interface that allow the information in
	/// a solution to determine a neighborhood move.
	/// </summary>
	internal sealed class SolutionOperators
	{
		/// <summary>
		/// This method randomly instantiates the solution variables of the permutation groups of the solution.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           The permutation groups of the solution will be instantiated. The current assignment of the
		///           solution variables will be erased. </param>
		internal static void AssignRandomValues(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;
			SeededPermutation scrambler;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				// Each call advances the shared PermutationSeed, so successive scramblers differ,
				// while a run that starts from the same seed repeats.
				scrambler = new SeededPermutation((def.PermutationSeed++) * 266732);
				// Draws cover 1..n once each, so every group receives a valid permutation.
				scrambler.InitRandom(1, group.GetVariableCount());
				group.Rewind();

				while (group.HasNext())
				{
					sol.setVariableValue(group.Next(), scrambler.DrawRandom());
				}
			}
		}

		/// <summary>
		/// This method instantiates the permutation groups of a solution to the
		/// no-op permutation, which is the identity permutation.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           the solution to be instantiated </param>
		internal static void AssignAscending(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				group.Rewind();
				// Position k receives the value k+1.
				int j = 1;
				while (group.HasNext())
				{
					sol.setVariableValue(group.Next(), j++);
				}
			}
		}

		/// <summary>
		/// This method instantiates the permutation
		/// variables in each permutation group of the solution
		/// in the reverse order: Nth, N-1th,..., 2nd, 1st.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           the solution to be instantiated </param>
		internal static void AssignDescending(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;
			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				group.Rewind();
				// Position 0 receives n, counting down to 1 at the last position.
				int k = group.GetVariableCount();

				while (group.HasNext())
				{
					sol.setVariableValue(group.Next(), k--);
				}
			}
		}

		/// <summary>
		/// This method instantiates all permutation variables of the solution to alternately produce
		/// [1, n, 2, n-1, 3, n-2, ...].
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           the solution to be instantiated </param>
		internal static void AssignZigzag(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;
			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				group.Rewind();
				int j = 1;
				int k = group.GetVariableCount();
				// Alternates between the low and high ends; for n=5 this gives 1,5,2,4,3.
				bool sw = true;
				double value;

				while (group.HasNext())
				{
					if (sw)
					{
						value = j;
						j++;
					}
					else
					{
						value = k;
						k--;
					}
					sw = !sw;
					sol.setVariableValue(group.Next(), value);
				}
			}
		}

		/// <summary>
		/// This method randomly selects two permutation variables of each permutation group of the input solution, and then the two variables are swapped.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           This must be a solution with permutation variables that
		///           form valid permutation(s).
		///           The permutation groups of the solution will be changed. </param>
		internal static void MutatePermutation(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationState positions;
			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				positions = new PermutationState(def.PermutationGroups[i]);
				// Positions are 0-based; in a one-variable group both are 0 and the swap leaves
				// sol unchanged.
				positions.PickRandomPositions(def);
				swapTwoPositions(def, def.PermutationGroups[i], sol, positions.FirstPosition, positions.SecondPosition);
			}
		}

		/// <summary>
		/// Private method.
		/// Performs a swap on a permutation group of a solution.
		/// Note that the parameter sol is mutated.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="group"> </param>
		/// <param name="sol"> </param>
		/// <param name="pos1"> </param>
		/// <param name="pos2"> </param>
		private static void swapTwoPositions(SearchEngine def, COptQuestPermutationGroup group, Solution sol, int pos1, int pos2)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader reader = new PermutationGroupReader(group);
			double solValue1;
			double solValue2;

			// Both values are read before either is written, so neither is lost.
			solValue1 = sol.getVariableValue(reader.GetVariableAt(pos1));
			solValue2 = sol.getVariableValue(reader.GetVariableAt(pos2));
			sol.setVariableValue(reader.GetVariableAt(pos1), solValue2);
			sol.setVariableValue(reader.GetVariableAt(pos2), solValue1);
		}

		/// <summary>
		/// This method randomly selects two positions in each permutation group of the input solution,
		/// and then reverses the order of the solution values between these positions.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           The permutation groups of the solution will be changed. </param>
		internal static void ReversePermutation(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationState positions;
			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				positions = new PermutationState(def.PermutationGroups[i]);
				positions.PickRandomPositions(def);
				symmetricSwap(def, def.PermutationGroups[i], sol, positions.FirstPosition, positions.SecondPosition);
			}
		}

		/// <summary>
		/// Private method.
		/// Performs a symmetric swap on a permutation group of a solution.
		/// Note that the parameter sol is mutated.
		/// Symmetric swap means that variables are swapped started
		/// from its boundary.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="group"> </param>
		/// <param name="sol"> </param>
		/// <param name="pos1"> </param>
		/// <param name="pos2"> </param>
		private static void symmetricSwap(SearchEngine def, COptQuestPermutationGroup group, Solution sol, int pos1, int pos2)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			int temp;
			// Ordering the pair lets the loop run inward from both ends; positions 1..4 swap (1,4)
			// and then (2,3).
			if (pos2 < pos1)
			{
				temp = pos1;
				pos1 = pos2;
				pos2 = temp;
			}

			while (pos1 < pos2)
			{
				swapTwoPositions(def, group, sol, pos1, pos2);
				pos1++;
				pos2--;
			}
		}

		/// <summary>
		/// This method randomly selects two positions in each permutation group of the input solution,
		/// and then scrambles the solution values between these positions.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol">
		///           The permutation groups of the solution will be changed. </param>
		internal static void ShufflePermutation(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationState positions;
			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				positions = new PermutationState(def.PermutationGroups[i]);
				positions.PickRandomPositions(def);
				scramblePositions(def, def.PermutationGroups[i], sol, positions.FirstPosition, positions.SecondPosition);
			}
		}

		/// <summary>
		/// Private method.
		/// Scrambles the solution values of a permutation group of a solution
		/// within the range of positions [pos1, pos2].
		/// Note that the parameter sol is mutated.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="group"> </param>
		/// <param name="sol"> </param>
		/// <param name="pos1"> the lower boundary of positions to be scrambled. </param>
		/// <param name="pos2"> the upper boundary of positions to be scrambled. </param>
		private static void scramblePositions(SearchEngine def, COptQuestPermutationGroup group, Solution sol, int pos1, int pos2)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			// The pair is ordered so that InitRandom receives a non-empty range.
			if (pos2 < pos1)
			{
				int temp = pos1;
				pos1 = pos2;
				pos2 = temp;
			}
			// Advances the shared seed counter, as AssignRandomValues does.
			SeededPermutation scrambler = new SeededPermutation((def.PermutationSeed++) * 266732); // Random Values
			scrambler.InitRandom(pos1, pos2);

			// scramble the positions. If the range of position is the length of a tour,
			// it makes some perturbation to a tour.
			while (pos1 <= pos2)
			{
				// Each position is swapped with a distinct position drawn from the original [pos1,
				// pos2]. Every swap stays inside the range, so values outside it are untouched and
				// the group remains a permutation.
				swapTwoPositions(def, group, sol, pos1, scrambler.DrawRandom());
				pos1++;
			}
		}

		/// <summary>
		/// This method sets the permutation variables of solution sol equal to
		/// those of the input solutions sol1 and sol2 according as probability factors prob1 and prob2.
		/// If bLeftToRight is 'true', then left-to-right cross-over operation is performed.
		/// Otherwise the search continues after the position of the last chosen value.
		/// If bPosition is 'true', the value at the earlier position is preferred.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol"> </param>
		/// <param name="sol1"> </param>
		/// <param name="sol2"> </param>
		/// <param name="prob1"> </param>
		/// <param name="prob2"> </param>
		/// <param name="bLeftToRight"> </param>
		/// <param name="bPosition"> </param>
		internal static void CrossoverPermutations(SearchEngine def, Solution sol, Solution sol1, Solution sol2, double prob1, double prob2, bool bLeftToRight, bool bPosition)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;
			int pos1, pos2, pos;
			double value;
			PermutationState posConverter;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				pos1 = 0;
				pos2 = 0;
				value = 0;
				posConverter = new PermutationState(def.PermutationGroups[i]);
				// Fills positions 0..n-1 of sol in order, taking each value from a scan of the
				// parents.
				for (pos = 0; pos < group.GetVariableCount(); pos++)
				{
					if (bLeftToRight)
					{
						pos1 = 0;
						pos2 = 0;
					}
					else
					{
						// In this mode each parent is scanned from just after the last chosen
						// value. On the first pass the value 0 is not found, so the scan starts at
						// position 0.
						pos1 = posConverter.FindLastPosition(sol1, (int) value);
						pos2 = posConverter.FindLastPosition(sol2, (int) value);
					}
					 // Skips to the first position whose value is still unused, wrapping around
					 // the end.
					 pos1 = posConverter.NextUnusedPosition(sol1, pos1);
					 pos2 = posConverter.NextUnusedPosition(sol2, pos2);
					double variable1 = sol1.getVariableValue(group.GetVariableAt(pos1));
					double variable2 = sol2.getVariableValue(group.GetVariableAt(pos2));

					// With bPosition, the value found at the earlier position in its parent wins;
					// when the positions are equal, a weighted random vote decides.
					if (bPosition)
					{
						if (SearchEngine.IsNear(variable1, variable2))
						{
							//Select timestamp that are identical at both positions
							value = variable1;
						}
						else if (pos1 < pos2)
						{
							value = variable1; //Select timestamp from L->R
						}
						else if (pos2 < pos1)
						{
							value = variable2; //Select timestamp from L->R
						}
						else
						{
							value = getVote(def, variable1, prob1, variable2, prob2);
						}
					}
					else
					{
						value = getVote(def, variable1, prob1,variable2, prob2);
					}

					sol.setVariableValue(group.GetVariableAt(pos), value);

					// Marking the value keeps later picks from repeating it, provided both parents
					// are valid permutations.
					posConverter.MarkUsed((int) value);
				}
			}
		}

		/// <summary>
		/// This method sets the permutation variables of solution sol using
		/// voting by merit among the reference set solutions.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="refSetSolutions"> </param>
		/// <param name="sol"> </param>
		internal static void BuildFromReferenceSet(SearchEngine def, IList<Solution> refSetSolutions, Solution sol)
		{
			// A null list leaves sol unchanged.
			if (refSetSolutions == null)
			{
				return;
			}
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return;
			}
			PermutationGroupReader group;
			int p;
			double lastValue;

			for (int g = 0; g < def.PermutationGroups.Count; g++)
			{
				COptQuestPermutationGroup permutationGroup = def.PermutationGroups[g];
				group = new PermutationGroupReader(permutationGroup);
				p = 0;
				PermutationState posConverter = new PermutationState(permutationGroup);
				// Tables are allocated once per group and cleared before each position.
				posConverter.InitVoteTables();

				Solution currentSol;
				for (; p < group.GetVariableCount(); p++)
				{
					posConverter.ResetVoteTables();

					for (int i = 0; i < refSetSolutions.Count; i++)
					{
						currentSol = refSetSolutions[i];
						// The first index of 'group' to be checked. That is, the first index
						//that has not encountered yet in the current solution
						int index = posConverter.NextUnusedPosition(currentSol, 0);

						// The timestamp of 'group' value at current index of the current solution.
						double timestamp = currentSol.getVariableValue(group.GetVariableAt(index));
						// Each reference solution votes for its first still-unused value scanned
						// from position 0. The voter number is its list index, so on tied counts
						// the lower index wins.
						posConverter.RecordVote((int)timestamp, i);
					}

					lastValue = posConverter.PickBestVoted();
					sol.setVariableValue(group.GetVariableAt(p), lastValue);
					posConverter.MarkUsed((int) lastValue);
				}
			}
		}

		private static double getVote(SearchEngine def, double vote1, double prob1, double vote2, double prob2)
		{
			double[] probList = new double[2];
			probList[0] = prob1;
			probList[1] = prob2;
			// Index 0 selects vote1; prob1 and prob2 weight the choice between the two parents'
			// values.
			if (def.RandomSource.NextProportionalIndex(probList, 2) == 0)
			{
				return vote1;
			}
			return vote2;
		}

		/// <summary>
		/// This method checks whether the input solution has valid permutation groups.
		/// </summary>
		/// <param name="def"> </param>
		/// <param name="sol"> </param>
		/// <returns>
		///          'true' if every permutation group of the solution sol represents
		///           a valid permutation, or there is no permutation variable in the
		///           solution sol. Otherwise, 'false' will be returend. </returns>
		internal static bool IsFeasiblePermutation(SearchEngine def, Solution sol)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return true;
			}
			PermutationGroupReader group;
			PermutationState posConverter;
			int j;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				group = new PermutationGroupReader(def.PermutationGroups[i]);
				posConverter = new PermutationState(def.PermutationGroups[i]);
				group.Rewind();
				while (group.HasNext())
				{
					COptQuestVariable var = group.Next();
					// A duplicate marks the same slot twice and an out-of-range value is ignored,
					// so either one leaves some value in 1..n unused and the check below fails.
					posConverter.MarkUsed((int)sol.getVariableValue(var));
				}
				j = 0;
				while (j < group.GetVariableCount())
				{
					j++;
					if (!posConverter.IsUsed(j))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// This method returns the product of the factorials of the sizes of all permutation groups.
		/// The computation stops as soon as the product exceeds the iteration limit.
		/// </summary>
		/// <param name="def"> </param>
		/// <returns> </returns>
		internal static int CappedPermutationCount(SearchEngine def)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return 0;
			}
			// Multiplication stops once the product exceeds the iteration limit, so it never grows
			// far past it. Groups of 3 and 4 with a limit of 100 go 1,2,6,6,12,36,144 and return
			// 144.
			int totalCount = 1;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				PermutationGroupReader group = new PermutationGroupReader(def.PermutationGroups[i]);
				for (int j = 1; j <= group.GetVariableCount(); j++)
				{
					totalCount = totalCount * j;
					if (totalCount > def.GetIterationLimit())
					{
						return totalCount;
					}
				}
			}
			return totalCount;
		}

		/// <summary>
		/// This method returns the product of the sizes of all permutation groups.
		/// </summary>
		/// <param name="def"> </param>
		/// <returns> </returns>
		internal static int PermutationCount(SearchEngine def)
		{
			if (!def.VariableGroups.HasPermutationVariables())
			{
				return 0;
			}
			int totalCount = 1;

			for (int i = 0; i < def.PermutationGroups.Count; i++)
			{
				PermutationGroupReader group = new PermutationGroupReader(def.PermutationGroups[i]);
				// This is a product of sizes, not factorials; groups of 3 and 4 give 12.
				totalCount *= group.GetVariableCount();
			}
			return totalCount;
		}
	}
}
