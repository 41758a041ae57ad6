using System.Collections.Generic;

namespace Optimization
{
	/// <summary>
	/// Data shared by the population methods.
	/// </summary>
	internal class PopulationData
	{
		internal RandomGenerator RandomSource;
		/// <summary>
		/// sequence of sample points </summary>
		public RecurrenceSequence Sampler;
		/// <summary>
		/// Sampler is created lazily by PopulationInitializer, so every initializer sharing this
		/// object continues the same sample sequence.
		/// </summary>
		internal IList<Solution> Solutions = new List<Solution>();

		internal PopulationData(RandomGenerator randomSource)
		{
			this.RandomSource = randomSource;
		}
	}
}
