using System.Collections.Generic;

namespace com.qualavan.optquest
{
    /// <summary>
    /// Permutation variables whose values together form one permutation of 1..n.
    /// </summary>
    public class COptQuestPermutationGroup
    {
        private List<COptQuestPermutationVariable> variables = new List<COptQuestPermutationVariable>();

        public virtual void AddVariable(COptQuestPermutationVariable variable)
        {
            variables.Add(variable);
        }

        public virtual bool ContainsVariable(COptQuestPermutationVariable variable)
        {
            return variables.Contains(variable);
        }

        public virtual int GetNumberOfVariables()
        {
            return variables.Count;
        }

        internal virtual COptQuestPermutationVariable getVariableAt(int index)
        {
            return variables[index];
        }

        internal virtual List<COptQuestPermutationVariable> getVariables()
        {
            return variables;
        }
    }
}
