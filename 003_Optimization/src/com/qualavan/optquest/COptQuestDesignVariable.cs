namespace com.qualavan.optquest
{
    public class COptQuestDesignVariable : COptQuestDiscreteVariable
    {
        public COptQuestDesignVariable(string name, double lowerBound, double upperBound, double stepSize) : base(name, lowerBound, upperBound, stepSize)
        {
        }
    }
}
