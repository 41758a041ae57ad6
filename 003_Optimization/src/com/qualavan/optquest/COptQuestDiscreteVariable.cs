namespace com.qualavan.optquest
{
    public class COptQuestDiscreteVariable : COptQuestVariable
    {
        private double stepSize;

        public COptQuestDiscreteVariable(string name, double lowerBound, double upperBound, double stepSize) : base(name, lowerBound, upperBound)
        {
            this.stepSize = stepSize;
        }

        public override double GetStepSize()
        {
            return stepSize;
        }
    }
}
