using System;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// An objective on a statistic of a portfolio measure of the project variables
    /// (measure 1 additive, 2 rate of return, 3 payback period), computed by the engine.
    /// </summary>
    public class COptQuestPortfolioObjective : COptQuestSingleObjective
    {
        private StatisticSpec spec;

        public COptQuestPortfolioObjective(string name, int measure, int statistic, double statisticValue) : base(name)
        {
            spec = new StatisticSpec(statistic, statisticValue);
            spec.SetMeasure(measure);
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

        /// <summary> The mean of the additive measure is linear: each project weighs in with its mean observation. </summary>
        public override bool IsLinear()
        {
            return spec.GetMeasure() == 1 && spec.GetStatistic() == 1;
        }

        internal virtual double getLinearCoefficient(COptQuestVariable var)
        {
            if (IsLinear() && var is COptQuestProjectVariable)
                return ((COptQuestProjectVariable) var).GetMean();
            return 0.0;
        }

        internal override void computeValue(Solution sol)
        {
            sol.setObjectiveValue(this, engine.Evaluator.ComputeStatistic(sol, spec.GetMeasure(), spec.GetStatistic(), spec.GetStatisticValue()));
        }

        internal override string TypeName()
        {
            return "Portfolio";
        }

        internal override string ExtraXml()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Measure, Convert.ToString(spec.GetMeasure())));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Statistic, Convert.ToString(spec.GetStatistic())));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.StatisticValue, Convert.ToString(spec.GetStatisticValue(), CultureInfo.InvariantCulture)));
            return xml.ToString() + base.ExtraXml();
        }
    }
}
