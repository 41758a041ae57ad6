namespace Optimization
{
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;

	/// <summary>
	/// This subclass of OrConstraintVariable represents a variable
	/// whose values are used to select the active constraint
	/// of an OrConstraint.
	/// </summary>
	internal class OrExclusiveVariable : OrConstraintVariable
	{
		/// <summary>
		/// Hides the superclass's constructor.
		/// Instances of this class are constructed internally by OptQuest.
		/// </summary>
		internal OrExclusiveVariable() : base()
		{
		}

		/// <summary>
		/// Return the variable of the first constraint for this OR constraint.
		/// </summary>
		/// <returns> the first variable of the first constraint </returns>
		internal virtual COptQuestVariable GetFirstVariable()
		{
			// Requires the OR constraint to hold at least one constraint, and that constraint to
			// hold at least one variable.
			return OrConstraint.GetConstraintAt(0).GetVariableAt(0);
		}


		internal virtual string GetVariableName()
		{
			return DefaultVariableName();
		}
		/// <summary>
		/// return the variable type represented by this class
		/// </summary>
		/// <returns> variable type </returns>
		internal static string DefaultVariableName()
		{
			// The same name is used for every instance, and GetVariableName always returns it.
			return "OrExclusiveVariable";
		}

		/// <summary>
		/// return whether this variable is or-exclusive or not
		/// </summary>
		/// <returns> true if this variable is or-exclusive; otherwise false </returns>
		internal override bool IsOrExclusiveVariable()
		{
			// Lets callers recognise this subclass without a type test.
			return true;
		}
	}
}
