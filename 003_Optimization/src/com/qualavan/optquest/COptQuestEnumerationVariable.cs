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
            amd();
        }

        public virtual List<double> GetValues()
        {
            return values;
        }

        public virtual double GetValue(int index)
        {
            return values[index];
        }

        internal double amf(int index)
        {
            return GetValue(index);
        }

        /// <summary>
        /// Sorts the values and sets the bounds and exclusive ranges from them.
        /// </summary>
        internal virtual void amd()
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

        internal override int NumberOfBits()
        {
            return values.Count;
        }

        // the index of the value nearest to the given one
        internal virtual int ami(double value)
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
        internal virtual double amg(double value)
        {
            foreach (double v in values)
            {
                if (v > value + 0.00001)
                {
                    return v;
                }
            }
            return GetUpperBound();
        }

        // the next value below the given one (the smallest value if there is none)
        internal virtual double amh(double value)
        {
            for (int i = values.Count - 1; i >= 0; i--)
            {
                if (values[i] < value - 0.00001)
                {
                    return values[i];
                }
            }
            return GetLowerBound();
        }

        internal override double Satisfy(double value)
        {
            return amf(ami(value));
        }

        internal override bool alz(double value)
        {
            return SearchEngine.IsNear(amf(ami(value)), value);
        }

        internal override double aly(double value)
        {
            return alz(value) ? value : amh(value);
        }

        internal override double alx(double value)
        {
            return alz(value) ? value : amg(value);
        }

        internal override bool amb()
        {
            return true;
        }

        internal override bool auv()
        {
            return true;
        }

        internal override string XmlBody()
        {
            return XmlHelper.ElementWithValue(XmlTags.EnumerationValues, string.Join(" ", values.ConvertAll(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
        }
    }
}
