using System;

namespace com.qualavan.optquest
{
    /// <summary> A linear constraint lhs &lt;= rhs. </summary>
    public class COptQuestLEConstraint : COptQuestConstraint
    {
        public COptQuestLEConstraint()
        {
        }

        public COptQuestLEConstraint(double rhs) : base(rhs)
        {
        }

        public COptQuestLEConstraint(string name, double rhs) : base(name, rhs)
        {
        }

        internal override double Violation(double lhs, double rhs)
        {
            return Math.Max(0.0, lhs - rhs);
        }

        internal override string TypeName()
        {
            return "LE";
        }
    }
}
