using System;

namespace com.qualavan.optquest
{
    /// <summary> A linear constraint lhs &gt;= rhs. </summary>
    public class COptQuestGEConstraint : COptQuestConstraint
    {
        public COptQuestGEConstraint(double rhs) : base(rhs)
        {
        }

        public COptQuestGEConstraint(string name, double rhs) : base(name, rhs)
        {
        }

        internal override double Violation(double lhs, double rhs)
        {
            return Math.Max(0.0, rhs - lhs);
        }

        internal override string TypeName()
        {
            return "GE";
        }
    }
}
