using System.Numerics;

namespace Optimization
{
	/// <summary>
	/// Offers the design stage a two-level orthogonal array L4, L8, L16, ... (the level of run r
	/// in column c is the parity of the bits of r AND c), the smallest with a column for every
	/// free variable.
	/// </summary>
	internal class ExperimentSource : TemplateMatcher
	{
		internal ExperimentSource(SearchEngine def) : base(def)
		{
			int runs = 4;
			while (runs - 1 < def.FreeVariableIndices.Length)
			{
				runs *= 2;
			}
			Template design = new Template(runs - 1, 2, false);
			for (int r = 0; r < runs; r++)
			{
				char[] row = new char[runs - 1];
				for (int c = 1; c < runs; c++)
				{
					row[c - 1] = (char)('0' + BitOperations.PopCount((uint)(r & c)) % 2);
				}
				design.AddRow(new string(row));
			}
			Candidates.Add(design);
		}
	}
}
