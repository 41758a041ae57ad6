/*
 * Holds the replication limits used when evaluating solutions and checks them against the
 * objective and the requirements. There are two modes. Setting either precision bound switches to
 * a range mode whose bounds are copied into the minimum and maximum; otherwise a plain minimum and
 * maximum are used. ValidateReplications settles the final values: without confidence testing a
 * fixed count is run, and with it every stochastic objective and requirement must use statistic 1
 * and the maximum must exceed the minimum. AddReplications later extends the limits for an extra
 * evaluation round and marks it complete.
 */
using com.qualavan.optquest;

namespace Optimization
{

	internal class ReplicationSettings
	{
		private SearchEngine definition;
		private int minReplications = 2;
		/// <summary>
		/// -1 means there is no maximum, so IsMaximumReached stays false.
		/// </summary>
		private int maxReplications = -1;

		private int batchSize = 1;
		private int additionalReplications;
		private int bestNSolutions;
		private bool isComplete;
		private bool useReplicationRange;
		private int replicationMinimum = 1;
		private int replicationMaximum = 1;

		internal ReplicationSettings(SearchEngine def)
		{
			definition = def;
		}

		internal virtual void SetUseReplicationRange(bool onOff)
		{
			useReplicationRange = onOff;
			if (useReplicationRange)
			{
				// Bounds are copied only when the range mode is turned on. Turning it off leaves
				// the minimum and maximum as they are.
				minReplications = replicationMinimum;
				maxReplications = replicationMaximum;
			}
		}

		internal virtual void ValidateReplications()
		{
			if (useReplicationRange)
			{
				// Range mode requires a minimum of at least 1 and a maximum no smaller than the
				// minimum. It skips the stochastic checks.
				if (replicationMinimum < 1)
				{
					throw new COptQuestException(-15003);
				}
				if (replicationMaximum < replicationMinimum)
				{
					throw new COptQuestException(-15004);
				}
				minReplications = replicationMinimum;
				maxReplications = replicationMaximum;
				return;
			}
			// Plain mode needs at least 2 replications.
			if (minReplications < 2)
			{
				throw new COptQuestException(-15003);
			}
			if (maxReplications > -1 && maxReplications < minReplications)
			{
				throw new COptQuestException(-15004);
			}

			// Check if the objective function or requirements are stochastic
			if (!HasConfidenceTesting())
			{
				// For example, min 2 and max 5 become a fixed 5. A max of -1 leaves the minimum
				// unchanged.
				if (maxReplications > minReplications)
				{
					minReplications = maxReplications;
				}
				return;
			}

			foreach (COptQuestSingleObjective tObj in definition.GetActiveObjectives())
			{
				tObj.defaultStatisticToMean(); // initialize the ReplicationStatistic. If automatic object, it defaults to percentile
				if (tObj is COptQuestUserControlledObjective)
				{
					if (tObj.GetReplicationStatistic() != 1)
					{
						throw new COptQuestException(-15007);
					}
				}
				else if (tObj is COptQuestStringObjective)
				{
					COptQuestStringObjective strO = (COptQuestStringObjective) tObj;
					// Only user-controlled variables named in this string objective are checked.
					System.Collections.Generic.ISet<string> strVarObj = definition.GetVariableNames(strO);
					foreach (COptQuestVariable tVar in definition.GetVariablesByType(VariableClassifier.UserControlledVariables))
					{
						// Make the distinction based on whether it is in the variable objective
						if (strVarObj.Contains(tVar.GetName()) && ((COptQuestUserControlledVariable) tVar).GetReplicationStatistic() != 1)
						{
							throw new COptQuestException(-15007);
						}
					}
				}
			}
			foreach (COptQuestRequirement r in definition.GetRequirements())
			{
				if (r.hasReplicationConfidence())
				{
					r.defaultStatisticToMean(); // initialize the variable
					if (r.GetReplicationStatistic() != 1)
					{
						throw new COptQuestException(-15007);
					}
				}
			}
			// With confidence testing the maximum must strictly exceed the minimum. Both 2/2 and
			// an unset -1 are rejected.
			if (maxReplications <= minReplications)
			{
				throw new COptQuestException(-15004);
			}

		}

