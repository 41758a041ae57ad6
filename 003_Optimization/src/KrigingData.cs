/*
 * Carries the replication count that KrigingSearch reads and the license id it passes to
 * KrigingOptimization.
 */
namespace Optimization
{
	internal class KrigingData
	{
		internal int replicationCount;
		internal int licenseId;
		internal KrigingData(int optQuestLicense)
		{
			licenseId = optQuestLicense;
		}
	}
}
