namespace com.qualavan.optquest
{
    /// <summary> A requirement value &lt;= upperBound. </summary>
    public class COptQuestUpperRequirement : COptQuestRequirement
    {
        public COptQuestUpperRequirement(string name, double upperBound) : base(name, -double.MaxValue, upperBound)
        {
        }

        internal override string TypeName()
        {
            return "Upper";
        }
    }
}
