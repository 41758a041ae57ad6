using System;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A requirement on a statistic of a portfolio measure, computed by the engine
    /// from the project variables (measure 1 additive, 2 rate of return, 3 payback period).
    /// </summary>
    public abstract class COptQuestPortfolioRequirement : COptQuestRequirement
    {
        private StatisticSpec spec;

        protected COptQuestPortfolioRequirement(string name, int measure, int statistic, double statisticValue, double lowerBound, double upperBound) : base(name, lowerBound, upperBound)
        {
            spec = new StatisticSpec(statistic, statisticValue);
            spec.SetMeasure(measure);
            setUserVariables(false);
        }

        public virtual int GetPortfolioMeasure()
        {
            return spec.GetMeasure();
        }

        public virtual int GetPortfolioStatistic()
        {
            return spec.GetStatistic();
        }

        public virtual double GetPortfolioStatisticValue()
        {
            return spec.GetStatisticValue();
        }

        internal override string ExtraXml()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Measure, Convert.ToString(spec.GetMeasure())));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Statistic, Convert.ToString(spec.GetStatistic())));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.StatisticValue, Convert.ToString(spec.GetStatisticValue(), CultureInfo.InvariantCulture)));
            return xml.ToString();
        }
    }
}
