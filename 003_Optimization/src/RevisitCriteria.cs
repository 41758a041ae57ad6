namespace Optimization
{
	internal class RevisitCriteria
	{
	}
}
