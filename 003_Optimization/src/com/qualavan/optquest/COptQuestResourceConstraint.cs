using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> A set of constraints that are all added to the model (each must hold). </summary>
    public class COptQuestResourceConstraint : COptQuestCompoundConstraint
    {
        public COptQuestResourceConstraint(string name) : base(name)
        {
        }

        internal override string XmlTag()
        {
            return XmlTags.ResourceConstraint;
        }
    }
}
