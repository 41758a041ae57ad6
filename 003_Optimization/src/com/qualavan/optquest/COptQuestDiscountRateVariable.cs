namespace com.qualavan.optquest
{
    /// <summary>
    /// The rate that discounts the period observations of the project variables: one rate,
    /// or a rate per period and sample given as period observations.
    /// </summary>
    public class COptQuestDiscountRateVariable : COptQuestProjectVariable
    {
        public COptQuestDiscountRateVariable(string name, double rate) : base(name, rate, rate)
        {
        }

        public virtual double GetCurrentValue()
        {
            return GetLowerBound();
        }

        // one rate for all periods and samples
        internal virtual bool IsSingleRate()
        {
            return GetNumberOfPeriods() == 0;
        }

        // nothing to discount
        internal virtual bool IsZeroRate()
        {
            return IsSingleRate() && Optimization.SearchEngine.IsNear(GetCurrentValue(), 0);
        }

        internal virtual double RateAt(int period, int index)
        {
            if (IsSingleRate())
            {
                return GetCurrentValue();
            }
            double[] rates = GetPeriodObservations(period);
            return rates == null ? 0 : rates[index];
        }
    }
}
