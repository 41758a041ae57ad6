namespace Optimization
{
	/// <summary>
	/// This class is a pseudo-random number generator that is tailored to return elements
	/// in a selected range [m,n].
	/// This class provides for two ordering schemes:
	///    1) Random.  Every value of the range is returned once, in an order drawn
	///           from the random stream inherited from the base class.
	///    2) Cycled.  A random permutation of the range is built once, and its
	///           values are then returned in that order, starting over after the
	///           last one.
	/// </summary>
	internal class SeededPermutation : RandomGenerator
	{
		private int lowerBound;
		private int upperBound;
		private int cyclePosition;
		private int[] array;
		private int[] permutation;
		private int size;

		/// <summary>
		/// Constructor for a sequencer that uses the base class instance
		/// as its random number generator.
		/// </summary>
		internal SeededPermutation()
			: base()
		{
		}

		/// <summary>
		/// Constructor for a sequencer that uses the base class instance
		/// as its random number generator.
		/// </summary>
		/// <param name="seed">a seed to be used by the random number
		///   generator.</param>
		internal SeededPermutation(int seed) : base(seed)
		{
		}

		/// <summary>
		/// This method produces a sequence of integers scrambled from the
		///   values in values[beg..end].
		///   In other words,
		///   this method permutes the values in values[beg..end].</summary>
		/// <param name="beg">the index of the first element in the values array
		///   to be scrambled</param>
		/// <param name="end">the index of the last element in the values array
		///   to be scrambled</param>
		/// <param name="values">a sequence of integers to be scrambled.
		///    The elements in values[beg..end] are permuted in place.</param>
		internal virtual void Permute(int beg, int end, int[] values)
		{
		int[] temp;
		int i;
		int tempI;

			// The copy lets the draws read the original values while values is being overwritten.
			temp = new int[end - beg + 1];
			for (i = beg; i <= end; i++)
			{
				temp[i - beg] = values[i];
			}

			this.InitRandom(beg, end);
			for (i = beg; i <= end; i++)
			{
				// Each index in beg..end is drawn exactly once, so tempI-beg is a valid temp index
				// and the result is a permutation of the old slice.
				tempI = this.DrawRandom();
				values[i] = temp[tempI - beg];
			}

		}
		/// <summary>
		/// This method sets the pseudo random number generator
		/// to return all values in the specified range [min,max]
		/// in a sequence governed by a random number
		/// generator.
		/// </summary>
		/// <param name="min">lower bound of the range of integers</param>
		/// <param name="max">upper bound of the range of integers</param>
		internal virtual void InitRandom(int min, int max)
		{
			// The range is inclusive; max = min-1 gives an empty range whose first draw returns
			// min-1.
			size = max - min + 1;
			array = new int[size];
			for (int i = min; i <= max; i++)
			{
				array[i -min] = i;
			}
			// We don't change values of permutation[]
			lowerBound = min;
			upperBound = max;
		}
		/// <summary>
		/// This method draws the next element in the random sequence,
		/// choosing at random among the values of the range that have
		/// not yet been returned.
		/// </summary>
		/// <returns>the next pseudo random value, or one less than the lower bound
		///   when all values of the range have been returned.</returns>
		internal virtual int DrawRandom()
		{
		int p;
		int drawnValue;

			// min-1 lies outside the range, so callers can tell when the range is exhausted.
			if (size <= 0)
			{
				// No random value to generate.
				return lowerBound -1;
			}

			 // The drawn slot is filled with the last live entry and the live size shrinks, so no
			 // value repeats. Example: [5,6,7] with p=0 returns 5 and leaves [7,6].
			 p = this.NextInt(0, size - 1);
			 drawnValue = array[p];
			 array[p] = array[size - 1];
			 size = size - 1;
			 return drawnValue;
		}
		/// <summary>
		/// This method builds a random permutation of all values
		/// in the specified range [min,max], which is then returned
		/// in a fixed order by NextCycled.
		/// </summary>
		/// <param name="min">lower bound of the range of integers</param>
		/// <param name="max">upper bound of the range of integers</param>
		internal virtual void InitSequence(int min, int max)
		{
			// Building the permutation uses size up, leaving it at 0, so DrawRandom returns min-1
			// until InitRandom is called again.
			size = max - min + 1;
			array = new int[size];
			permutation = new int[size];

			for (int i = min; i <= max; i++)
			{
				array[i -min] = i;
			}
			lowerBound = min;
			upperBound = max;

			//construct the permutation
			for (int i = min; i <= max; i++)
			{
				int p = this.NextInt(0,size-1);
				permutation[i -min] = array[p];
				array[p] = array[size - 1];
				size = size - 1;
			}
			// -1 makes the first NextCycled return permutation[0].
			cyclePosition = -1;
		}
		/// <summary>
		/// This method returns the next value in the
		/// permutation built by InitSequence.
		/// </summary>
		/// <returns>the next value of the permutation</returns>
		internal virtual int NextCycled()
		{
			cyclePosition++;
			// The cycle length is upperBound-lowerBound+1, e.g. a range of 3..5 repeats every 3
			// values.
			if (cyclePosition > upperBound - lowerBound)
			{
				// start a new cycle
				cyclePosition = 0;
			}
			return permutation[cyclePosition];
		}
	}
}
