using System;
using System.Collections.Generic;

namespace Optimization
{
	/// <summary>
	/// This class provides a mechanism for gathering information about a
	/// single OptQuest solution from the output of a list of simulations.
	/// Information can be stored for each run of a set of simulations.
	/// </summary>
	internal class SolutionReplications
	{
		private double value;

		private IDictionary<int, double> replications;

		/// <summary>
		/// Hash and equality depend only on this id, so two instances holding equal values are
		/// never equal.
		/// </summary>
		private long id = IdSource.NextId();

		internal SolutionReplications()
		{
			replications = new Dictionary<int, double>();
		}

		internal virtual double GetSolutionValue()
		{
			return value;
		}

		internal virtual void SetSolutionValue(double value)
		{
			this.value = value;
		}

		internal virtual IList<double> GetReplicationValues()
		{
			// Returns a copy in dictionary enumeration order, which is not guaranteed to follow
			// replication number.
			return new List<double>(replications.Values);
		}

		internal virtual double GetReplicationValue(int replication)
		{
			// An unset replication throws KeyNotFoundException.
			return replications[replication];
		}

		internal virtual void SetReplicationValue(int replication, double value)
		{
			// Setting a replication again overwrites its earlier value.
			replications[replication] = value;
		}

		internal virtual void PrintSummary()
		{
			Console.WriteLine("  solution value = " + value);
			Console.WriteLine("  replications = [" + string.Join(", ", GetReplicationValues()) + "]");
		}

		public override int GetHashCode()
		{
			// The cast keeps only the low 32 bits of the id; equal ids still hash equally.
			return (int) id;
		}

		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			if (!(o is SolutionReplications))
			{
				return false;
			}

			SolutionReplications obj = (SolutionReplications)o;
			return id == obj.id;
		}
	}
}
