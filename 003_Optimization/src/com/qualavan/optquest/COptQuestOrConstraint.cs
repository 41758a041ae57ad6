using Optimization;

namespace com.qualavan.optquest
{
    /// <summary> Holds when at least one of its constraints holds. </summary>
    public class COptQuestOrConstraint : COptQuestCompoundConstraint
    {
        public COptQuestOrConstraint(string name) : base(name)
        {
        }

        internal virtual bool isFeasible(Solution sol, bool zeroTolerance)
        {
            foreach (COptQuestConstraint constraint in constraints)
            {
                if (constraint.isFeasible(sol, zeroTolerance))
                    return true;
            }
            return false;
        }

        internal override string XmlTag()
        {
            return XmlTags.OrConstraint;
        }
    }
}