		public virtual int GetMinReplications()
		{
			return minReplications;
		}

		internal virtual void SetMinPrecisionReplications(int minimum)
		{
			if (minimum < 1)
			{
				throw new COptQuestException(-15003);
			}
			// Setting either precision bound switches on range mode.
			useReplicationRange = true;
			replicationMinimum = minimum;
		}

		internal virtual void SetMaxPrecisionReplications(int maximum)
		{
			if (maximum < 1)
			{
				throw new COptQuestException(-15003);
			}
			useReplicationRange = true;
			replicationMaximum = maximum;
		}

		internal virtual int GetMinPrecisionReplications()
		{
			return replicationMinimum;
		}

		internal virtual int GetMaxPrecisionReplications()
		{
			return replicationMaximum;
		}

		internal virtual void SetMinReplications (int minimum)
		{
			// These plain setters do not validate; ValidateReplications does.
			minReplications = minimum;
		}

		public virtual int GetMaxReplications()
		{
			return maxReplications;
		}

		internal virtual void SetMaxReplications (int maximum)
		{
			maxReplications = maximum;
		}

		internal virtual bool IsMinimumReached(int replications)
		{
			return replications >= minReplications;
		}

		internal virtual bool IsMaximumReached(int replications)
		{
			if (maxReplications < 0)
			{
				return false;
			}
			if (replications < maxReplications)
			{
				return false;
			}
			return true;
		}

		internal virtual void SetAdditionalReplications(int replications)
		{
			additionalReplications = replications;
		}

		internal virtual int GetAdditionalReplications()
		{
			return additionalReplications;
		}

		internal virtual void SetBestNSolutions(int bestNSolutions)
		{
			this.bestNSolutions = bestNSolutions;
		}

		internal virtual int GetBestNSolutions()
		{
			return bestNSolutions;
		}

		internal virtual bool IsComplete()
		{
			return isComplete;
		}

		internal virtual void ResetAddedReplications()
		{
			isComplete = false; // reset adding
			additionalReplications = 0;
		}

		public virtual int GetBatchSize()
		{
			return batchSize;
		}

		public virtual void SetBatchSize(int replicationBatchSize)
		{
			this.batchSize = replicationBatchSize;
		}

		internal virtual void AddReplications()
		{
			if (!definition.UseReplications)
			{
				throw new COptQuestException(-11092);
			}
			if (GetAdditionalReplications() <= 0)
			{
				throw new COptQuestException(-15005);
			}
			if (!HasConfidenceTesting())
			{ // not stochastic
				// For example, min 5 plus 3 becomes 8.
				minReplications += additionalReplications;
			}
			else
			{
				// For example, max 10 plus 5 gives 15 for both the minimum and the maximum, so
				// exactly that many replications run.
				maxReplications += additionalReplications;
				minReplications = maxReplications;
			}
			isComplete = true;
		}

		internal virtual bool HasConfidenceTesting()
		{
			// check objective
			if (definition.GetObjective() is COptQuestSingleObjective)
			{
				if (((COptQuestSingleObjective)definition.GetObjective()).hasReplicationConfidence())
				{
					return true;
				}
			}
			else
			{
				// Any objective that is not a single objective is treated as a multi-objective and
				// its members are checked.
				foreach (COptQuestSingleObjective obj in ((COptQuestMultiObjective)definition.GetObjective()).objectives)
				{
					if (obj.hasReplicationConfidence())
					{
						return true;
					}
				}
			}
			foreach (COptQuestRequirement r in definition.GetRequirements())
			{
				if (r.hasReplicationConfidence())
				{
					return true;
				}
			}
			return false;
		}

	}
}
