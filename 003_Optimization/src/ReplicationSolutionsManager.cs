/*
 * Runs the additional-replications phase. InitializeReplications must run first. It fills a
 * tail-sorted queue with the best elite solutions, plus the extra copies each one needs to reach
 * the raised minimum replication count. GetNewSolution hands those entries out one per free slot.
 * Once the queue is empty, it requests a pause with termination reason 6. Results are aggregated
 * per iteration in replicatingSolutions. Once complete, they are stored and then cleared straight
 * away instead of being released to the search algorithm.
 */
using System;

namespace Optimization
{
	internal class ReplicationSolutionsManager : SolutionManagerBase
	{
		internal SolutionManager replicationSolutions;

		internal ReplicationSolutionsManager(SearchEngine oqDefinition) : base(oqDefinition)
		{
			searchMode = OptimizationWrapper.RunPhase.AdditionalReplications;
		}

		internal virtual void InitializeReplications()
		{
			replicationSolutions = new SolutionManager(definition, "ReplicationSolutions", SolutionManager.SortType.SORT_TAIL);
			ReplicationSettings replicationSettings = definition.GetReplicationSettings();
			// AddReplications runs before the minimum is read, so replicationCount is the raised
			// target.
			definition.GetReplicationSettings().AddReplications();
			replicationCount = replicationSettings.GetMinReplications();
			int num = replicationSettings.GetBestNSolutions();
			// A zero or negative best-N setting replicates every solution in the elite pool.
			if (num <= 0)
			{
				num = definition.GetElitePool().GetTotalCount();
			}

			for (int i = 1; i <= num; i++)
			{
				Solution solution = definition.GetElitePool().GetNthBest(i);
				// Example: with 2 existing replications and a target of 5, the original is
				// requeued as id 3 and copies with ids 4 and 5 are added. With 5 or more, only the
				// original is requeued, with id one past its count.
				int existingReplications = solution.replicationCount();
				// Resetting the termination reason and the evaluated flag marks the elite solution
				// as unfinished again.
				solution.setTerminationReason(0);
				solution.clearEvaluated();
				solution.setReplicationId(existingReplications + 1);
				replicationSolutions.AddSolution(solution);
				for (int j = existingReplications + 2; j <= replicationCount; j++)
				{
					Solution solution2 = new Solution(definition, solution);
					solution2.setIteration(solution.getIteration());
					solution2.setReplicationId(j);
					solution2.clearEvaluated();
					// Copies share the original's iteration and solution info, so their results
					// aggregate under the same iteration key.
					solution2.setSolutionInfo(solution.getSolutionInfo());
					replicationSolutions.AddSolution(solution2);
				}
			}
		}

		private void PrintReplicationSolutions()
		{
			System.Console.WriteLine("replicationSolutions");
			
			foreach (Solution item in replicationSolutions.GetSolutions())
			{
				System.Console.WriteLine("     Iteration " + item.getIteration() + "(" + item.getReplicationId() + ")");
			}
		}

		internal override com.qualavan.optquest.COptQuestSolution GetNewSolution()
		{
			if (definition.IsStopFlagSet())
			{
				return null;
			}

			int? num = NextFreeIndex();
			if (!num.HasValue)
			{
				return null;
			}

			// An empty queue ends the phase: a pause is requested, termination reason 6 is
			// recorded and no solution is returned.
			if (replicationSolutions.GetCount() == 0)
			{
				definition.RequestPause();
				definition.SetTerminationReason(6);
				return null;
			}

			// No iteration numbering happens here; iterations and replication ids were fixed in
			// InitializeReplications.
			Solution solution = replicationSolutions.RemoveSolutionFromHead();
			solution.setEvaluationIndex(num);
			evaluatingSolutions[num.Value] = solution;
			return new com.qualavan.optquest.COptQuestSolution(solution);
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
			Solution val = null;
			replicatingSolutions.TryGetValue(solution.getIteration(), out val);
			if (val == null)
			{
				replicatingSolutions.Add(solution.getIteration(), solution);
				val = solution;
			}

			val.aggregateReplicationSolutions(solution);
			if (IsReplicationComplete(val))
			{
				val.setEvaluated();
				// The id is set to the total count while storing. It is then reset below to the id
				// of the result just received, for the status report.
				val.setReplicationId(val.replicationCount());
				StoreCompleted(val);
				replicatingSolutions.Remove(val.getIteration());
				// Clearing right after storing keeps completedSolutions empty, so completed
				// aggregates in this phase are not passed to the search algorithm.
				ClearCompleted();
				LogState("completeEvaluation(): ");
			}

			val.setReplicationId(solution.getReplicationId());
			com.qualavan.optquest.COptQuestSolution solution2 = new com.qualavan.optquest.COptQuestSolution(val);
			optQuest.ReportStatus(solution2);
		}
	}
}
