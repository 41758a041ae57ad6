namespace com.qualavan.optquest
{
    public class COptQuestIntegerVariable : COptQuestDiscreteVariable
    {
        public COptQuestIntegerVariable(string name, double lowerBound, double upperBound) : base(name, lowerBound, upperBound, 1)
        {
        }
    }
}
