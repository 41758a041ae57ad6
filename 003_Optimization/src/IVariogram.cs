namespace Optimization
{
	internal interface IVariogram
	{
		double GetCovariance(double[] v1, double[] v2);
	}
}
