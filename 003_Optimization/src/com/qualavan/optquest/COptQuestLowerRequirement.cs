namespace com.qualavan.optquest
{
    /// <summary> A requirement value &gt;= lowerBound. </summary>
    public class COptQuestLowerRequirement : COptQuestRequirement
    {
        public COptQuestLowerRequirement(string name, double lowerBound) : base(name, lowerBound, double.MaxValue)
        {
        }

        internal override string TypeName()
        {
            return "Lower";
        }
    }
}
