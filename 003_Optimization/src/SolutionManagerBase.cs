/*
 * Tracks solutions through parallel evaluation. evaluatingSolutions holds one slot per evaluator.
 * replicatingSolutions gathers per-iteration aggregates while replication results arrive.
 * completedSolutions buffers finished aggregates until they are handed to the search algorithm.
 * GetNewSolution pulls from the suggested queue, then the unevaluated queue, numbers new
 * iterations and queues their other replications. ReceiveEvaluatedSolution aggregates results,
 * queues one more replication when needed and releases completed ones. With staggered replication,
 * iterations run in windows of maxParallel and are released in iteration order only when a window
 * is done.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using com.qualavan.optquest;

namespace Optimization
{
	internal class SolutionManagerBase
	{
		protected internal bool traceEnabled;
		protected internal IList<Solution> evaluatingSolutions;
		protected internal IList<Solution> completedSolutions;
		/// <summary>
		/// Inclusive window of iteration numbers allowed to start while staggered. Unstaggered, the
		/// upper bound stays int.MaxValue, so only the iteration limit applies.
		/// </summary>
		protected internal int lowestIteration;
		protected internal int upperIteration = int.MaxValue;
		/// <summary>
		/// Slot where the free-slot scan starts; NextFreeIndex leaves it on the slot it returns.
		/// </summary>
		protected internal int nextSlot;
		protected internal SearchEngine definition;
		private bool finalized;
		protected internal bool staggeredReplication;
		protected internal int maxParallel = -1;
		protected internal OptimizationWrapper.RunPhase searchMode;
		/// <summary>
		/// Per-iteration aggregates still collecting replication results, keyed by iteration
		/// number.
		/// </summary>
		protected internal IDictionary<int, Solution> replicatingSolutions;
		/// <summary>
		/// Minimum replications per iteration; 1 when replications are off.
		/// </summary>
		protected internal int replicationCount;
		protected internal bool debugging;
		private bool finishRequested;

		internal SolutionManagerBase(SearchEngine oqDefinition)
		{
			definition = oqDefinition;
			int evaluatorCount = definition.GetEvaluatorCount();
			finalized = definition.IsEvaluatorCountSet();
			// At least one slot: an evaluator count of 0 gives 1, and 4 gives 4.
			maxParallel = System.Math.Max(1, evaluatorCount);
			if (maxParallel > 1)
			{
				// Staggering needs more than one slot and a disabled semaphore.
				staggeredReplication = definition.IsSemaphoreDisabled();
			}

			completedSolutions = new List<Solution>(maxParallel);
			evaluatingSolutions = new List<Solution>(maxParallel);
			// Both lists are pre-filled with nulls so slots can be assigned by index; null marks a
			// free slot.
			for (int i = 0; i < maxParallel; i++)
			{
				completedSolutions.Add(null);
				evaluatingSolutions.Add(null);
			}

			if (staggeredReplication)
			{
				lowestIteration = 1;
				// The first window covers iterations 1 to maxParallel, for example 1 to 4 with
				// four slots.
				upperIteration = maxParallel;
			}

			searchMode = OptimizationWrapper.RunPhase.Search;
			replicatingSolutions = new ConcurrentDictionary<int, Solution>();
			if (definition.UseReplications)
			{
				replicationCount = definition.GetReplicationSettings().GetMinReplications();
			}
			else
			{
				replicationCount = 1;
			}
		}

		internal virtual OptimizationWrapper.RunPhase GetSearchMode()
		{
			return searchMode;
		}

		internal virtual void ExpandSlots(int numEvals)
		{
			int count = evaluatingSolutions.Count;
			if (numEvals > count)
			{
				nextSlot = 0;
				// Growing resets nextSlot and appends nulls to both lists until they hold
				// numEvals; 2 slots grown to 5 adds three each. Shrinking throws error -11103.
				for (int i = count + 1; i <= numEvals; i++)
				{
					evaluatingSolutions.Add(null);
					completedSolutions.Add(null);
				}
			}
			else if (numEvals < count)
			{
				throw new COptQuestException(-11103, 0, "");
			}
		}

		internal virtual bool IsFinalized()
		{
			return finalized;
		}

		internal virtual void MarkFinalized()
		{
			finalized = true;
		}

		internal virtual int GetSlotCount()
		{
			return evaluatingSolutions.Count;
		}

		internal virtual bool IsLargeParallel()
		{
			if (evaluatingSolutions.Count >= definition.SearchParameters.LARGEPARALLEL)
			{
				return true;
			}

			return false;
		}

		internal virtual bool HasOpenSlots()
		{
			if (definition.IsStopFlagSet())
			{
				// While stopping, a slot counts as open only once no iteration is still collecting
				// replications.
				return replicatingSolutions.Count == 0;
			}

			// Any busy slot or pending aggregate means no open slots, so true is returned only
			// when the manager is idle.
			if (HasActiveSolutions())
			{
				return false;
			}

			// When paused with staggering, completed solutions not yet released also hold the
			// slots closed.
			if (definition.IsPauseFlagSet() && staggeredReplication)
			{
				foreach (Solution item in completedSolutions)
				{
					if (item != null)
					{
						return false;
					}
				}
			}

			return true;
		}

		internal virtual com.qualavan.optquest.COptQuestSolution GetNewSolution()
		{
			if (definition.IsStopFlagSet())
			{
				return null;
			}

			int? freeSlot = NextFreeIndex();
			if (!freeSlot.HasValue)
			{
				return null;
			}

			Solution candidate = NextSolutionToEvaluate();
			if (candidate == null)
			{
				return null;
			}

			// Replication id 0 marks a solution never started. It gets the next iteration number
			// and becomes replication 1. Replications replicationCount down to 2 are then each
			// inserted at a queue head, so within one queue they come out as 2, 3 and so on.
			if (candidate.getReplicationId() == 0)
			{
				if (IsIterationLimitReached() || definition.CurrentIteration + 1 > upperIteration)
				{
					// A refused candidate goes back to the head of its queue, so it is picked
					// first on the next call.
					QueueSolution(candidate);
					return null;
				}

				definition.CurrentIteration++;
				candidate.setReplicationId(1);
				candidate.setIteration(definition.CurrentIteration);
				for (int replicationId = replicationCount; replicationId >= 2; replicationId--)
				{
					Solution solution = CreateReplication(candidate, replicationId);
					QueueSolution(solution);
				}
			}
			else if (candidate.getIteration() > definition.CurrentIteration)
			{
				definition.CurrentIteration = candidate.getIteration();
			}

			candidate.setEvaluationIndex(freeSlot);
			evaluatingSolutions[freeSlot.Value] = candidate;
			com.qualavan.optquest.COptQuestSolution oQSolution = new com.qualavan.optquest.COptQuestSolution(candidate);
			LogState("getNewSolution():");
			return oQSolution;
		}

		internal virtual void ReceiveEvaluatedSolution(com.qualavan.optquest.COptQuestSolution oqSol, OptimizationWrapper optQuest)
		{
			Solution solution = oqSol.solution;
			solution.setEvaluated();

			if (solution.isRejected())
			{
				RejectSolution(solution);
				optQuest.ReportStatus(oqSol);
				return;
			}

			evaluatingSolutions[solution.getEvaluationIndex().Value] = null;
			solution.completeEvaluation();
			Solution aggregate = null;
			// The first result becomes the aggregate itself, and aggregateReplicationSolutions
			// then folds each result, that first one included, into it.
			replicatingSolutions.TryGetValue(solution.getIteration(), out aggregate);
			if (aggregate == null)
			{
				replicatingSolutions.Add(solution.getIteration(), solution);
				aggregate = solution;
			}

			aggregate.aggregateReplicationSolutions(solution);
			com.qualavan.optquest.COptQuestSolution oQSolution;
			// Nothing is decided until replicationCount results have arrived. If the aggregate
			// then fails its own completeness test, one more replication is queued with id count +
			// 1. For example, with a minimum of 3, an incomplete aggregate after 3 results queues
			// replication 4.
			if (AllReplicationsDone(aggregate))
			{
				if (IsReplicationComplete(aggregate))
				{
					aggregate.setEvaluated();
					aggregate.setReplicationId(aggregate.replicationCount());
					StoreCompleted(aggregate);
					AddToBest(aggregate);
					CheckCompleted(aggregate);
					replicatingSolutions.Remove(aggregate.getIteration());
					// The multi-objective frontier is updated only with completed aggregates.
					if (definition.GetObjective() is COptQuestFrontierMultiObjective)
					{
						((COptQuestFrontierMultiObjective)definition.GetObjective()).UpdateFrontier(aggregate);
					}

					ReleaseCompleted();
					LogState("completeEvaluation(): ");
				}
				else
				{
					Solution value = CreateReplication(aggregate, aggregate.replicationCount() + 1);
					QueueSolution(value);
				}
			}

			// The reported status carries the id of the result just received, not the aggregate's
			// count.
			aggregate.setReplicationId(solution.getReplicationId());
			oQSolution = new com.qualavan.optquest.COptQuestSolution(aggregate);
			optQuest.ReportStatus(oQSolution);
		}

		protected internal virtual void RejectSolution(Solution sol)
		{
			// A rejected solution still goes to the elite pool and triggers a release, so a
			// staggered window can finish with it counted.
			sol.setEvaluated();
			RemoveRejected(sol);
			AddToBest(sol);
			ReleaseCompleted();
		}

		private Solution CreateReplication(Solution originalSol, int replicationId)
		{
			Solution replication = new Solution(definition, originalSol);
			replication.setIteration(originalSol.getIteration());
			replication.setReplicationId(replicationId);
			return replication;
		}

		private void PrintMonitorStatus(com.qualavan.optquest.COptQuestSolution sol)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("MonitorStatus: iteration " + sol.GetIteration());
			stringBuilder.Append("(" + sol.GetReplication() + ")");
			if (sol.IsLastReplication())
			{
				stringBuilder.Append(" is last replication");
			}

			stringBuilder.Append(" <");
			foreach (double item in sol.GetReplicationValues((COptQuestSingleObjective)definition.GetObjective()))
			{
				stringBuilder.Append(item + ", ");
			}

			stringBuilder.Append(">");
			Console.WriteLine(stringBuilder.ToString());
		}

		protected internal virtual bool IsReplicationComplete(Solution repSol)
		{
			return repSol.replicationsComplete();
		}

		protected internal virtual void RemoveRejected(Solution sol)
		{
			// Every queued solution of the rejected iteration is dropped. Running solutions of
			// other replications of that iteration are marked user-rejected. Only the slot of the
			// matching replication is freed here.
			RemoveFromQueues(sol);
			List<int> list = new List<int>();
			foreach (Solution item in evaluatingSolutions)
			{
				if (item == null)
				{
					continue;
				}

				if (item.getIteration() == sol.getIteration())
				{
					if (item.getReplicationId() == sol.getReplicationId())
					{
						list.Add(sol.getEvaluationIndex().Value);
					}
					else
					{
						item.setUserRejected();
					}
				}
			}

			foreach (int item2 in list)
			{
				evaluatingSolutions[item2] = null;
			}

			Solution aggregate = null;
			replicatingSolutions.TryGetValue(sol.getIteration(), out aggregate);
			// If aggregation had started, the aggregate is stored as completed in place of the
			// rejected replication; otherwise the rejected solution itself is stored.
			if (aggregate != null)
			{
				replicatingSolutions.Remove(sol.getIteration());
				aggregate.setEvaluated();
				StoreCompleted(aggregate);
			}
			else
			{
				sol.setEvaluated();
				StoreCompleted(sol);
			}
		}

		private void RemoveFromQueues(Solution sol)
		{
			RemoveFromQueues(definition.GetUnevaluatedSolutions(), sol);
			RemoveFromQueues(definition.GetSuggestedSolutions(), sol);
		}

		private void RemoveFromQueues(SolutionManager2 queue, Solution sol)
		{
			// Matches are gathered first and then removed from the queue's own list, so the list
			// is not changed while it is being enumerated.
			IList<Solution> val = queue.solutions.GetSolutions();
			IList<Solution> list = new List<Solution>();
			foreach (Solution item in val)
			{
				if (item.getIteration() == sol.getIteration())
				{
					list.Add(item);
				}
			}

			if (list.Count > 0)
			{
				CollectionUtil.RemoveAll<Solution>(val, list);
			}
		}

		protected internal virtual void ResetSolutions()
		{
			// Running solutions return to the head of the unevaluated queue, and the iteration
			// counter falls back to the elite pool's total count.
			for (int i = 0; i < evaluatingSolutions.Count; i++)
			{
				Solution val = evaluatingSolutions[i];
				if (val != null)
				{
					definition.GetUnevaluatedSolutions().InsertSolutionAtHead(val);
					evaluatingSolutions[i] = null;
				}
			}

			definition.CurrentIteration = definition.GetElitePool().GetTotalCount();
			if (staggeredReplication)
			{
				// The window moves to the next block: with four slots, 5 to 8 becomes 9 to 12.
				lowestIteration = upperIteration + 1;
				upperIteration = lowestIteration + maxParallel - 1;
			}

			ClearCompleted();
		}

		protected internal virtual void CheckCompleted(Solution sol)
		{
			if (!debugging)
			{
				return;
			}

			if (sol.getIteration() < lowestIteration || sol.getIteration() > upperIteration)
			{
				Console.WriteLine("addToCompleted() Solution does not belong in set. " + sol.getIteration());
			}

			if (!sol.isEvaluated())
			{
				Console.WriteLine("sanityCheck: ERROR: isEvaluated() is false");
			}

			if (sol.getTerminationReason() == 0)
			{
				Console.WriteLine("sanityCheck: ERROR: termination reason is wrong.");
			}
		}

		protected internal virtual bool AllReplicationsDone(Solution sol)
		{
			Solution aggregate = null;
			replicatingSolutions.TryGetValue(sol.getIteration(), out aggregate);
			if (aggregate == null)
			{
				if (debugging)
				{
					Console.WriteLine("ERROR - solution is not in replicatingSolutions");
				}

				return false;
			}

			// Example: with a minimum of 3, an aggregate holding 2 replications gives false.
			return aggregate.replicationCount() >= replicationCount;
		}

		internal virtual Solution FindDuplicate(Solution newSol, double precision)
		{
			// When bDUPLICATESALLOWED is false, no search is made and null is returned.
			if (!definition.SearchParameters.bDUPLICATESALLOWED)
			{
				return null;
			}

			foreach (Solution item in evaluatingSolutions)
			{
				if (item != null && definition.AreSolutionsEqual(item, newSol, precision))
				{
					return item;
				}
			}

			foreach (Solution item2 in completedSolutions)
			{
				if (item2 != null && definition.AreSolutionsEqual(item2, newSol, precision))
				{
					return item2;
				}
			}

			foreach (Solution value in replicatingSolutions.Values)
			{
				if (definition.AreSolutionsEqual(value, newSol, precision))
				{
					return value;
				}
			}

			return null;
		}

		internal virtual int CountMatching(Solution sol)
		{
			int count = 0;
			foreach (Solution item in evaluatingSolutions)
			{
				if (item != null && definition.AreSolutionsEqual(item, sol, 0d))
				{
					count++;
				}
			}

			foreach (Solution item2 in completedSolutions)
			{
				if (item2 != null && definition.AreSolutionsEqual(item2, sol, 0d))
				{
					count++;
				}
			}

			foreach (Solution value in replicatingSolutions.Values)
			{
				if (definition.AreSolutionsEqual(value, sol, 0d))
				{
					// Matching uses exact equality (precision 0). An aggregate adds its
					// replication count, not 1, so three stored replications count as three.
					count += value.replicationCount();
				}
			}

			return count;
		}

		internal virtual bool HasActiveSolutions()
		{
			foreach (Solution item in evaluatingSolutions)
			{
				if (item != null)
				{
					return true;
				}
			}

			if (replicatingSolutions.Count > 0)
			{
				return true;
			}

			return false;
		}

		protected internal virtual int? NextFreeIndex()
		{
			// Round-robin scan from nextSlot to the end, then wrapping from 0. With four slots,
			// nextSlot 2, slots 2 and 3 busy and slot 0 free, it returns 0.
			for (int i = nextSlot; i < evaluatingSolutions.Count; i++)
			{
				if (evaluatingSolutions[i] == null)
				{
					nextSlot = i;
					return i;
				}
			}

			for (int j = 0; j < nextSlot; j++)
			{
				if (evaluatingSolutions[j] == null)
				{
					nextSlot = j;
					return j;
				}
			}

			return null;
		}

		protected internal virtual Solution NextSolutionToEvaluate()
		{
			if (definition.GetSuggestedSolutions().GetCount() > 0)
			{
				return definition.GetSuggestedSolutions().RemoveFirstSolution();
			}

			if (definition.GetUnevaluatedSolutions().GetCount() > 0)
			{
				// Within the unevaluated queue, non-initial solutions are preferred over initial
				// ones.
				Solution val = definition.GetUnevaluatedSolutions().RemoveFirstNonInitialSolution();
				if (val != null)
				{
					return val;
				}

				return definition.GetUnevaluatedSolutions().RemoveFirstSolution();
			}

			return null;
		}

		protected internal virtual bool IsIterationLimitReached()
		{
			if (definition.IsPauseFlagSet())
			{
				// When paused and unstaggered, no new iteration may start. When staggered, new
				// iterations may start until the window's upper bound.
				if (!staggeredReplication || definition.CurrentIteration + 1 > upperIteration)
				{
					return true;
				}

				return false;
			}

			// A negative limit means no limit. With limit 100 and CurrentIteration 100, the next
			// iteration would be 101, so the limit is reached.
			if (definition.GetIterationLimit() >= 0 && definition.CurrentIteration + 1 > definition.GetIterationLimit())
			{
				return true;
			}

			return false;
		}

		protected internal virtual void QueueSolution(Solution sol)
		{
			if (sol.getSolutionInfo() != null)
			{
				// Solutions whose info names algorithm 27 go to the suggested queue, at most once
				// per iteration. Any other solution goes to the head of the unevaluated queue.
				if (sol.getSolutionInfo().GetAlgorithm() == 27)
				{
					if (!definition.GetSuggestedSolutions().ContainsIteration(sol))
					{
						definition.GetSuggestedSolutions().InsertSolutionAtHead(sol);
					}

					return;
				}
			}

			definition.GetUnevaluatedSolutions().InsertSolutionAtHead(sol);
		}

		protected internal virtual void StoreCompleted(Solution sol)
		{
			for (int i = 0; i < completedSolutions.Count; i++)
			{
				// Fills the first empty entry of the completed buffer.
				if (completedSolutions[i] == null)
				{
					completedSolutions[i] = sol;
					break;
				}
			}
		}

		protected internal virtual void AddToBest(Solution sol)
		{
			definition.GetElitePool().AddSolution(sol);
		}

		internal virtual bool HasMoreIterations()
		{
			if (definition.GetSuggestedSolutions().GetCount() > 0)
			{
				return false;
			}

			if (definition.GetUnevaluatedSolutions().GetCount() > 0)
			{
				return false;
			}

			if (!staggeredReplication)
			{
				return true;
			}

			// Staggered runs report more iterations only while any queue is empty and
			// CurrentIteration is still below the window's upper bound.
			if (definition.CurrentIteration >= upperIteration)
			{
				return false;
			}

			return true;
		}

		internal virtual void FlushCompleted()
		{
			// Only the unbroken run of iterations from lowestIteration is processed, after which
			// the whole buffer is cleared.
			IList<Solution> val = CollectCompletedInOrder(completedSolutions);
			foreach (Solution item in val)
			{
				if (ShouldReport(item))
				{
					definition.GetSearchAlgorithm().ProcessSolution(item);
				}
			}

			ClearCompleted();
		}

		protected internal virtual bool ShouldReport(Solution theSolution)
		{
			// With replications on, termination reason 0 marks an unfinished replication, which is
			// not reported.
			return !definition.UseReplications || theSolution.getTerminationReason() != 0;
		}

		protected internal virtual void ReleaseCompleted()
		{
			if (staggeredReplication)
			{
				// A staggered release waits for the whole window. It processes the window in
				// iteration order, advances the window by maxParallel and runs any cleanup
				// deferred by RequestFinish.
				if (AllEvaluationsCompleted())
				{
					foreach (Solution item in CollectCompletedInOrder(completedSolutions))
					{
						definition.GetSearchAlgorithm().ProcessSolution(item);
					}

					ClearCompleted();
					lowestIteration += maxParallel;
					upperIteration += maxParallel;
					if (finishRequested)
					{
						definition.GetSearchAlgorithm().OnCleanup();
						finishRequested = false;
					}
				}

				return;
			}

			// Unstaggered, each completed solution is processed right away in slot order.
			for (int i = 0; i < completedSolutions.Count; i++)
			{
				Solution val = completedSolutions[i];
				if (val != null)
				{
					definition.GetSearchAlgorithm().ProcessSolution(val);
					completedSolutions[i] = null;
				}
			}
		}

		private IList<Solution> CollectCompletedInOrder(IList<Solution> solutions)
		{
			IList<Solution> list = new List<Solution>(solutions.Count);
			int iteration = lowestIteration;
			Solution val = FindCompleted(iteration);
			// Collection stops at the first missing iteration: from 5, with 5, 6 and 8 completed,
			// it yields 5 and 6.
			while (val != null)
			{
				list.Add(val);
				iteration++;
				val = FindCompleted(iteration);
			}

			return list;
		}

		private Solution FindCompleted(int iteration)
		{
			foreach (Solution item in completedSolutions)
			{
				if (item != null && item.getIteration() == iteration)
				{
					return item;
				}
			}

			return null;
		}

		internal virtual int CountDistinctIterations()
		{
			ISet<int> set = new HashSet<int>();
			foreach (Solution item in evaluatingSolutions)
			{
				if (item != null)
				{
					set.Add(item.getIteration());
				}
			}

			return set.Count;
		}

		protected internal virtual void ClearCompleted()
		{
			for (int i = 0; i < completedSolutions.Count; i++)
			{
				completedSolutions[i] = null;
			}
		}

		internal virtual bool AllEvaluationsCompleted()
		{
			LogDebugState("allEvalsCompleted()");
			int completedCount = CountCompleted();
			// The window counts as done when the buffer is full or when it holds at least as many
			// solutions as iterations left before the limit. For example, limit 100 with 98 in
			// history and 2 completed gives true.
			int remainingIterations = definition.GetIterationLimit() - definition.GetSearchAlgorithm().GetHistoryPool().GetSolutionCount();
			if (completedCount >= remainingIterations || completedCount == completedSolutions.Count)
			{
				return true;
			}

			return false;
		}

		internal virtual bool IsStaggered()
		{
			return staggeredReplication;
		}

		private int CountCompleted()
		{
			int count = 0;
			foreach (Solution item in completedSolutions)
			{
				if (item != null)
				{
					count++;
				}
			}

			return count;
		}

		internal virtual void RequestFinish()
		{
			finishRequested = true;
		}

		internal virtual int GetRemainingIterations()
		{
			return upperIteration - definition.CurrentIteration;
		}

		protected internal virtual void LogState(string methodName)
		{
			if (!debugging)
			{
				return;
			}

			// Debug output is limited to iterations 30 through 50.
			if (definition.CurrentIteration >= 30)
			{
				if (definition.CurrentIteration <= 50)
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append("evaluatingSolutions = ");
					foreach (Solution item in evaluatingSolutions)
					{
						if (item != null)
						{
							stringBuilder.Append(item.getIteration() + "(" + item.getReplicationId() + "), ");
						}
					}

					Console.WriteLine("ParallelReplicationsSolutionsManager:" + methodName + stringBuilder.ToString());
					stringBuilder = new StringBuilder();
					stringBuilder.Append("completedSolutions = ");
					foreach (Solution item2 in completedSolutions)
					{
						if (item2 != null)
						{
							stringBuilder.Append(item2.getIteration() + ", ");
						}
					}

					Console.WriteLine("ParallelReplicationsSolutionsManager:" + methodName + stringBuilder.ToString());
				}
			}
		}

		internal virtual void LogDebugState(string methodName)
		{
			if (!traceEnabled)
			{
				return;
			}

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("evaluatingSolutions = ");
			foreach (Solution item in evaluatingSolutions)
			{
				if (item != null)
				{
					stringBuilder.Append(item.getIteration() + ", ");
				}
			}

			Console.WriteLine("ParallelSolutionsManager:" + methodName + stringBuilder.ToString());
			stringBuilder = new StringBuilder();
			stringBuilder.Append("completedSolutions = ");
			foreach (Solution item2 in completedSolutions)
			{
				if (item2 != null)
				{
					stringBuilder.Append(item2.getIteration() + ", ");
				}
			}

			Console.WriteLine("ParallelSolutionsManager:" + methodName + stringBuilder.ToString());
		}
	}
}
