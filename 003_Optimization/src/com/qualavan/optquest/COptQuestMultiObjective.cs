using System.Collections.Generic;
using System.Text;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> An objective made of several single objectives. </summary>
    public abstract class COptQuestMultiObjective : COptQuestObjective
    {
        internal List<COptQuestSingleObjective> objectives = new List<COptQuestSingleObjective>();

        protected COptQuestMultiObjective(string name) : base(name)
        {
        }

        public virtual void AddObjective(COptQuestObjective objective)
        {
            COptQuestSingleObjective single = (COptQuestSingleObjective) objective;
            objectives.Add(single);
            if (engine != null)
                single.setEngine(engine);
            setChanged(true);
        }

        public virtual int GetObjectiveCount()
        {
            return objectives.Count;
        }

        public virtual COptQuestSingleObjective GetObjectiveAt(int index)
        {
            return objectives[index];
        }

        internal override void setEngine(SearchEngine engine)
        {
            base.setEngine(engine);
            foreach (COptQuestSingleObjective objective in objectives)
            {
                objective.setEngine(engine);
            }
        }

        internal override void prepareForRun(SearchEngine engine)
        {
            base.prepareForRun(engine);
            foreach (COptQuestSingleObjective objective in objectives)
            {
                objective.prepareForRun(engine);
            }
        }

        internal override string toXML()
        {
            StringBuilder xml = new StringBuilder(512);
            xml.Append(XmlHelper.OpenTag(XmlTags.MultiObjective));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.Type, TypeName()));
            if (GetName().Length > 0)
                xml.Append(XmlHelper.ElementWithValue(XmlTags.MultiObjectiveName, XmlHelper.EscapeXml(GetName())));
            xml.Append(XmlHelper.ElementWithValue(XmlTags.ObjectiveDirection, IsMinimize() ? "Minimize" : "Maximize"));
            foreach (COptQuestSingleObjective objective in objectives)
            {
                xml.Append(objective.toXML());
            }
            xml.Append(XmlHelper.CloseTag(XmlTags.MultiObjective));
            return xml.ToString();
        }
    }
}
