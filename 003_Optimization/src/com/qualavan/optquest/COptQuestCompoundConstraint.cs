using System.Collections.Generic;
using System.Text;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A group of linear constraints under one name; the subclass says how the group holds.
    /// </summary>
    public abstract class COptQuestCompoundConstraint
    {
        private string name = "";
        internal List<COptQuestConstraint> constraints = new List<COptQuestConstraint>();

        protected COptQuestCompoundConstraint(string name)
        {
            this.name = name;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual void AddConstraint(COptQuestConstraint constraint)
        {
            constraints.Add(constraint);
        }

        public virtual int GetNumberOfConstraints()
        {
            return constraints.Count;
        }

        public virtual COptQuestConstraint GetConstraintAt(int index)
        {
            return constraints[index];
        }

        internal abstract string XmlTag();

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTag()));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            foreach (COptQuestConstraint constraint in constraints)
            {
                xml.Append(constraint.toXML());
            }
            xml.Append(XmlHelper.CloseTag(XmlTag()));
            return xml.ToString();
        }
    }
}
