using System;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// One objective value per solution. Inside a weighted multi-objective it also carries
    /// its weight, and either a goal or the range [GetRangeLowerBound, GetRangeUpperBound] its value is scaled by.
    /// </summary>
    public abstract class COptQuestSingleObjective : COptQuestObjective
    {
        internal bool weighted;
        internal double weight = 1.0;
        internal double? goal;
        internal bool scaled;
        private double minObjective = double.NegativeInfinity;
        private double maxObjective = double.PositiveInfinity;

        protected COptQuestSingleObjective(string name) : base(name)
        {
        }

        /// <summary> The lower end of the objective's range. </summary>
        internal virtual double GetRangeLowerBound()
        {
            return minObjective;
        }

        /// <summary> The upper end of the objective's range. </summary>
        internal virtual double GetRangeUpperBound()
        {
            return maxObjective;
        }

        internal virtual void SetRange(double minObjective, double maxObjective)
        {
            this.minObjective = minObjective;
            this.maxObjective = maxObjective;
            scaled = true;
        }

        /// <summary>
        /// The term this objective adds to a weighted multi-objective: the weight times the value,
        /// scaled to [0, 1] over its range if one was given, or times its shortfall from the goal;
        /// counted against the multi-objective's direction when it points the other way.
        /// </summary>
        internal virtual double WeightedTerm(double value, bool multiMinimize)
        {
            if (goal.HasValue)
            {
                double shortfall = IsMaximize() ? Math.Max(0.0, goal.Value - value) : Math.Max(0.0, value - goal.Value);
                return weight * (multiMinimize ? shortfall : -shortfall);
            }
            if (scaled && !SearchEngine.IsNear(maxObjective, minObjective))
                value = (value - minObjective) / (maxObjective - minObjective);
            return weight * (IsMinimize() == multiMinimize ? value : -value);
        }

        /// <summary> The weight, goal and range, when the objective is part of a weighted multi-objective. </summary>
        internal override string ExtraXml()
        {
            if (!weighted)
                return "";
            StringBuilder xml = new StringBuilder();
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Coefficient, Convert.ToString(weight, CultureInfo.InvariantCulture)));
            if (goal.HasValue)
                xml.Append(XmlHelper.ElementWithValue("Goal", Convert.ToString(goal.Value, CultureInfo.InvariantCulture)));
            if (scaled)
            {
                xml.Append(XmlHelper.ElementWithValue(XmlTags.LowerBound, Convert.ToString(minObjective, CultureInfo.InvariantCulture)));
                xml.Append(XmlHelper.ElementWithValue(XmlTags.UpperBound, Convert.ToString(maxObjective, CultureInfo.InvariantCulture)));
            }
            return xml.ToString();
        }
    }
}
