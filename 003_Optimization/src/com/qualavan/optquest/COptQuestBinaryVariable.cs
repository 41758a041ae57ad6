namespace com.qualavan.optquest
{
    public class COptQuestBinaryVariable : COptQuestIntegerVariable
    {
        public COptQuestBinaryVariable(string name) : base(name, 0, 1)
        {
        }
    }
}
