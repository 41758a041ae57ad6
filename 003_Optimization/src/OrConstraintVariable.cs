using System;

namespace Optimization
{
	using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
	using COptQuestOrConstraint = com.qualavan.optquest.COptQuestOrConstraint;

	/// <summary>
	/// A variable whose value selects one constraint of an OR constraint.
	/// </summary>
	internal class OrConstraintVariable : com.qualavan.optquest.COptQuestVariable
	{
		internal COptQuestOrConstraint OrConstraint;

		/// <summary>
		/// A value is valid only if it passes the base check and, unless the bounds are equal, lies
		/// exactly on a step from the lower bound. With LB 0, 2.0 is accepted, but 2.3 rounds to
		/// step 2 and fails because 2.3 != 2.0; this comparison ignores the tolerance.
		/// </summary>
		internal override bool IsValidValue(double Value, double tolerance)
		{
			if (!base.IsValidValue(Value, tolerance))
			{
				return false;
			}
			if (this.GetLowerBound() != this.GetUpperBound())
			{
				double stepSize = this.GetStepSize();
				double LB = this.GetLowerBound();

				// Calculate nearest step value of variable
				int step = (int)(0.5 + (Value - LB) / stepSize);

				if (Value != LB + step * stepSize)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the index of the first constraint of the OR constraint
		/// that the solution satisfies; if there is none, the index
		/// of the least infeasible constraint.
		/// </summary>
		/// <returns>
		///          the index of the selected constraint
		/// </returns>
		internal virtual int FindMostFeasibleConstraint(Solution sol)
		{
			// Index 0 is checked first, and the strict < keeps the earlier index on equal deltas.
			// The OR constraint must hold at least one constraint.
			int returnIndex = 0;
			double delta;

			delta = GetConstraint(0).getInfeasibilityDelta(sol);

			if (delta == 0)
			{
				return returnIndex;
			}

			for (int i = 1; i < GetOrConstraint().GetNumberOfConstraints(); i++)
			{
				double currentDelta = GetConstraint(i).getInfeasibilityDelta(sol);

				if (currentDelta == 0)
				{
					return i;
				}
				if (currentDelta < delta)
				{
					returnIndex = i;
					delta = currentDelta;
				}
			}
			return returnIndex;
		}

		internal override double Satisfy(double Value)
		{
			double newValue = Value;
			double LB = this.GetLowerBound();
			double UB = this.GetUpperBound();

			// Calculate nearest step value of variable
			if (LB < UB)
			{
				// The step size is fixed at 1, so this rounds to the nearest whole offset from LB,
				// e.g. LB 0, Value 2.6 gives 3. Values outside the bounds are then clamped.
				int step = (int)(0.5 + Value - LB);
				newValue = LB + step;
				if (Value > UB)
				{
					newValue = UB;
				}
				else if (Value < LB)
				{
					newValue = LB;
				}
			}
			return newValue;
		}

		/// <summary>
		/// Only the upper bound is set, so valid values are the indices 0..count-1 as long as the
		/// lower bound is 0.
		/// </summary>
		internal virtual void SetOrConstraint(COptQuestOrConstraint orConstraint)
		{
			this.OrConstraint = orConstraint;
			// The Upper Bound of this variable
			//  == ObjectCount - 1
			this.SetUpperBound(orConstraint.GetNumberOfConstraints() - 1);
		}
		internal virtual COptQuestOrConstraint GetOrConstraint()
		{
			return OrConstraint;
		}
		internal virtual COptQuestConstraint GetConstraint(int index)
		{
			return OrConstraint.GetConstraintAt(index);
		}
		internal virtual int GetFirstConstraintNetlipID()
		{
			return OrConstraint.GetConstraintAt(0).getNetlipID();
		}

		internal override int GetValueCount()
		{
			if (SearchEngine.IsNear(GetLowerBound(), GetUpperBound()))
			{
				return 1;
			}

			// The count is UB+1 and the lower bound is not consulted. Going through long keeps
			// UB+1 from overflowing when UB is int.MaxValue, and the result is capped at
			// int.MaxValue.
			long ln = (long)GetUpperBound() + 1;

			return (int)Math.Min(ln,int.MaxValue);
		}

		internal override int GetChoiceCount()
		{
			return GetValueCount();
		}

		public override double GetStepSize()
		{
			return 1.0;
		}

		internal override bool IsConstantCost()
		{
			return true;
		}

		internal override string GetUnits()
		{
			return "";
		}
	}
}
