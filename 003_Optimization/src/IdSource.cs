using System.Threading;

namespace Optimization
{
	/// <summary>
	/// Hands out ids unique within the process.
	/// </summary>
	internal class IdSource
	{
		private static long lastId;

		internal static long NextId()
		{
			return Interlocked.Increment(ref lastId);
		}
	}
}
