using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// Maps a solution onto the linear constraints, with the zero-one variables kept
	/// binary (SetZeroOneVariablesInteger(true)) or relaxed to the range [0,1] (SetZeroOneVariablesInteger(false)).
	/// </summary>
	internal class BinaryTester : SolutionMapper
	{
		internal BinaryTester(SearchEngine def, string mapperName) : base(def, mapperName)
		{
		}

		internal virtual void SetZeroOneVariablesInteger(bool binary)
		{
			foreach (COptQuestVariable variable in variables)
			{
				if (variable.isZeroOne())
				{
					SetVariableInteger(variable.getNetlipID(), binary);
				}
			}
		}
	}
}
