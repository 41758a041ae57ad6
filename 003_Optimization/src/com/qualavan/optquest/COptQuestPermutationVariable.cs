namespace com.qualavan.optquest
{
    /// <summary>
    /// A position 1..n in a permutation of the n variables of its group.
    /// </summary>
    public class COptQuestPermutationVariable : COptQuestVariable
    {
        private int groupIndex = -1;

        public COptQuestPermutationVariable(string name) : base(name, 1, 1)
        {
        }

        public override double GetStepSize()
        {
            return 1;
        }

        public virtual int GetGroupIndex()
        {
            return groupIndex;
        }

        // puts the variable in a group of numVars variables: its values become 1..numVars
        internal virtual void SetGroup(int groupIdx, int numVars)
        {
            groupIndex = groupIdx;
            SetLowerBound(1);
            SetUpperBound(numVars);
        }
    }
}
