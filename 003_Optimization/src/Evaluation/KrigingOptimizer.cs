using Optimization;

namespace Evaluation
{
	/// <summary>
	/// Search algorithm based on kriging. This build provides no search steps
	/// and reports itself as finished at once.
	/// </summary>
	internal class KrigingOptimizer : SearchAlgorithm
	{
		/// <summary>
		/// Constructor. </summary>
		/// <param name="optQuestDef"> Optimization definition </param>
		public KrigingOptimizer(SearchEngine optQuestDef) : base(optQuestDef)
		{
		}

		/// <summary>
		/// Prepare the algorithm. </summary>
		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Called when the algorithm begins. </summary>
		protected internal override void OnBegin()
		{
		}

		/// <summary>
		/// Whether the algorithm is done. </summary>
		/// <returns> Always true </returns>
		protected internal override bool IsFinished()
		{
			return true;
		}

		/// <summary>
		/// Create the kriging evaluator. </summary>
		/// <returns> Always null </returns>
		public virtual KrigingEvaluator CreateKrigingEvaluator()
		{
			return null;
		}
	}
}
