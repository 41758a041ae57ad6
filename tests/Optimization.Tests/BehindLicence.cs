using System.Reflection;
using com.qualavan.optquest;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>
	/// Begins a run behind the licence check, as PROJECT.md describes: OptimizationWrapper.Initialize throws -5000 at
	/// CheckLicense (after the product's penalty delay), then the statements that follow CheckLicense in Initialize
	/// run here, in their order. The job's own public call (Optimize...) then finds the wrapper initialized.
	/// </summary>
	internal static class BehindLicence
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		/// <summary>Begins behind the check and gives the wrapper's engine.</summary>
		internal static SearchEngine Begin(COptQuestOptimization optimization)
		{
			OptimizationWrapper wrapper = optimization.Wrapper;
			COptQuestException refused = Assert.Throws<COptQuestException>(() => wrapper.Initialize());
			Assert.Equal(-5000, refused.ErrorNumber());
			SearchEngine context = Context(wrapper);
			context.CreateOrConstraintVariables();
			context.AssignPermutationGroups();
			context.ClassifyConstraints();
			context.FinalizeModel();
			context.ClearChangedFlags();
			typeof(OptimizationWrapper).GetMethod("CreateSearchAlgorithm", Any).Invoke(wrapper, null);
			context.CreatePools();
			typeof(OptimizationWrapper).GetMethod("ReloadSeedSolutions", Any).Invoke(wrapper, null);
			return context;
		}

		internal static SearchEngine Context(OptimizationWrapper wrapper)
		{
			return (SearchEngine)typeof(OptimizationWrapper).GetField("Context", Any).GetValue(wrapper);
		}

		/// <summary>OptQuestServer.Optimize sets the evaluators before it optimizes; so does this, then begins.</summary>
		internal static void Begin(OptQuestServer server)
		{
			COptQuestOptimization optimization = Optimization(server);
			optimization.SetEvaluate((int)typeof(OptQuestServer).GetField("numEvaluators", Any).GetValue(server));
			Begin(optimization);
		}

		internal static COptQuestOptimization Optimization(OptQuestServer server)
		{
			return (COptQuestOptimization)typeof(OptQuestServer).GetField("theOpt", Any).GetValue(server);
		}
	}
}
