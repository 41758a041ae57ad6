using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// A variable of a linear constraint with its coefficient.
	/// </summary>
	internal class ConstraintTerm
	{
		private COptQuestVariable variable;
		private double coefficient;

		internal ConstraintTerm(COptQuestVariable variable, double coefficient)
		{
			this.variable = variable;
			this.coefficient = coefficient;
		}

		internal virtual double getCoefficient()
		{
			return coefficient;
		}

		internal virtual COptQuestVariable getVariable()
		{
			return variable;
		}
	}
}
