using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> A linear objective: the sum of coefficient * variable. </summary>
    public class COptQuestObjectiveFunction : COptQuestSingleObjective
    {
        private List<ConstraintTerm> terms = new List<ConstraintTerm>();

        public COptQuestObjectiveFunction(string name) : base(name)
        {
        }

        public virtual void AddVariable(COptQuestVariable var, double coefficient)
        {
            terms.Add(new ConstraintTerm(var, coefficient));
            setChanged(true);
        }

        public virtual int GetNumCoefficients()
        {
            return terms.Count;
        }

        public virtual double GetCoefficientAt(int index)
        {
            return terms[index].getCoefficient();
        }

        public virtual COptQuestVariable GetVariableAt(int index)
        {
            return terms[index].getVariable();
        }

        public override bool IsLinear()
        {
            return true;
        }

        internal override void computeValue(Solution sol)
        {
            double value = 0.0;
            foreach (ConstraintTerm t in terms)
            {
                value += t.getCoefficient() * sol.getVariableValue(t.getVariable());
            }
            sol.setObjectiveValue(this, value);
        }

        internal override string TypeName()
        {
            return "Linear";
        }

        internal override string ExtraXml()
        {
            StringBuilder xml = new StringBuilder();
            foreach (ConstraintTerm t in terms)
            {
                xml.Append(XmlHelper.ElementWithValue(XmlTags.VariableID, Convert.ToString(t.getVariable().getID())));
                xml.Append(XmlHelper.ElementWithValue(XmlTags.Coefficient, Convert.ToString(t.getCoefficient(), CultureInfo.InvariantCulture)));
            }
            return xml.ToString() + base.ExtraXml();
        }
    }
}
