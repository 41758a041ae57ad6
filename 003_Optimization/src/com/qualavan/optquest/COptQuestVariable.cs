using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A decision variable. The engine keeps two pairs of bounds: the range the user set (GetRangeLowerBound/GetRangeUpperBound)
    /// and the working bounds (GetLowerBound/GetUpperBound) that the region reduction may tighten.
    /// </summary>
    public class COptQuestVariable
    {
        private string name = "";
        private double lowerBound;
        private double upperBound;
        private double rangeLowerBound;
        private double rangeUpperBound;
        private double suggestedValue;
        private int id = -1;
        private int netlipId;
        private int choiceCount;
        private bool changed;
        private bool inConstraint;
        private List<double[]> exclusiveRanges = new List<double[]>();

        internal COptQuestVariable()
        {
        }

        internal COptQuestVariable(string name, double lowerBound, double upperBound)
        {
            this.name = name;
            this.lowerBound = rangeLowerBound = suggestedValue = lowerBound;
            this.upperBound = rangeUpperBound = upperBound;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual double GetLowerBound()
        {
            return lowerBound;
        }

        public virtual double GetUpperBound()
        {
            return upperBound;
        }

        public virtual void SetLowerBound(double value)
        {
            lowerBound = rangeLowerBound = value;
            changed = true;
        }

        public virtual void SetUpperBound(double value)
        {
            upperBound = rangeUpperBound = value;
            changed = true;
        }

        public virtual double GetStepSize()
        {
            return 0;
        }

        /// <summary>
        /// Excludes the open interval (lower, upper) from the values the variable may take.
        /// </summary>
        public virtual void AddExclusiveRange(double lower, double upper)
        {
            exclusiveRanges.Add(new double[] { lower, upper });
            changed = true;
        }

        public virtual int GetNumberOfExclusiveRanges()
        {
            return exclusiveRanges.Count;
        }

        public virtual double GetExclusiveLowerBoundAt(int index)
        {
            return exclusiveRanges[index][0];
        }

        public virtual double GetExclusiveUpperBoundAt(int index)
        {
            return exclusiveRanges[index][1];
        }

        internal void ClearExclusiveRanges()
        {
            exclusiveRanges.Clear();
        }

        public virtual double GetSuggestedValue()
        {
            return suggestedValue;
        }

        // the index of the variable's values in a Solution
        internal virtual int getID()
        {
            return id;
        }

        internal virtual void setID(int value)
        {
            id = value;
        }

        // the column of the variable in the netlip (LP) model, numbered from 1
        internal virtual int getNetlipID()
        {
            return netlipId;
        }

        internal virtual void setNetlipID(int value)
        {
            netlipId = value;
        }

        public virtual int GetIndex()
        {
            return getNetlipID();
        }

        // the range bounds, as set by the user, before any region reduction
        internal virtual double GetRangeLowerBound()
        {
            return rangeLowerBound;
        }

        internal virtual double GetRangeUpperBound()
        {
            return rangeUpperBound;
        }

        // the working bounds set by the region reduction
        internal virtual void SetWorkingLowerBound(double value)
        {
            lowerBound = value;
        }

        internal virtual void SetWorkingUpperBound(double value)
        {
            upperBound = value;
        }

        /// <summary>
        /// Resets the variable before a run: the working bounds go back to the range bounds.
        /// </summary>
        internal virtual void Reset()
        {
            lowerBound = rangeLowerBound;
            upperBound = rangeUpperBound;
            inConstraint = false;
        }

        internal virtual double getVarRange()
        {
            return GetUpperBound() - GetLowerBound();
        }

        internal virtual double GetDOELowerBound()
        {
            return GetLowerBound();
        }

        internal virtual double GetDOEUpperBound()
        {
            return GetUpperBound();
        }

        internal virtual bool getChanged()
        {
            return changed;
        }

        internal virtual void setChanged(bool value)
        {
            changed = value;
        }

        internal virtual void setInConstraint(bool value)
        {
            inConstraint = value;
        }

        internal virtual bool isInConstraint()
        {
            return inConstraint;
        }

        // the number of choices the search considers for the variable (set by SearchEngine.SetChoiceCount)
        internal virtual int GetChoiceCount()
        {
            return choiceCount;
        }

        internal virtual void SetChoiceCount(int value)
        {
            choiceCount = value;
        }

        internal virtual void SetSuggestedValue(Solution suggested)
        {
            suggestedValue = suggested.getVariableValue(this);
        }

        /// <summary>
        /// Number of values the variable can take (int.MaxValue when it has a continuous range).
        /// </summary>
        internal virtual int GetValueCount()
        {
            if (SearchEngine.IsNear(GetLowerBound(), GetUpperBound()))
            {
                return 1;
            }
            if (GetStepSize() <= 0)
            {
                return int.MaxValue;
            }
            return (int)Math.Min(int.MaxValue, 1 + (long)(0.5 + getVarRange() / GetStepSize()));
        }

        /// <summary>
        /// Within the bounds (with tolerance), outside the exclusive ranges and on a step.
        /// </summary>
        internal virtual bool IsValidValue(double value, double tolerance)
        {
            if (value < GetLowerBound() - tolerance || value > GetUpperBound() + tolerance)
            {
                return false;
            }
            foreach (double[] range in exclusiveRanges)
            {
                if (value > range[0] + tolerance && value < range[1] - tolerance)
                {
                    return false;
                }
            }
            return IsOnStep(value, tolerance);
        }

        /// <summary>
        /// The nearest value on a step (the value itself for a continuous variable).
        /// </summary>
        internal virtual double Satisfy(double value)
        {
            double step = GetStepSize();
            if (step <= 0)
            {
                return value;
            }
            return OnStep(Math.Floor(0.5 + (value - GetLowerBound()) / step));
        }

        // the value the given number of steps above the lower bound, kept within the bounds
        private double OnStep(double steps)
        {
            double maxSteps = Math.Floor(0.00001 + getVarRange() / GetStepSize());
            return GetLowerBound() + Math.Max(0, Math.Min(maxSteps, steps)) * GetStepSize();
        }

        internal virtual bool IsOnStep(double value)
        {
            return IsOnStep(value, SearchEngine.Tolerance);
        }

        private bool IsOnStep(double value, double tolerance)
        {
            double step = GetStepSize();
            if (step <= 0)
            {
                return true;
            }
            double steps = (value - GetLowerBound()) / step;
            return Math.Abs(steps - Math.Round(steps)) * step <= tolerance;
        }

        // the step at or below the value
        internal virtual double RoundDownToStep(double value)
        {
            if (GetStepSize() <= 0 || IsOnStep(value))
            {
                return value;
            }
            return OnStep(Math.Floor((value - GetLowerBound()) / GetStepSize()));
        }

        // the step at or above the value
        internal virtual double RoundUpToStep(double value)
        {
            if (GetStepSize() <= 0 || IsOnStep(value))
            {
                return value;
            }
            return OnStep(Math.Ceiling((value - GetLowerBound()) / GetStepSize()));
        }

        // the value moved into the bounds
        internal virtual double ClampToBounds(double value)
        {
            return Math.Min(GetUpperBound(), Math.Max(GetLowerBound(), value));
        }

        // the value moved out of an exclusive range to its nearer end
        internal virtual double MoveOutOfExclusiveRanges(double value)
        {
            foreach (double[] range in exclusiveRanges)
            {
                if (value > range[0] && value < range[1])
                {
                    value = (value - range[0] <= range[1] - value) ? range[0] : range[1];
                }
            }
            return value;
        }

        internal virtual bool isZeroOne()
        {
            return SearchEngine.IsNear(GetLowerBound(), 0) && SearchEngine.IsNear(GetUpperBound(), 1) && SearchEngine.IsNear(GetStepSize(), 1);
        }

        // only its two bounds
        internal virtual bool isBinary()
        {
            return GetValueCount() == 2;
        }

        internal virtual bool allowsOnlyZeroes()
        {
            return SearchEngine.IsNear(GetLowerBound(), 0) && SearchEngine.IsNear(GetUpperBound(), 0);
        }

        // fixed to one value
        internal virtual bool isFixed()
        {
            return SearchEngine.IsNear(GetLowerBound(), GetUpperBound());
        }

        // has a finite set of values, so it can be enumerated
        internal virtual bool isEnumerable()
        {
            return true;
        }

        // its values are categories: crossover copies them instead of blending them
        internal virtual bool isCategorical()
        {
            return false;
        }

        internal virtual bool IsConstantCost()
        {
            return false;
        }

        internal virtual string GetUnits()
        {
            return "";
        }

        internal virtual bool IsOrExclusiveVariable()
        {
            return false;
        }

        /// <summary>
        /// The variable as written to the problem log.
        /// </summary>
        internal virtual string toXML()
        {
            StringBuilder sb = new StringBuilder();
            string type = GetType().Name.Replace("COptQuest", "").Replace("Variable", "").ToLower();
            sb.Append(XmlHelper.OpenTag(XmlTags.DecisionVariable));
            sb.Append(XmlHelper.ElementWithValue(XmlTags.Type, type));
            sb.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(GetName())));
            sb.Append(XmlHelper.ElementWithValue(XmlTags.VariableID, Convert.ToString(getID())));
            sb.Append(XmlHelper.ElementWithValue(XmlTags.LowerBound, Convert.ToString(GetRangeLowerBound(), CultureInfo.InvariantCulture)));
            sb.Append(XmlHelper.ElementWithValue(XmlTags.UpperBound, Convert.ToString(GetRangeUpperBound(), CultureInfo.InvariantCulture)));
            if (GetStepSize() > 0)
            {
                sb.Append(XmlHelper.ElementWithValue(XmlTags.StepSize, Convert.ToString(GetStepSize(), CultureInfo.InvariantCulture)));
            }
            foreach (double[] range in exclusiveRanges)
            {
                sb.Append(XmlHelper.OpenTag(XmlTags.ExclusiveRange));
                sb.Append(XmlHelper.ElementWithValue(XmlTags.ExclusiveLowerBound, Convert.ToString(range[0], CultureInfo.InvariantCulture)));
                sb.Append(XmlHelper.ElementWithValue(XmlTags.ExclusiveUpperBound, Convert.ToString(range[1], CultureInfo.InvariantCulture)));
                sb.Append(XmlHelper.CloseTag(XmlTags.ExclusiveRange));
            }
            sb.Append(XmlBody());
            sb.Append(XmlHelper.CloseTag(XmlTags.DecisionVariable));
            return sb.ToString();
        }

        internal virtual string XmlBody()
        {
            return "";
        }
    }
}
