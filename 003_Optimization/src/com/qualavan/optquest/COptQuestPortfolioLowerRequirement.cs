namespace com.qualavan.optquest
{
    /// <summary> A portfolio requirement statistic &gt;= lowerBound. </summary>
    public class COptQuestPortfolioLowerRequirement : COptQuestPortfolioRequirement
    {
        public COptQuestPortfolioLowerRequirement(string name, int measure, int statistic, double statisticValue, double lowerBound) : base(name, measure, statistic, statisticValue, lowerBound, double.MaxValue)
        {
        }

        internal override string TypeName()
        {
            return "PortfolioLower";
        }
    }
}
