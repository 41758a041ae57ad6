namespace com.qualavan.optquest
{
    public class COptQuestContinuousVariable : COptQuestVariable
    {
        public COptQuestContinuousVariable(string name, double lowerBound, double upperBound) : base(name, lowerBound, upperBound)
        {
        }

        // a continuous range can be enumerated only when it is fixed to one value
        internal override bool isEnumerable()
        {
            return isFixed();
        }
    }
}
