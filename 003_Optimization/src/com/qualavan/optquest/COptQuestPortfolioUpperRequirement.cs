namespace com.qualavan.optquest
{
    /// <summary> A portfolio requirement statistic &lt;= upperBound. </summary>
    public class COptQuestPortfolioUpperRequirement : COptQuestPortfolioRequirement
    {
        public COptQuestPortfolioUpperRequirement(string name, int measure, int statistic, double statisticValue, double upperBound) : base(name, measure, statistic, statisticValue, -double.MaxValue, upperBound)
        {
        }

        internal override string TypeName()
        {
            return "PortfolioUpper";
        }
    }
}
