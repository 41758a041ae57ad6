namespace com.qualavan.optquest
{
    /// <summary> A requirement lowerBound &lt;= value &lt;= upperBound. </summary>
    public class COptQuestDualRequirement : COptQuestRequirement
    {
        public COptQuestDualRequirement(string name, double lowerBound, double upperBound) : base(name, lowerBound, upperBound)
        {
        }

        internal override string TypeName()
        {
            return "Dual";
        }
    }
}
