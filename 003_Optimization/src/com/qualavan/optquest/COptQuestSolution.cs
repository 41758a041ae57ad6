using System.Collections.Generic;
using System;

namespace com.qualavan.optquest
{

    public class COptQuestSolution {

        internal Optimization.Solution Arc;
        internal COptQuestSolution(Optimization.Solution sol)
        {
            Arc = sol;
        }

        public virtual int GetPID()
        {
            return Arc.getPID().Value;
        }

        public virtual double GetVariableValue(COptQuestVariable var)
        {
            return Arc.getVariableValue(var);
        }

        public virtual void SetVariableValue(COptQuestVariable var, double varValue)
        {
            Arc.setVariableValue(var, varValue);
        }

        [System.Obsolete]
        public virtual double GetObjectiveValue()
        {
            if (Arc.cmj.IsFrontierMultiObjective())
            {
                throw new COptQuestException(-16000);
            }
            return Arc.getObjectiveValue();
        }

        [System.Obsolete]
        public virtual void SetObjectiveValue(double objValue)
        {
            if (Arc.cmj.GetObjective() is COptQuestMultiObjective)
            {
                return;
            }
		
            var obj = (COptQuestSingleObjective) Arc.cmj.GetObjective();
            Arc.setObjectiveValue(obj, objValue);
        }

        public virtual void SetObjectiveValue(COptQuestSingleObjective obj, double objValue)
        {
            Arc.setObjectiveValue(obj, objValue);
        }

        public virtual void SetObjectiveValue(COptQuestObjective obj, double objValue)
        {
            Arc.setObjectiveValue(obj, objValue);
        }

        public virtual double GetObjectiveValue(COptQuestObjective obj)
        {
            return Arc.getObjectiveValue(obj);
        }

        public virtual double GetObjectiveValue(COptQuestSingleObjective singleObj)
        {
            return Arc.getObjectiveValue((COptQuestObjective) singleObj);
        }
	
        public virtual double GetObjectiveValue(COptQuestWeightedMultiObjective weightedObj)
        {
            return Arc.getObjectiveValue((COptQuestObjective) weightedObj);
        }
	
        public virtual double GetObjectiveValue(COptQuestUserControlledObjective userObj)
        {
            return Arc.getObjectiveValue((COptQuestObjective) userObj);
        }

        public virtual double GetObjectiveValue(COptQuestStringObjective stringObj)
        {
            return Arc.getObjectiveValue((COptQuestObjective) stringObj);
        }


        public virtual double GetRequirementValue(COptQuestRequirement req)
        {
            return Arc.getRequirementValue(req);
        }
	
        public virtual void SetRequirementValue(COptQuestRequirement req, double reqValue)
        {
            Arc.setRequirementValue(req, reqValue);
        }

        public virtual double GetConstraintLHS(COptQuestStringConstraint con)
        {
            return this.GetConstraintLHS(con, 1);
        }

        public virtual double GetConstraintLHS(COptQuestStringConstraint con, int clause)
        {
            return con.getLHSValue(this.Arc, clause);
        }
	
        public virtual double GetConstraintRHS(COptQuestStringConstraint con)
        {
            return this.GetConstraintRHS(con, 1);
        }
	
        public virtual double GetConstraintRHS(COptQuestStringConstraint con, int clause)
        {
            return con.getRHSValue(this.Arc, clause);
        }

        public virtual double SolveExpression(String str)
        {
            Optimization.EquationParser2 exp = new Optimization.EquationParser2(Arc.cmj);
            if (exp.ParseExpression(str) == false)
            {
                throw new COptQuestException(- 11064, exp.GetErrorCode(), exp.GetErrorFragment());
            }
            return exp.Evaluate(Arc);
        }

        public virtual int GetIteration()
        {
            return Arc.getIteration();
        }

        public virtual bool IsFeasible()
        {
            if (!Arc.isEvaluated())
            {
                throw new COptQuestException(-11400);
            }
            return Arc.isFeasible();
        }
    
        public virtual bool IsMinimize()
        {
            return Arc.isMinimize();
        }
    
        public virtual bool IsMaximize()
        {
            return Arc.isMaximize();
        }

        public virtual bool IsFeasible(COptQuestStringConstraint constraint)
        {
            return constraint.isFeasible(this.Arc, false);
        }
	
        public virtual bool IsFeasible(COptQuestRequirement req)
        {
            return req.isFeasible(this.Arc);
        }
	
        public virtual bool IsFeasible(COptQuestOrRequirement requirement)
        {
            return requirement.isFeasible(this.Arc);
        }

        public virtual bool SolutionMetConfidence()
        {
            return Arc.metConfidence();
        }

        public virtual bool SolutionMetConfidence(COptQuestSingleObjective objective)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!objective.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return Arc.metConfidence(objective);
        }
	
