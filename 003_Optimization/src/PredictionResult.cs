/*
 * Immutable pair of a predicted value and its estimated error, which KrigingModel.PredictWithError
 * returns as the square root of a clamped variance.
 */
namespace Optimization
{
	internal class PredictionResult
	{
		private readonly double value;
		private readonly double error;
		internal PredictionResult(double predictedValue, double predictedError)
		{
			value = predictedValue;
			error = predictedError;
		}
		public virtual double GetValue()
		{
			return value;
		}
		public virtual double GetError()
		{
			return error;
		}
	}
}
