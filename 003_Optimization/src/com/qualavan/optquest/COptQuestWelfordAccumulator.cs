namespace com.qualavan.optquest
{
    /// <summary>
    /// Running mean of a stream of values (Welford's method).
    /// </summary>
    public class COptQuestWelfordAccumulator
    {
        private long count;
        private double mean;

        public virtual void update(double value)
        {
            count++;
            mean += (value - mean) / count;
        }

        public virtual double getMean()
        {
            return mean;
        }
    }
}
