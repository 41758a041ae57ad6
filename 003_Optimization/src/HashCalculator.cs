namespace Optimization
{
	/// <summary>
	/// Plain string hash (32 bit FNV-1a) used by the licence check.
	/// </summary>
	internal class HashCalculator
	{
		internal static uint rj(string text)
		{
			uint hash = 2166136261U;
			foreach (char c in text)
			{
				hash = unchecked((hash ^ c) * 16777619U);
			}
			return hash;
		}

		internal static long ComputeHash(string text)
		{
			return rj(text);
		}
	}
}
