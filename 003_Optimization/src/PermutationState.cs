namespace Optimization
{
	using COptQuestPermutationGroup = com.qualavan.optquest.COptQuestPermutationGroup;

	/// <summary>
	/// This class keeps track of the values already used in a
	/// permutation group and of the votes cast for the remaining values.
	/// </summary>
	internal class PermutationState
	{
		/// <summary>
		/// the reader of this permutation group
		/// </summary>
		private PermutationGroupReader group;
		/// <summary>
		/// marks the values already used
		/// </summary>
		private bool[] used;
		/// <summary>
		/// the number of votes for each value
		/// </summary>
		private int[] votes;
		/// <summary>
		/// the lowest solution number that voted for each value
		/// </summary>
		private int[] lowestVoter;
		/// <summary>
		/// the first randomly picked position
		/// </summary>
		internal int FirstPosition;
		/// <summary>
		/// the second randomly picked position
		/// </summary>
		internal int SecondPosition;

		/// <summary>
		/// Constructs the state for a permutation group.
		/// </summary>
		/// <param name="group"> the permutation group to handle the location </param>
		internal PermutationState(COptQuestPermutationGroup group)
		{
			this.group = new PermutationGroupReader(group);
			// Values run 1..n, so with size n+1, value k indexes slot k directly and slot 0 is
			// never used.
			used = new bool[this.group.GetVariableCount() + 1];
			//Because ArrayIndexOfBounds exception was appear, when we use array[position] check method.
			//We make the array[position + 1] check method.
			for (int i = 0; i < this.group.GetVariableCount(); i++)
			{
				used[i + 1] = false;
			}
		}
		/// <summary>
		/// (Re)allocates and initializes the vote tables.
		/// </summary>
		internal virtual void InitVoteTables()
		{
			// The constructor does not allocate these tables; this must run before RecordVote,
			// ResetVoteTables or PickBestVoted.
			votes = new int[this.group.GetVariableCount() + 1];
			lowestVoter = new int[this.group.GetVariableCount() + 1];

			for (int i = 0; i < this.group.GetVariableCount(); i++)
			{
				votes[i + 1] = 0;
				// n+2 marks a value that has no voter yet; any recorded voter with a smaller
				// number replaces it.
				lowestVoter[i + 1] = this.group.GetVariableCount() + 2;
			}
		}

		/// <summary>
		/// Clears the current vote information.
		/// </summary>
		internal virtual void ResetVoteTables()
		{
			for (int i = 0; i < this.group.GetVariableCount(); i++)
			{
				votes[i + 1] = 0;
				lowestVoter[i + 1] = this.group.GetVariableCount() + 2;
			}
		}

		/// <summary>
		/// Gets whether the indicated value has been used.
		/// If the index is invalid (<1 or >setsize), the result is false.
		/// </summary>
		/// <param name="index"> the index of the element </param>
		/// <returns> whether the element has been used </returns>
		internal virtual bool IsUsed(int index)
		{
			if (index < 1)
			{
				return false;
			}
			if (index > this.group.GetVariableCount())
			{
				return false;
			}

			// Out-of-range values report false instead of throwing, so callers can cast any
			// variable value and pass it in.
			return used[index];
		}


		/// <summary>
		/// Marks the indicated value as used.
		/// If the index is invalid (<1 or >setsize), the request is ignored.
		/// </summary>
		/// <param name="index"> the index of the element </param>
		internal virtual void MarkUsed(int index)
		{
			if (index < 1)
			{
				return;
			}
			if (index > this.group.GetVariableCount())
			{
				return;
			}

			// Out-of-range values are ignored, so such a value never fills a slot, and the value
			// it should have been stays unused.
			used[index] = true;
		}

		/// <summary>
		/// Records a vote of a solution for the indicated value.
		/// </summary>
		/// <param name="index"> the index of the element </param>
		/// <param name="solNumber"> the number of the voting solution </param>
		internal virtual void RecordVote(int index, int solNumber)
		{
			if (index < 1)
			{
				return;
			}
			if (index > this.group.GetVariableCount())
			{
				return;
			}

			// Every vote counts, but lowestVoter only ever decreases, so on tied counts the
			// earliest voter decides.
			votes[index]++;
			if (solNumber < lowestVoter[index])
			{
				lowestVoter[index] = solNumber;
			}
		}

		/// <summary>
		/// Finds the value with the most votes; ties go to the value
		/// voted for by the solution with the lowest number.
		/// </summary>
		/// <returns> the value with the best vote </returns>
		internal virtual int PickBestVoted()
		{
			int bestPos = 1, maxVotes, minFrom, k;

			// Starts from value 1; when no votes are recorded at all, 1 is returned.
			maxVotes = votes[1];
			minFrom = lowestVoter[1];

			for (k = 0; k < this.group.GetVariableCount(); k++)
			{
				if (votes[k + 1] > maxVotes || (votes[k + 1] == maxVotes && lowestVoter[k + 1] < minFrom))
				{
					maxVotes = votes[k + 1];
					minFrom = lowestVoter[k + 1];
					bestPos = k + 1;
				}
			}
			return bestPos;
		}

		/// <summary>
		/// Find the first position, starting at pos and wrapping around,
		/// whose variable holds a value that has not been used. </summary>
		/// <param name="sol"> the solution whose variables are searched </param>
		/// <param name="pos"> the index in the group to begin checking </param>
		/// <returns> the index into the group of the variable holding an unused value </returns>
		internal virtual int NextUnusedPosition(Solution sol, int pos)
		{
			// At most n positions are checked, starting at pos and wrapping to 0. Example: n=4,
			// pos=2, with the values at positions 2 and 3 used, position 0 is checked next. If
			// every value is used, the starting position comes back.
			int i = 0;

			while (i < this.group.GetVariableCount())
			{
				i++;
				double variableValue = sol.getVariableValue(this.group.GetVariableAt(pos));
				if (!IsUsed((int)variableValue))
				{
					return pos;
				}
				pos++;
				if (pos >= this.group.GetVariableCount())
				{
					pos = 0;
				}
			}
			return pos;
		}

		/// <summary>
		/// Find the position following the variable holding the last value. </summary>
		/// <param name="sol"> the solution whose variables are searched </param>
		/// <param name="lastValue"> the value occurring in the group </param>
		/// <returns> the index into the group following the variable holding the selected value </returns>
		internal virtual int FindLastPosition(Solution sol, int lastValue)
		{
			// The last match wins, and the position after it is returned. With n=4 and the value
			// at position 3, the result wraps to 0; a value that is not found also gives 0.
			int pos = 0;

			for(int i = 0; i < this.group.GetVariableCount(); i++)
			{
				if((int)sol.getVariableValue(this.group.GetVariableAt(i)) == lastValue)
				{
					pos = i + 1;
				}
			}

			if (pos >= this.group.GetVariableCount())
			{
				pos = 0;
			}

			return pos;
		}


		/// <summary>
		/// Picks two different random positions.
		/// </summary>
		internal virtual void PickRandomPositions(SearchEngine def)
		{
			int pos;

			pos = def.RandomSource.NextInt(0, this.group.GetVariableCount() - 1);
			FirstPosition = pos;

			pos = def.RandomSource.NextInt(0, this.group.GetVariableCount() - 1);
			SecondPosition = pos;

			// On a collision the first position moves down one, or up one from 0, so the two
			// differ whenever n > 1. With n = 1 both stay 0.
			if (FirstPosition == SecondPosition)
			{
				if (FirstPosition != 0)
				{
					FirstPosition--;
				}
				else if (FirstPosition != this.group.GetVariableCount() - 1)
				{
					FirstPosition++;
				}
			}
		}
	}
}
