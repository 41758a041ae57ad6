/*
 * Adapts the optimization base class by forwarding its three solution callbacks unchanged to the
 * server given at construction.
 */
namespace qualavan.optquest
{
	class COMOptimization : com.qualavan.optquest.COptQuestOptimization
	{
		private OptQuestServer server;

		public COMOptimization(OptQuestServer server)
		{
			// Stored unchecked; a null server fails only when the first callback runs.
			this.server = server;
		}

		public override void Evaluate(com.qualavan.optquest.COptQuestSolution solution)
		{
			server.EvaluateEvent(solution);
		}

		public override void MonitorStatus(com.qualavan.optquest.COptQuestSolution solution)
		{
			server.MonitorStatusEvent(solution);
		}

		public override void EfficientFrontier(com.qualavan.optquest.COptQuestSolution solution)
		{
			server.EfficientFrontierEvent(solution);
		}
	}
}
