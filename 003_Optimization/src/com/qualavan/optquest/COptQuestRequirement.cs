using System;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A bound on a value that the evaluation of a solution yields (set by the user,
    /// or computed by the engine for string constraints and portfolio measures).
    /// </summary>
    public abstract class COptQuestRequirement
    {
        private string name = "";
        private double lowerBound = -double.MaxValue;
        private double upperBound = double.MaxValue;
        private double tolerance = 0.00001;
        private int index;
        private bool changed;
        private bool userVariables = true;
        private bool inOrRequirement;
        private double minValue = double.PositiveInfinity;
        private double maxValue = double.NegativeInfinity;
        private Statistic statistic = new Statistic();
        private ReplicationConfidence interval;

        protected COptQuestRequirement(string name, double lowerBound, double upperBound)
        {
            this.name = name;
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual double GetLowerBound()
        {
            return lowerBound;
        }

        public virtual void SetLowerBound(double lowerBound)
        {
            this.lowerBound = lowerBound;
            changed = true;
        }

        public virtual double GetUpperBound()
        {
            return upperBound;
        }

        public virtual void SetUpperBound(double upperBound)
        {
            this.upperBound = upperBound;
            changed = true;
        }

        public virtual void SetTolerance(double tolerance)
        {
            this.tolerance = tolerance;
            changed = true;
        }

        internal virtual double getTolerance()
        {
            return tolerance;
        }

        /// <summary> Is the value within the bounds, give or take the tolerance. </summary>
        internal virtual bool isFeasible(double value)
        {
            return InBounds(value, lowerBound, upperBound);
        }

        internal virtual bool isFeasible(Solution sol)
        {
            return isFeasible(sol.getRequirementValue(this));
        }

        internal virtual bool isFeasible(Solution sol, double lowerBound, double upperBound)
        {
            return InBounds(sol.getRequirementValue(this), lowerBound, upperBound);
        }

        private bool InBounds(double value, double lowerBound, double upperBound)
        {
            return value >= lowerBound - tolerance && value <= upperBound + tolerance;
        }

        /// <summary> Records a value seen, for the range of values (getValueRange). </summary>
        internal virtual void recordValue(double value)
        {
            minValue = Math.Min(minValue, value);
            maxValue = Math.Max(maxValue, value);
        }

        /// <summary> The range of the values seen so far, 1 while it is empty. </summary>
        internal virtual double getValueRange()
        {
            double range = maxValue - minValue;
            if (double.IsNaN(range) || double.IsInfinity(range) || SearchEngine.IsNear(range, 0.0))
                return 1.0;
            return range;
        }

        /// <summary> Sets the position in the engine's requirement list. </summary>
        internal virtual void setID(int index)
        {
            this.index = index;
        }

        internal virtual bool getChanged()
        {
            return changed;
        }

        internal virtual void setChanged(bool changed)
        {
            this.changed = changed;
        }

        /// <summary> True when the value is known only after the user's evaluation. </summary>
        internal virtual bool hasUserVariables()
        {
            return userVariables;
        }

        internal virtual void setUserVariables(bool userVariables)
        {
            this.userVariables = userVariables;
        }

        /// <summary> Marks the requirement as a member of an Or requirement. </summary>
        internal virtual void markInOrRequirement()
        {
            inOrRequirement = true;
        }

        internal virtual bool isInOrRequirement()
        {
            return inOrRequirement;
        }

        /// <summary> True when the requirement must hold on its own (it is no member of an Or requirement). </summary>
        internal virtual bool isStandalone()
        {
            return !isInOrRequirement();
        }

        // replications

        public virtual void SetReplicationStatistic(int statistic, double statisticValue)
        {
            if (!Statistic.IsSupportedStatistic(statistic) || !Statistic.IsValidStatisticValue(statistic, statisticValue))
                throw new COptQuestException(-15006);
            this.statistic = new Statistic(statistic, statisticValue);
        }

        public virtual int GetReplicationStatistic()
        {
            return statistic.GetStatistic();
        }

        public virtual void SetReplicationConfidence(int type, int level, double errorPercent)
        {
            interval = new ReplicationConfidence(type, level, errorPercent);
        }

        internal virtual Statistic getStatistic()
        {
            return statistic;
        }

        internal virtual ReplicationConfidence getReplicationConfidence()
        {
            return interval;
        }

        internal virtual bool hasReplicationConfidence()
        {
            return interval != null;
        }

        /// <summary> A requirement tested for confidence is replicated on the mean, unless set otherwise. </summary>
        internal virtual void defaultStatisticToMean()
        {
            if (statistic.GetStatistic() == 0)
                statistic = new Statistic(1, 0.0);
        }

        internal abstract string TypeName();

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTags.Requirement));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Type, TypeName()));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            if (lowerBound > -double.MaxValue)
                xml.Append(XmlHelper.ElementWithValue(XmlTags.LowerBound, Convert.ToString(lowerBound, CultureInfo.InvariantCulture)));
            if (upperBound < double.MaxValue)
                xml.Append(XmlHelper.ElementWithValue(XmlTags.UpperBound, Convert.ToString(upperBound, CultureInfo.InvariantCulture)));
            xml.Append(ExtraXml());
            if (statistic.GetStatistic() != 0)
            {
                xml.Append(XmlHelper.ElementWithValue(XmlTags.Statistic, Convert.ToString(statistic.GetStatistic())));
                xml.Append(XmlHelper.ElementWithValue(XmlTags.StatisticValue, Convert.ToString(statistic.GetStatisticValue(), CultureInfo.InvariantCulture)));
            }
            if (interval != null)
                xml.Append(interval.toXML());
            xml.Append(XmlHelper.CloseTag(XmlTags.Requirement));
            return xml.ToString();
        }

        internal virtual string ExtraXml()
        {
            return "";
        }
    }
}
