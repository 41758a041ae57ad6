using System;

namespace com.qualavan.optquest
{
    /// <summary> A linear constraint lhs = rhs. </summary>
    public class COptQuestEQConstraint : COptQuestConstraint
    {
        public COptQuestEQConstraint(string name, double rhs) : base(name, rhs)
        {
        }

        internal override double Violation(double lhs, double rhs)
        {
            return Math.Abs(lhs - rhs);
        }

        internal override string TypeName()
        {
            return "EQ";
        }
    }
}
