using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// Maps a solution onto the linear constraints, with the zero-one variables kept
	/// binary (hr(true)) or relaxed to the range [0,1] (hr(false)).
	/// </summary>
	internal class BinaryTester : SolutionMapper
	{
		internal BinaryTester(SearchEngine def, string mapperName) : base(def, mapperName)
		{
		}

		internal virtual void hr(bool binary)
		{
			foreach (COptQuestVariable variable in variables)
			{
				if (variable.isZeroOne())
				{
					afa(variable.getNetlipID(), binary);
				}
			}
		}
	}
}
