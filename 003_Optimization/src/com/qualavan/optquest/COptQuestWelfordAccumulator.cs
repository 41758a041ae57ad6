namespace com.qualavan.optquest
{
    /// <summary>
    /// Running mean and variance of a stream of values (Welford's method).
    /// </summary>
    public class COptQuestWelfordAccumulator
    {
        private long count;
        private double mean;
        private double sumSquares;

        public virtual void update(double value)
        {
            count++;
            double delta = value - mean;
            mean += delta / count;
            sumSquares += delta * (value - mean);
        }

        public virtual double getMean()
        {
            return mean;
        }

        // the sample variance
        public virtual double getVariance()
        {
            return count > 1 ? sumSquares / (count - 1) : 0;
        }
    }
}
