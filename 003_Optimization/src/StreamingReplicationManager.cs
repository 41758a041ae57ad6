/*
 * Hands out solutions and collects replication results one at a time. Each new solution starts as
 * replication 1 of a fresh iteration. After each result, the aggregate either completes or queues
 * exactly one next replication that keeps the same process id. Completion uses the solution's own
 * test, made stricter so that termination reason 2 completes only on a multiple of batchSize
 * replications. Completed aggregates go to the elite pool and the completed buffer, then are
 * released through the base's staggered or immediate path.
 */
namespace Optimization
{
	internal class StreamingReplicationManager : SolutionManagerBase
	{
		private int batchSize;

		internal StreamingReplicationManager(SearchEngine oqDefinition) : base(oqDefinition)
		{
			batchSize = oqDefinition.GetReplicationSettings().GetBatchSize();
		}

		internal override com.qualavan.optquest.COptQuestSolution GetNewSolution()
		{
			if (definition.IsStopFlagSet())
			{
				ResetSolutions();
				return null;
			}

			int? freeIndex = NextFreeIndex();
			if (!freeIndex.HasValue)
			{
				return null;
			}

			Solution candidate = NextSolutionToEvaluate();
			if (candidate == null)
			{
				return null;
			}

			// Unlike the base class, no further replications are queued when an iteration starts;
			// they are created one by one as results arrive.
			if (candidate.getReplicationId() == 0)
			{
				if (IsIterationLimitReached() || definition.CurrentIteration + 1 > upperIteration)
				{
					QueueSolution(candidate);
					return null;
				}

				if (staggeredReplication && definition.CurrentIteration + 1 > upperIteration)
				{
					QueueSolution(candidate);
					return null;
				}

				definition.CurrentIteration++;
				candidate.setReplicationId(1);
				candidate.setIteration(definition.CurrentIteration);
			}

			candidate.setEvaluationIndex(freeIndex);
			// The process id is the slot index plus one, so slot 0 gives 1; later replications
			// inherit it.
			candidate.setPID(freeIndex.Value + 1);
			evaluatingSolutions[freeIndex.Value] = candidate;
			com.qualavan.optquest.COptQuestSolution oQSolution = new com.qualavan.optquest.COptQuestSolution(candidate);
			LogState("getNewSolution():");
			return oQSolution;
		}

		internal override void ReceiveEvaluatedSolution(com.qualavan.optquest.COptQuestSolution oqSol, OptimizationWrapper optQuest)
		{
			Solution solution = oqSol.solution;
			solution.setEvaluated();

			if (solution.isRejected())
			{
				RejectSolution(solution);
				optQuest.ReportStatus(oqSol);
				return;
			}

			solution.completeEvaluation();
			evaluatingSolutions[solution.getEvaluationIndex().Value] = null;
			Solution aggregateSolution = null;
			replicatingSolutions.TryGetValue(solution.getIteration(), out aggregateSolution);
			if (aggregateSolution == null)
			{
				replicatingSolutions.Add(solution.getIteration(), solution);
				aggregateSolution = solution;
			}

			aggregateSolution.aggregateReplicationSolutions(solution);
			com.qualavan.optquest.COptQuestSolution oQSolution;
			if (IsReplicationComplete(aggregateSolution))
			{
				aggregateSolution.setEvaluated();
				aggregateSolution.setReplicationId(aggregateSolution.replicationCount());
				StoreCompleted(aggregateSolution);
				AddToBest(aggregateSolution);
				CheckCompleted(aggregateSolution);
				replicatingSolutions.Remove(aggregateSolution.getIteration());
				ReleaseCompleted();
				LogState("completeEvaluation(): ");
			}
			else
			{
				// The next replication takes id count + 1, the same iteration and PID, and a new
				// SolutionInfo carrying only the algorithm. QueueSolution therefore routes it by
				// the same algorithm test as the aggregate.
				Solution replication = new Solution(definition, aggregateSolution);
				replication.setIteration(solution.getIteration());
				replication.setReplicationId(aggregateSolution.replicationCount() + 1);
				replication.setPID(solution.getPID().Value);
				if (aggregateSolution.getSolutionInfo() != null)
				{
					replication.setSolutionInfo(new SolutionInfo(aggregateSolution.getSolutionInfo().GetAlgorithm()));
				}

				QueueSolution(replication);
			}

			aggregateSolution.setReplicationId(solution.getReplicationId());
			oQSolution = new com.qualavan.optquest.COptQuestSolution(aggregateSolution);
			optQuest.ReportStatus(oQSolution);
		}

		protected internal override bool IsReplicationComplete(Solution repSol)
		{
			bool complete = repSol.replicationsComplete();
			// Example: with batchSize 5 and reason 2 after 7 replications, 7 % 5 = 2, so the
			// reason is reset to 0 and another replication is queued. At 10 replications the
			// aggregate completes.
			if (complete && repSol.getTerminationReason() == 2 && repSol.replicationCount() % batchSize != 0)
			{
				repSol.setTerminationReason(0);
				complete = false;
			}

			return complete;
		}
	}
}
