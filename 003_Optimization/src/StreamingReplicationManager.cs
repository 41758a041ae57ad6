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

			int? num = NextFreeIndex();
			if (!num.HasValue)
			{
				return null;
			}

			Solution candidate = NextSolutionToEvaluate();
			if (candidate == null)
			{
				return null;
			}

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

			candidate.setEvaluationIndex(num);
			candidate.setPID(num.Value + 1);
			evaluatingSolutions[num.Value] = candidate;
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
			evaluatingSolutions[solution.getParallelIndex().Value] = null;
			Solution val = null;
			replicatingSolutions.TryGetValue(solution.getIteration(), out val);
			if (val == null)
			{
				replicatingSolutions.Add(solution.getIteration(), solution);
				val = solution;
			}

			val.aggregrateReplicationSolutions(solution);
			com.qualavan.optquest.COptQuestSolution oQSolution;
			if (IsReplicationComplete(val))
			{
				val.setEvaluated();
				val.setReplicationId(val.replicationCount());
				StoreCompleted(val);
				AddToBest(val);
				CheckCompleted(val);
				replicatingSolutions.Remove(val.getIteration());
				ReleaseCompleted();
				LogState("completeEvaluation(): ");
			}
			else
			{
				Solution replication = new Solution(definition, val);
				replication.setIteration(solution.getIteration());
				replication.setReplicationId(val.replicationCount() + 1);
				replication.setPID(solution.getPID().Value);
				if (val.getSolutionInfo() != null)
				{
					replication.setSolutionInfo(new SolutionInfo(val.getSolutionInfo().GetAlgorithm()));
				}

				QueueSolution(replication);
			}

			val.setReplicationId(solution.getReplicationId());
			oQSolution = new com.qualavan.optquest.COptQuestSolution(val);
			optQuest.ReportStatus(oQSolution);
		}

		protected internal override bool IsReplicationComplete(Solution repSol)
		{
			bool flag = repSol.replicationsComplete();
			if (flag && repSol.getTerminationReason() == 2 && repSol.replicationCount() % batchSize != 0)
			{
				repSol.setTerminationReason(0);
				flag = false;
			}

			return flag;
		}
	}
}
