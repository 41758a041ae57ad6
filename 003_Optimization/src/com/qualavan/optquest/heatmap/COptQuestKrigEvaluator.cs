namespace com.qualavan.optquest.heatmap
{
	/// <summary>
	/// Kriging evaluator used by the heat map support.
	/// </summary>
	public class COptQuestKrigEvaluator
	{
		/// <summary>
		/// Constructor. </summary>
		public COptQuestKrigEvaluator()
		{
		}
	}
}
