/*
 * Decides whether an integer key is still valid by hashing its decimal text and looking the hash
 * up in two fixed tables, where the position of a matching entry fixes an expiry month.
 * ValidateLicense tries the quarterly table first, then the monthly one. A match counts only while
 * the current local time is before the first day of that month. A key that fails both checks
 * blocks the calling thread for ten seconds before false is returned.
 */
using System;
using System.Threading;

namespace Optimization
{
	internal class LicenseValidator
	{
		private static uint[] quarterlyLicenseHashes = new uint[12];

		private static uint[] monthlyLicenseHashes = new uint[60];

		internal static bool ValidateLicense(SearchEngine def, int license)
		{
			// The long hash is compared against unsigned 32-bit table entries, which are widened
			// without sign extension.
			long num = HashCalculator.ComputeHash(Convert.ToInt32(license).ToString());
			if (CheckQuarterlyLicense(num) || CheckMonthlyLicense(num))
			{
				return true;
			}

			DelayOnFailure();
			return false;
		}

		private static bool CheckQuarterlyLicense(long hashValue)
		{
			int[] array = new int[4] { 1, 4, 7, 10 };
			int num = 0;
			int num2 = 119;
			int num3 = -1;
			for (int i = 0; i < quarterlyLicenseHashes.Length; i++)
			{
				try
				{
					if (hashValue == (long)(ulong)quarterlyLicenseHashes[i])
					{
						num3 = i;
						break;
					}
				}
				catch (Exception)
				{
					return false;
				}
			}

			// No matching entry only rules out a quarterly key; ValidateLicense still tries the
			// monthly table.
			if (num3 < 0)
			{
				return false;
			}

			int num4 = 0;
			// Index i maps to quarter position i % 4 (num) and year offset i / 4 on base 1904
			// (num4). For example, index 6 gives num = 2 and num4 = 1905, so the month is array[2]
			// = 7 and the year is 119 + 1905.
			switch (num3)
			{
				case 0:
					num = 0;
					num4 = 1904;
					break;
				case 1:
					num = 1;
					num4 = 1904;
					break;
				case 2:
					num = 2;
					num4 = 1904;
					break;
				case 3:
					num = 3;
					num4 = 1904;
					break;
				case 4:
					num = 0;
					num4 = 1905;
					break;
				case 5:
					num = 1;
					num4 = 1905;
					break;
				case 6:
					num = 2;
					num4 = 1905;
					break;
				case 7:
					num = 3;
					num4 = 1905;
					break;
				case 8:
					num = 0;
					num4 = 1906;
					break;
				case 9:
					num = 1;
					num4 = 1906;
					break;
				case 10:
					num = 2;
					num4 = 1906;
					break;
				case 11:
					num = 3;
					num4 = 1906;
					break;
			}

			DateTime now = DateTime.Now;
			// The key stays valid strictly before midnight on the first day of the chosen month,
			// compared in local time.
			DateTime dateTime = new DateTime(num2 + num4, array[num], 1);
			if (now < dateTime)
			{
				return true;
			}

			return false;
		}

		private static bool CheckMonthlyLicense(long hashValue)
		{
			int num = 23;
			int num2 = -1;
			for (int i = 0; i < monthlyLicenseHashes.Length; i++)
			{
				try
				{
					if (hashValue == (long)(ulong)monthlyLicenseHashes[i])
					{
						num2 = i;
						break;
					}
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (num2 < 0)
			{
				return false;
			}

			// Entries run twelve per year: index / 12 is the year offset from 2000 and index % 12
			// the zero-based month. For example, index 13 gives month 2 of year 23 + 2001.
			int num3 = num2 / 12;
			int num4 = num2 % 12;
			int num5 = 2000 + num3;
			DateTime now = DateTime.Now;
			DateTime dateTime = new DateTime(num + num5, num4 + 1, 1);
			if (now < dateTime)
			{
				return true;
			}

			return false;
		}

		private static void DelayOnFailure()
		{
			try
			{
				// Blocks the caller for ten seconds on each failed validation; any exception from
				// the sleep is swallowed, so ValidateLicense still returns false.
				Thread.Sleep(10000);
			}
			catch (Exception)
			{
			}
		}
	}
}
