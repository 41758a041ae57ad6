namespace Optimization
{
	using COptQuestPermutationGroup = com.qualavan.optquest.COptQuestPermutationGroup;
	using COptQuestPermutationVariable = com.qualavan.optquest.COptQuestPermutationVariable;

	/// <summary>
	/// This class is used to locate the permutation variables within a permutation group.
	/// </summary>
	internal class PermutationGroupReader
	{
		/// <summary>
		/// The permutation group whose variables are located.
		/// </summary>
		private readonly COptQuestPermutationGroup group;
		/// <summary>
		/// This variable holds the current position in the permutation group.
		/// </summary>
		private int position = -1;

		/// <summary>
		/// Constructs a location mechanism for finding
		/// permutation variables in the permutation group.
		/// </summary>
		/// <param name="group"> the group whose variables are located </param>
		internal PermutationGroupReader(COptQuestPermutationGroup group)
		{
			// Only a reference is held, so the size is read from the group on every call.
			this.group = group;
		}

		/// <summary>
		/// Gets the number of variables in the permutation group.
		/// </summary>
		/// <returns> the number of elements in the permutation </returns>
		internal virtual int GetVariableCount()
		{
			return group.GetNumberOfVariables();
		}
		/// <summary>
		/// Resets the iteration scheme.  This should be called
		/// before using the iterator methods.
		/// </summary>
		internal virtual void Rewind()
		{
			// -1 means before the first variable, because Next increments before reading.
			position = -1;
		}
		/// <summary>
		/// Tests to see if there is another variable in the group
		/// to iterate over.
		/// </summary>
		internal virtual bool HasNext()
		{
			// True while position+1 is still a valid index; an empty group reports false at once.
			if (position < group.GetNumberOfVariables() - 1)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Iterates over the variables in the group in order.
		/// </summary>
		internal virtual COptQuestPermutationVariable Next()
		{
			// Past the end this returns null and leaves position unchanged.
			COptQuestPermutationVariable variable = null;
			if (position < group.GetNumberOfVariables() - 1)
			{
				position++;
				variable = group.getVariableAt(position);
			}
			return variable;
		}
		/// <summary>
		/// Gets the variable at the specified position in the group {@code 0..permuteCount-1}.
		/// </summary>
		/// <param name="index"> the integer position in the group </param>
		/// <returns> the variable at the specified position </returns>
		internal virtual COptQuestPermutationVariable GetVariableAt(int index)
		{
			// The index is a 0-based position, while the values held by the variables are 1..n; no
			// bounds check is made here.
			return group.getVariableAt(index);
		}
	}
}
