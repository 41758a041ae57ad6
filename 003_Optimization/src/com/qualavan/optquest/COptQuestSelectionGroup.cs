using System.Collections.Generic;

namespace com.qualavan.optquest
{
    /// <summary>
    /// Variables that are switched off together: when the selecting variable has the off value,
    /// each variable of the group is set to its lower bound.
    /// </summary>
    public class COptQuestSelectionGroup
    {
        internal COptQuestVariable selectingVariable;
        internal List<COptQuestVariable> variables = new List<COptQuestVariable>();
        internal double offValue;

        internal virtual double getValueIndicatingSelectionIsOff()
        {
            return offValue;
        }
    }
}