        public virtual bool SolutionMetConfidence(COptQuestRequirement theReq)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!theReq.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return Arc.metConfidence(theReq);
        }


        public virtual double GetConfidenceWidth(COptQuestSingleObjective objective)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!objective.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return Arc.getConfidenceWidth(objective);
        }
	
        public virtual double GetConfidenceWidth(COptQuestRequirement requirement)
        {
            if (requirement.getReplicationConfidence() == null)
            {
                throw new COptQuestException(- 15008);
            }
            return Arc.getConfidenceWidth(requirement);
        }

        public virtual bool GetRejectSolution()
        {
            return this.Arc.isRejected();
        }
	
        public virtual void RejectSolution()
        {
            this.Arc.rejectSolution();
        }

        public virtual double CalculateStatisticOnMeasure(int measure, int statistic, double statisticValue)
        {
            return this.Arc.cmj.Evaluator.ComputeStatistic(this.Arc, measure, statistic, statisticValue);
        }
	
        public virtual double[] CalculateObservationsOnMeasure(int measure)
        {
            return this.Arc.cmj.Evaluator.ComputeObservationsOnMeasure(this.Arc, measure);
        }

        public virtual int GetReplication()
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                return 1;
            }
            return Arc.getReplicationId();
        }
	
        public virtual bool IsLastReplication()
        {
            if (Arc.getTerminationReason() == 0)
            {
                return false;
            }
            return true;
        }
	
        public virtual int GetReplicationTerminationReason()
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getTerminationReason();
        }
	
        public virtual String GetReplicationTerminationReasonString()
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Optimization.OptimizationWrapper.GetReplicationReason(GetReplicationTerminationReason());
        }

        public virtual bool IsValidSolution()
        {
            return Arc.isValidSolution();
        }

        public virtual bool IsConstraintFeasible(COptQuestConstraint constraint)
        {
            return constraint.isFeasible(this.Arc, false);
        }
	
        public virtual bool IsConstraintFeasible(COptQuestCompoundConstraint constraint)
        {
            return ((COptQuestOrConstraint) constraint).isFeasible(this.Arc, false);
        }
	
        public virtual bool IsConstraintFeasible(COptQuestStringConstraint constraint)
        {
            return constraint.isFeasible(this.Arc, false);
        }

        public virtual bool AreConstraintsValid()
        {
            return Arc.areConstraintsValid(false);
        }

        public virtual bool IsVariableFeasible(COptQuestVariable variable)
        {
            return variable.IsValidValue(Arc.getVariableValue(variable), 0.00001);
        }

        public virtual bool AreVariablesValid()
        {
            return this.Arc.areVariablesValid(0.00001);
        }

        public virtual double GetFeasibilityIndex()
        {
            return this.Arc.getInfeasibilityIndex();
        }
	
        public virtual bool IsEvaluated()
        {
            return this.Arc.isEvaluated();
        }

        public virtual bool IsRejected()
        {
            return this.Arc.isRejected();
        }
	
        public virtual bool IsUsingReplications()
        {
            return this.Arc.cmj.IsFreshSearch;
        }

	//Replications Methods
        public virtual IList<double> GetReplicationValues(COptQuestSingleObjective objective)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValues(objective);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestUserControlledObjective userObj)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValues((COptQuestSingleObjective) userObj);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestStringObjective stringObj)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValues((COptQuestSingleObjective) stringObj);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestWeightedMultiObjective objective)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValues(objective);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestRequirement requirement)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValues(requirement);
        }

        public virtual IList<double> GetReplicationValues(COptQuestUserControlledVariable userVar)
        {
            return Arc.getReplicationValues(userVar);
        }

        public virtual double GetReplicationStandardDeviation()
        {
            if (Arc.cmj.IsFrontierMultiObjective())
            {
                throw new COptQuestException(-16000);
            }
            return GetReplicationStandardDeviation(Arc.cmj.GetObjective());
        }

        public virtual double GetReplicationStandardDeviation(COptQuestObjective objective)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            IList<double> values = objective is COptQuestWeightedMultiObjective
                ? Arc.getReplicationValues((COptQuestWeightedMultiObjective) objective)
                : Arc.getReplicationValues((COptQuestSingleObjective) objective);
            return Optimization.Statistics.StandardDeviation(new List<double>(values).ToArray());
        }

        internal virtual Optimization.Solution GetRawSolution()
        {
            return Arc;
        }
	
        public virtual int GetReplicationCount()
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.replicationCount();
        }
	
        public virtual double? GetReplicationValue(COptQuestSingleObjective objective, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue(objective, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestUserControlledObjective userObj, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue((COptQuestSingleObjective) userObj, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestStringObjective stringObj, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue((COptQuestSingleObjective) stringObj, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestWeightedMultiObjective objective, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue(objective, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestRequirement requirement, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue(requirement, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestUserControlledVariable userVar, int replication)
        {
            if (Arc.cmj.IsFreshSearch == false)
            {
                throw new COptQuestException(- 11092);
            }
            return Arc.getReplicationValue(userVar, replication);
        }
	
        public virtual void SetIterationAndReplication(int iteration, int replication)
        {
            Arc.setIteration(iteration);
            Arc.setReplicationId(replication);
        }
	
        public virtual int GetCompletionOrder(int replication)
        {
            return Arc.getCompletionOrder(replication);
        }
    }
}
