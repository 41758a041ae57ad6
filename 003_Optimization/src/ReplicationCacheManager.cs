/*
 * Schedules replications for a kriging-based search. A solution whose replication id exceeds the
 * minimum replication count goes straight into a free evaluation slot. Any other candidate is
 * queued back and handed out through the base class, which numbers iterations and queues their
 * replications. The KrigingEvaluator is fetched from the search algorithm on the first request and
 * is told of each solution handed out by the base path, each rejection and each received result.
 * Extra replications are merged into the elite pool's entry for their iteration; ordinary ones are
 * aggregated in replicatingSolutions until they complete.
 */
using System.Collections.Generic;
using Evaluation;

namespace Optimization
{
	internal class ReplicationCacheManager : SolutionManagerBase
	{
		internal KrigingEvaluator solutionTracker;

		/// <summary>
		/// Staggering is switched off here even when the base constructor enabled it, so iteration
		/// windows do not limit this manager.
		/// </summary>
		internal ReplicationCacheManager(SearchEngine oqDefinition) : base(oqDefinition)
		{
			replicatingSolutions = new Dictionary<int, Solution>();
			replicationCount = definition.GetReplicationSettings().GetMinReplications();
			staggeredReplication = false;
		}

		internal override com.qualavan.optquest.COptQuestSolution GetNewSolution()
		{
			if (definition.IsStopFlagSet())
			{
				ResetSolutions();
				return null;
			}

			if (solutionTracker == null)
			{
				// GetNewSolution requires the search algorithm to be a KrigingOptimizer; the cast
				// throws InvalidCastException for any other type.
				KrigingOptimizer krigingOptimizer = (KrigingOptimizer)definition.GetSearchAlgorithm();
				solutionTracker = krigingOptimizer.GetKrigingEvaluator();
			}

			int? slotIndex = NextFreeIndex();
			if (!slotIndex.HasValue)
			{
				return null;
			}

			Solution candidate = NextSolutionToEvaluate();
			if (candidate == null)
			{
				return null;
			}

			// An extra replication already carries its iteration. While paused it goes back on the
			// queue; otherwise it takes the free slot without passing through the base class's
			// iteration numbering.
			if (IsExtraReplication(candidate))
			{
				if (definition.IsPauseFlagSet())
				{
					QueueSolution(candidate);
					return null;
				}

				candidate.setEvaluationIndex(slotIndex);
				candidate.clearEvaluated();
				evaluatingSolutions[slotIndex.Value] = candidate;
				com.qualavan.optquest.COptQuestSolution oQSolution = new com.qualavan.optquest.COptQuestSolution(candidate);
				LogState("getNewSolution():");
				return oQSolution;
			}

			// Requeuing hands the choice back to base.GetNewSolution, which rereads the queues,
			// numbers new iterations and queues their remaining replications.
			QueueSolution(candidate);
			com.qualavan.optquest.COptQuestSolution nextSolution = base.GetNewSolution();
			if (nextSolution != null)
			{
				Solution nextRefSol = nextSolution.solution;
				solutionTracker.OnEvaluated(nextRefSol);
			}

			return nextSolution;
		}

		internal override void ReceiveEvaluatedSolution(com.qualavan.optquest.COptQuestSolution oqSol, OptimizationWrapper optQuest)
		{
			Solution solution = oqSol.solution;
			solution.setEvaluated();

			if (solution.isRejected())
			{
				RemoveRejected(solution);
				definition.GetElitePool().AddRejectedSolution(solution);
				optQuest.ReportStatus(new com.qualavan.optquest.COptQuestSolution(solution));
				solutionTracker.OnRejected(solution);
				return;
			}

			solution.completeEvaluation();
			// The tracker sees the result before the slot is freed and before aggregation.
			solutionTracker.OnRevisited(solution);
			evaluatingSolutions[solution.getEvaluationIndex().Value] = null;

			if (IsExtraReplication(solution))
			{
				// The elite pool entry for the iteration is unlocked only for the merge and locked
				// again afterwards. When no entry exists, the result is dropped after the status
				// steps above.
				Solution dup = definition.GetElitePool().GetByIteration(solution.getIteration());
				if (dup != null)
				{
					dup.unlock();
					dup.aggregateReplicationSolutions(solution);
					dup.setReplicationId(solution.getReplicationId());
					dup.@lock();
					optQuest.ReportStatus(new com.qualavan.optquest.COptQuestSolution(dup));
				}
			}
			else
			{
				Solution val = null;
				replicatingSolutions.TryGetValue(solution.getIteration(), out val);
				if (val == null)
				{
					replicatingSolutions[solution.getIteration()] = solution;
					val = solution;
				}

				val.aggregateReplicationSolutions(solution);
				// Both tests must pass: the count must reach the minimum and the aggregate's own
				// completeness test must hold. Otherwise the aggregate stays in
				// replicatingSolutions and waits for more results.
				if (AllReplicationsDone(val) && val.replicationsComplete())
				{
					val.setEvaluated();
					AddToBest(val);
					CheckCompleted(val);
					replicatingSolutions.Remove(val.getIteration());
					LogState("completeEvaluation(): ");
				}

				val.setReplicationId(solution.getReplicationId());
				optQuest.ReportStatus(new com.qualavan.optquest.COptQuestSolution(val));
			}
		}

		/// <summary>
		/// Always true; completion here is decided in ReceiveEvaluatedSolution through
		/// replicationsComplete.
		/// </summary>
		protected internal override bool IsReplicationComplete(Solution repSol)
		{
			return true;
		}

		private bool IsExtraReplication(Solution sol)
		{
			// Ids start at 1. With a minimum of 3, ids 1 to 3 are ordinary and id 4 or higher is
			// extra.
			return sol.getReplicationId() > replicationCount;
		}

		internal virtual bool ContainsSolution(Solution sol)
		{
			return evaluatingSolutions.Contains(sol);
		}
	}
}
