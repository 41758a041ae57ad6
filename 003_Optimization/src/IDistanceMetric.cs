namespace Optimization
{
	internal interface IDistanceMetric
	{
		double getDistance(double[] v1, double[] v2);
	}
}
