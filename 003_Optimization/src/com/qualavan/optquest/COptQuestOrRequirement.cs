using System.Collections.Generic;
using System.Text;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> Holds when at least one of its requirements holds. </summary>
    public class COptQuestOrRequirement
    {
        private string name = "";
        private List<COptQuestRequirement> requirements = new List<COptQuestRequirement>();

        public COptQuestOrRequirement(string name)
        {
            this.name = name;
        }

        public virtual string GetName()
        {
            return name;
        }

        public virtual void AddRequirement(COptQuestRequirement requirement)
        {
            requirements.Add(requirement);
        }

        public virtual int GetNumberOfRequirements()
        {
            return requirements.Count;
        }

        public virtual COptQuestRequirement GetRequirementAt(int index)
        {
            return requirements[index];
        }

        internal virtual List<COptQuestRequirement> GetRequirements()
        {
            return requirements;
        }

        internal virtual bool isFeasible(Solution sol)
        {
            foreach (COptQuestRequirement requirement in requirements)
            {
                if (requirement.isFeasible(sol))
                    return true;
            }
            return false;
        }

        internal virtual bool hasUserVariables()
        {
            foreach (COptQuestRequirement requirement in requirements)
            {
                if (requirement.hasUserVariables())
                    return true;
            }
            return false;
        }

        internal virtual string toXML()
        {
            StringBuilder xml = new StringBuilder(256);
            xml.Append(XmlHelper.OpenTag(XmlTags.OrRequirement));
            xml.Append(XmlHelper.NamedElement(XmlHelper.EscapeXml(name)));
            foreach (COptQuestRequirement requirement in requirements)
            {
                xml.Append(requirement.toXML());
            }
            xml.Append(XmlHelper.CloseTag(XmlTags.OrRequirement));
            return xml.ToString();
        }
    }
}
