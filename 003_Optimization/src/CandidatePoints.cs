namespace Optimization
{
	internal class CandidatePoints
	{
	}
}
