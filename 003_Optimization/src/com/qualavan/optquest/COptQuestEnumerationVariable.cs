using System;
using System.Collections.Generic;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A variable that takes one of a list of values. Its bounds are the smallest and largest value,
    /// and the gaps between neighbouring values are its exclusive ranges.
    /// </summary>
    public class COptQuestEnumerationVariable : COptQuestContinuousVariable
    {
        private List<double> values;

        public COptQuestEnumerationVariable(string name, double[] values) : base(name, 0, 0)
        {
            this.values = new List<double>(values);
            SetBoundsFromValues();
        }

        public virtual List<double> GetValues()
        {
            return values;
        }

        public virtual double GetValue(int index)
        {
            return values[index];
        }

        /// <summary>
        /// Sorts the values and sets the bounds and exclusive ranges from them.
        /// </summary>
        internal virtual void SetBoundsFromValues()
        {
            values.Sort();
            ClearExclusiveRanges();
            if (values.Count == 0)
            {
                return;
            }
            SetLowerBound(values[0]);
            SetUpperBound(values[values.Count - 1]);
            for (int i = 1; i < values.Count; i++)
            {
                if (!SearchEngine.IsNear(values[i - 1], values[i]))
                {
                    AddExclusiveRange(values[i - 1], values[i]);
                }
            }
        }

        internal override int GetValueCount()
        {
            return values.Count;
        }

        // the index of the value nearest to the given one
        internal virtual int IndexOfNearestValue(double value)
        {
            int best = 0;
            for (int i = 1; i < values.Count; i++)
            {
                if (Math.Abs(values[i] - value) < Math.Abs(values[best] - value))
                {
                    best = i;
                }
            }
            return best;
        }

        // the next value above the given one (the largest value if there is none)
        internal virtual double NextValueAbove(double value)
        {
            foreach (double v in values)
            {
                if (v > value + SearchEngine.Tolerance)
                {
                    return v;
                }
            }
            return GetUpperBound();
        }

        // the next value below the given one (the smallest value if there is none)
        internal virtual double NextValueBelow(double value)
        {
            for (int i = values.Count - 1; i >= 0; i--)
            {
                if (values[i] < value - SearchEngine.Tolerance)
                {
                    return values[i];
                }
            }
            return GetLowerBound();
        }

        internal override double Satisfy(double value)
        {
            return GetValue(IndexOfNearestValue(value));
        }

        internal override bool IsOnStep(double value)
        {
            return SearchEngine.IsNear(GetValue(IndexOfNearestValue(value)), value);
        }

        internal override double RoundDownToStep(double value)
        {
            return IsOnStep(value) ? value : NextValueBelow(value);
        }

        internal override double RoundUpToStep(double value)
        {
            return IsOnStep(value) ? value : NextValueAbove(value);
        }

        internal override bool isEnumerable()
        {
            return true;
        }

        internal override bool isCategorical()
        {
            return true;
        }

        internal override string XmlBody()
        {
            return XmlHelper.ElementWithValue(XmlTags.EnumerationValues, string.Join(" ", values.ConvertAll(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
        }
    }
}
