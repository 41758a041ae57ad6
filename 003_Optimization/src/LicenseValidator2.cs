/*
 * Checks a license number by hashing its decimal string and comparing the result with fixed hash
 * tables. A match in the main table passes. The second table is consulted only when the engine
 * uses random starts. A failed check blocks the calling thread before returning false.
 */
using System.Threading;

namespace Optimization
{
	internal class LicenseValidator2
	{
		private static uint[] licenseHashes = new uint[] { 3368354857U, 3354107988U, 48836128U, 2278282850U, 577476713U, 341357606U, 3839925337U, 4232530U, 3751778466U, 432335337U, 1901397258U, 2480065623U, 359586105U, 805401434U, 1318061505U, 3682702961U, 2473043343U, 3313534100U, 1253306428U, 3014918120U, 1410569566U, 54129474U, 1733126238U, 442369398U, 2288187626U };
		private static uint[] randomStartLicenseHashes = new uint[] { 382680531U, 181713059U, 1923026584U };

		internal static bool IsLicensed(SearchEngine def, int license)
		{
			new ElapsedTimer();
			uint hashedLicense;
			string licenseStr = (license).ToString();

			hashedLicense = HashCalculator.rj(licenseStr);

			foreach (uint key in licenseHashes)
			{
				if (key == hashedLicense)
				{
					return true;
				}
			}
			if (def.UseRandomStart == true)
			{
				foreach (uint key in randomStartLicenseHashes)
				{
					if (key == hashedLicense)
					{
						return true;
					}
				}
			}
			// The TimeSpan of 100000000 ticks blocks for ten seconds; an interrupt ends the wait
			// early.
			PenaltyDelay();
			return false;
		}

		internal static bool IsSpecialLicense(int license)
		{
			string licenseStr = (license).ToString();

			// Only a match with the second entry of the main table counts as special.
			return (HashCalculator.rj(licenseStr) == licenseHashes[1]);
		}

		private static void PenaltyDelay()
		{
			try
			{
				System.Threading.Thread.Sleep(new System.TimeSpan(100000000L));
			}
			catch (ThreadInterruptedException)
			{
			} // No Action required
		}
	}
}
