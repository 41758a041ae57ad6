using System.Collections.Generic;

namespace Optimization
{
	internal class CollectionUtil
	{
		/// <summary>
		/// Removes from the list every element that the other collection contains. </summary>
		internal static void RemoveAll<T>(IList<T> list, ICollection<T> remove)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (remove.Contains(list[i]))
				{
					list.RemoveAt(i);
				}
			}
		}
	}
}
