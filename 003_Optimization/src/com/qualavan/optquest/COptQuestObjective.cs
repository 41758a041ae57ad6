using System;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// What the optimization minimizes or maximizes. Minimizes unless told otherwise.
    /// </summary>
    public abstract class COptQuestObjective
    {
        private string name = "";
        private bool minimize = true;
        private bool changed;
        internal SearchEngine engine;
        private Statistic statistic = new Statistic();
        private ReplicationConfidence interval;

        protected COptQuestObjective(string name)
        {
            this.name = name;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual void SetName(string name)
        {
            this.name = name;
        }

        public virtual void SetMaximize()
        {
            minimize = false;
        }

        public virtual void SetMinimize()
        {
            minimize = true;
        }

        public virtual bool IsMaximize()
        {
            return !minimize;
        }

        public virtual bool IsMinimize()
        {
            return minimize;
        }

        /// <summary> True if the objective is a linear function of the decision variables. </summary>
        public virtual bool IsLinear()
        {
            return false;
        }

        internal virtual bool getChanged()
        {
            return changed;
        }

        internal virtual void setChanged(bool changed)
        {
            this.changed = changed;
        }

        /// <summary> Attaches the objective to the engine of the optimization it is added to. </summary>
        internal virtual void setEngine(SearchEngine engine)
        {
            this.engine = engine;
        }

        /// <summary> Readies the objective when the optimization starts (all variables are known then). </summary>
        internal virtual void prepareForRun(SearchEngine engine)
        {
            setEngine(engine);
        }

        /// <summary> Computes the objective value of an evaluated solution, where the engine can; the user sets the others. </summary>
        internal virtual void computeValue(Solution sol)
        {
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

        /// <summary> An objective tested for confidence is replicated on the mean, unless set otherwise. </summary>
        internal virtual void defaultStatisticToMean()
        {
            if (statistic.GetStatistic() == 0)
                statistic = new Statistic(1, 0.0);
        }

        internal abstract string TypeName();

        /// <summary> The elements particular to the kind of objective. </summary>
        internal virtual string ExtraXml()
        {
            return "";
        }

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTags.Objective));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Type, TypeName()));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.ObjectiveDirection, minimize ? "Minimize" : "Maximize"));
            xml.Append(ExtraXml());
            if (statistic.GetStatistic() != 0)
            {
                xml.Append(XmlHelper.ElementWithValue(XmlTags.Statistic, Convert.ToString(statistic.GetStatistic())));
                xml.Append(XmlHelper.ElementWithValue(XmlTags.StatisticValue, Convert.ToString(statistic.GetStatisticValue(), CultureInfo.InvariantCulture)));
            }
            if (interval != null)
                xml.Append(interval.toXML());
            xml.Append(XmlHelper.CloseTag(XmlTags.Objective));
            return xml.ToString();
        }
    }
}
