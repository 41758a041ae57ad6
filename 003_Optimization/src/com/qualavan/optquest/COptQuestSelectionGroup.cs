using System.Collections.Generic;

namespace com.qualavan.optquest
{
    /// <summary>
    /// Variables that are switched off together: when the selecting variable has the off value,
    /// each variable of the group is set to its lower bound.
    /// </summary>
    public class COptQuestSelectionGroup
    {
        internal COptQuestVariable ara;
        internal List<COptQuestVariable> aqz = new List<COptQuestVariable>();
        private double offValue;

        public COptQuestSelectionGroup(COptQuestVariable selector, double offValue)
        {
            ara = selector;
            this.offValue = offValue;
        }

        public virtual void AddVariable(COptQuestVariable variable)
        {
            aqz.Add(variable);
        }

        internal virtual double getValueIndicatingSelectionIsOff()
        {
            return offValue;
        }
    }
}
