using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
	/// <summary>
	/// Rebuilds the list of linear constraints before a run. This build keeps every constraint
	/// as it is and makes no temporary constraint.
	/// </summary>
	internal class ConstraintReducer
	{
		internal ConstraintReducer(SearchEngine def)
		{
		}

		internal virtual void Reduce(IList<COptQuestConstraint> constraints, IList<COptQuestConstraint> reduced, IList<COptQuestConstraint> temporary)
		{
			foreach (COptQuestConstraint constraint in constraints)
			{
				reduced.Add(constraint);
			}
		}
	}
}
