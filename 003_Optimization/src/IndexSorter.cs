namespace Optimization {
	/// <summary>
	/// Sorts lists of integer indices by a corresponding list of real numbers.
	/// </summary>
	internal class IndexSorter
	{
		internal IndexSorter()
		{
		}

		//============================================================
		// Heap sort of a list of integer indices based on a 
		// corresponding list of real numbers, ascending.
		//============================================================
		internal static void SortIndicesAscending(int beg, int end, int[] indices, double[] values)
		{
			// Sorts indices[beg..end] inclusive in place, ascending by values[indices[k]]. Every
			// entry must be a valid position in values. Equal values may end up in any order.
			int l, j, ir, rri;
			int n = end - beg + 1;
			// Heap positions are 1-based, and position p is stored at indices[p + va]. For beg=3,
			// end=7: n=5, va=2, and positions 1..5 map to entries 3..7.
			int va = beg - 1;

			if(n < 2)
			{
				return;
			}
			// While l > 1 the loop builds a max-heap. After that it moves the largest value to
			// position ir and shrinks the heap by one.
			l = (n >> 1) + 1;
			ir = n;
			for(;;)
			{
				if(l > 1)
				{
					l--;
					rri = indices[l + va];
				}
				else
				{
					rri = indices[ir + va];
					indices[ir + va] = indices[1 + va];
					if((--ir) == 1)
					{
						indices[1 + va] = rri;
						return;
					}
				}
				int i = l;
				// Sift rri down. The children of position p are 2p and 2p+1, and the larger child
				// moves up while it beats rri.
				for(j = l + l; j <= ir; j <<= 1)
				{
					if(j < ir)
					{
						if(values[indices[j + va]] < values[indices[j + 1 + va]])
						{
							j++;
						}
					}
					if(values[rri] < values[indices[j + va]])
					{
						indices[i + va] = indices[j + va];
						i = j;
					}
					else
					{
						break;
					}
				}
				indices[i + va] = rri;
			}
		}

		//============================================================
		// Heap sort of a list of integer indices based on a 
		// corresponding list of real numbers, descending.
		//============================================================
		public static void SortIndicesDescending(int beg, int end, int[] indices, double[] values)
		{
			// Same steps as SortIndicesAscending with the comparisons reversed. The min-heap sends
			// the smallest values to the end.
			int l, j, ir, rri;
			int n = end - beg + 1;
			int va = beg - 1;

			if(n < 2)
			{
				return;
			}
			l = (n >> 1) + 1;
			ir = n;
			for(;;)
			{
				if(l > 1)
				{
					l--;
					rri = indices[l + va];
				}
				else
				{
					rri = indices[ir + va];
					indices[ir + va] = indices[1 + va];
					if((--ir) == 1)
					{
						indices[1 + va] = rri;
						return;
					}
				}
				int i = l;
				for(j = l + l; j <= ir; j <<= 1)
				{
					if(j < ir)
					{
						if(values[indices[j + va]] > values[indices[j + 1 + va]])
						{
							j++;
						}
					}
					if(values[rri] > values[indices[j + va]])
					{
						indices[i + va] = indices[j + va];
						i = j;
					}
					else
					{
						break;
					}
				}
				indices[i + va] = rri;
			}
		}
	}

}
