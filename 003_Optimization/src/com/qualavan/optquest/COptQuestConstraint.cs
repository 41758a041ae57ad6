using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A linear constraint: the sum of coefficient * variable compared with a right-hand side.
    /// The comparison (&lt;=, &gt;=, =) is the subclass's.
    /// </summary>
    public abstract class COptQuestConstraint
    {
        private string name = "";
        private double rhs;
        private double tolerance = 0.00001;
        private List<ConstraintTerm> terms = new List<ConstraintTerm>();
        private int id;
        private int netlipID;
        private double netlipScale = 1.0;
        private int classification;
        private bool changed;
        private bool temporary;
        private bool createdByExclusiveRange;
        private bool createdByEnumerationVariable;
        private COptQuestVariable calculatedVariable;

        protected COptQuestConstraint() : this("", 0.0)
        {
        }

        protected COptQuestConstraint(double rhs) : this("", rhs)
        {
        }

        protected COptQuestConstraint(string name, double rhs)
        {
            this.name = name;
            this.rhs = rhs;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual double GetRHS()
        {
            return rhs;
        }

        public virtual void SetRHS(double rhs)
        {
            this.rhs = rhs;
            changed = true;
        }

        public virtual void SetTolerance(double tolerance)
        {
            this.tolerance = tolerance;
            changed = true;
        }

        /// <summary> Adds the variable with its coefficient; a variable added again gets the new coefficient. </summary>
        public virtual void AddVariable(COptQuestVariable var, double coefficient)
        {
            for (int i = 0; i < terms.Count; i++)
            {
                if (terms[i].getVariable() == var)
                {
                    terms[i] = new ConstraintTerm(var, coefficient);
                    changed = true;
                    return;
                }
            }
            terms.Add(new ConstraintTerm(var, coefficient));
            changed = true;
        }

        public virtual int GetNumberOfVariables()
        {
            return terms.Count;
        }

        public virtual COptQuestVariable GetVariableAt(int index)
        {
            return terms[index].getVariable();
        }

        public virtual double GetCoefficientAt(int index)
        {
            return terms[index].getCoefficient();
        }

        internal virtual List<ConstraintTerm> getTerms()
        {
            return terms;
        }

        internal virtual bool containsVariable(COptQuestVariable var)
        {
            foreach (ConstraintTerm t in terms)
            {
                if (t.getVariable() == var)
                    return true;
            }
            return false;
        }

        internal virtual double getCoefficientOf(COptQuestVariable var)
        {
            foreach (ConstraintTerm t in terms)
            {
                if (t.getVariable() == var)
                    return t.getCoefficient();
            }
            return 0.0;
        }

        internal virtual double getLHSValue(Solution sol)
        {
            double lhs = 0.0;
            foreach (ConstraintTerm t in terms)
            {
                lhs += t.getCoefficient() * sol.getVariableValue(t.getVariable());
            }
            return lhs;
        }

        /// <summary> How far the left-hand side lies on the wrong side of the right-hand side (0 if it does not). </summary>
        internal abstract double Violation(double lhs, double rhs);

        internal abstract string TypeName();

        internal virtual bool isFeasible(Solution sol, bool zeroTolerance)
        {
            return isFeasible(sol, rhs, zeroTolerance);
        }

        internal virtual bool isFeasible(Solution sol, double rhs, bool zeroTolerance)
        {
            return Violation(getLHSValue(sol), rhs) <= (zeroTolerance ? 0.0 : tolerance);
        }

        internal virtual double getInfeasibilityDelta(Solution sol)
        {
            double delta = Violation(getLHSValue(sol), rhs);
            return delta <= tolerance ? 0.0 : delta;
        }

        /// <summary> The value of the calculated variable that makes the left-hand side equal the right-hand side. </summary>
        internal virtual double calculateVariable(Solution sol)
        {
            double rest = 0.0;
            double coefficient = 0.0;
            foreach (ConstraintTerm t in terms)
            {
                if (t.getVariable() == calculatedVariable)
                    coefficient += t.getCoefficient();
                else
                    rest += t.getCoefficient() * sol.getVariableValue(t.getVariable());
            }
            return (rhs - rest) / coefficient;
        }

        internal virtual COptQuestVariable getCalculatedVariable()
        {
            return calculatedVariable;
        }

        internal virtual void setCalculatedVariable(COptQuestVariable var)
        {
            calculatedVariable = var;
        }

        /// <summary> The row scale for the LP: the largest coefficient in absolute value. </summary>
        internal virtual void calculateNetlipScale()
        {
            netlipScale = 0.0;
            foreach (ConstraintTerm t in terms)
            {
                netlipScale = Math.Max(netlipScale, Math.Abs(t.getCoefficient()));
            }
            if (SearchEngine.IsNear(netlipScale, 0.0))
                netlipScale = 1.0;
        }

        internal virtual double getNetlipScale()
        {
            return netlipScale;
        }

        /// <summary> The right-hand side for the LP, where a discrete variable counts its steps from its lower bound. </summary>
        internal virtual double getNetlipRHS()
        {
            double value = rhs;
            foreach (ConstraintTerm t in terms)
            {
                if (t.getVariable() is COptQuestDiscreteVariable)
                    value -= t.getCoefficient() * t.getVariable().GetLowerBound();
            }
            return value;
        }

        internal virtual int getNetlipID()
        {
            return netlipID;
        }

        internal virtual void setNetlipID(int id)
        {
            netlipID = id;
        }

        internal virtual int getID()
        {
            return id;
        }

        internal virtual void setID(int id)
        {
            this.id = id;
        }

        internal virtual int getClassification()
        {
            return classification;
        }

        internal virtual void setClassification(int classification)
        {
            this.classification = classification;
        }

        internal virtual bool getChanged()
        {
            return changed;
        }

        internal virtual void setChanged(bool changed)
        {
            this.changed = changed;
        }

        internal virtual bool isTemporary()
        {
            return temporary;
        }

        internal virtual void setTemporary(bool temporary)
        {
            this.temporary = temporary;
        }

        internal virtual bool isCreatedByExclusiveRange()
        {
            return createdByExclusiveRange;
        }

        internal virtual bool isCreatedByEnumerationVariable()
        {
            return createdByEnumerationVariable;
        }

        internal virtual void setCreatedByExclusiveRange(bool byRange, bool byEnumeration)
        {
            createdByExclusiveRange = byRange;
            createdByEnumerationVariable = byEnumeration;
        }

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTags.Constraint));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Type, TypeName()));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.ConstraintID, Convert.ToString(id)));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.RHSValue, Convert.ToString(rhs, CultureInfo.InvariantCulture)));
            foreach (ConstraintTerm t in terms)
            {
                xml.Append(XmlHelper.ElementWithValue(XmlTags.VariableID, Convert.ToString(t.getVariable().getID())));
                xml.Append(XmlHelper.ElementWithValue(XmlTags.Coefficient, Convert.ToString(t.getCoefficient(), CultureInfo.InvariantCulture)));
            }
            xml.Append(XmlHelper.CloseTag(XmlTags.Constraint));
            return xml.ToString();
        }
    }
}
