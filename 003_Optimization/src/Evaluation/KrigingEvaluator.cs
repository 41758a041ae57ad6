using System.Collections.Generic;
using com.qualavan.optquest.heatmap;
using Optimization;

namespace Evaluation
{
	/// <summary>
	/// Solution generator based on kriging. This build generates no solutions.
	/// </summary>
	internal class KrigingEvaluator : SolutionGenerator
	{
		/// <summary>
		/// Constructor. </summary>
		/// <param name="candidates"> Candidate points </param>
		/// <param name="revisitCriterias"> Criteria for revisiting points </param>
		/// <param name="evaluators"> Kriging evaluators </param>
		/// <param name="dimIdxs"> Dimension indexes </param>
		/// <param name="def"> Optimization definition </param>
		/// <param name="varPrecision"> Precision to use for floating point variables. </param>
		internal KrigingEvaluator(eu candidates, ev revisitCriterias, COptQuestKrigEvaluator[] evaluators, IList<int> dimIdxs, SearchEngine def, double varPrecision) : base(def, varPrecision)
		{
		}

		/// <summary>
		/// Should this solver be called? </summary>
		/// <returns> Always true </returns>
		protected internal override bool TryGenerate()
		{
			return true;
		}

		/// <summary>
		/// Generate solutions. </summary>
		public override void Generate()
		{
		}

		/// <summary>
		/// Called when a solution was evaluated. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnEvaluated(Solution s)
		{
		}

		/// <summary>
		/// Called when a solution was revisited. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnRevisited(Solution s)
		{
		}

		/// <summary>
		/// Called when a solution was rejected. </summary>
		/// <param name="s"> The solution </param>
		public virtual void OnRejected(Solution s)
		{
		}
	}
}
