namespace Optimization
{
	internal class PredictionResult
	{
		private readonly double value;
		private readonly double error;
		internal PredictionResult(double yin, double errorin)
		{
			value = yin;
			error = errorin;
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
