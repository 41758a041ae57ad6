namespace com.qualavan.optquest
{
    /// <summary> An objective whose value the user's evaluation sets. </summary>
    public class COptQuestUserControlledObjective : COptQuestSingleObjective
    {
        public COptQuestUserControlledObjective() : base("")
        {
        }

        public COptQuestUserControlledObjective(string name) : base(name)
        {
        }

        internal override string TypeName()
        {
            return "UserControlled";
        }
    }
}
