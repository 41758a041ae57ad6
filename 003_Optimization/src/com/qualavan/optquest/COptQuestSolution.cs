/*
 * Wraps an engine solution and exposes its variable, objective, requirement and constraint values,
 * its feasibility checks and its replication data through a public API. Nearly every method
 * forwards to the wrapped solution, to an objective, constraint or requirement object given that
 * solution, or to the engine reached through solution.engine. Most replication queries check the
 * engine's UseReplications flag first and throw COptQuestException -11092 when it is off, and the
 * confidence queries also throw -15008 when the item has no replication confidence. In frontier
 * multi-objective mode, the parameterless objective accessors throw -16000. The wrapper keeps no
 * state besides the reference, so a value set through one wrapper is seen by every wrapper that
 * holds the same Solution.
 */
using System.Collections.Generic;
using System;

namespace com.qualavan.optquest
{

    public class COptQuestSolution {

        /// <summary>
        /// This is internal so code in the same assembly can pass it straight to engine calls, as
        /// the constraint and requirement overloads below do with this.solution.
        /// </summary>
        internal Optimization.Solution solution;
        /// <summary>
        /// Only code in the assembly can create wrappers, and COptQuestSolutionSet makes one for
        /// each engine solution. There is no null check, so a null sol fails only when it is first
        /// used.
        /// </summary>
        internal COptQuestSolution(Optimization.Solution sol)
        {
            solution = sol;
        }

        public virtual int GetPID()
        {
            // The ID is read through .Value, so a solution with no ID fails here instead of
            // returning a default.
            return solution.getPID().Value;
        }

        public virtual double GetVariableValue(COptQuestVariable var)
        {
            return solution.getVariableValue(var);
        }

        public virtual void SetVariableValue(COptQuestVariable var, double varValue)
        {
            solution.setVariableValue(var, varValue);
        }

        [System.Obsolete]
        public virtual double GetObjectiveValue()
        {
            // A frontier multi-objective has no single value, so this obsolete overload throws
            // -16000 instead of choosing one.
            if (solution.engine.IsFrontierMultiObjective())
            {
                throw new COptQuestException(-16000);
            }
            return solution.getObjectiveValue();
        }

        [System.Obsolete]
        public virtual void SetObjectiveValue(double objValue)
        {
            // For a multi-objective, this obsolete setter returns without changing anything and
            // raises no error.
            if (solution.engine.GetObjective() is COptQuestMultiObjective)
            {
                return;
            }
		
            // Any objective that reaches this cast must be a COptQuestSingleObjective, or the cast
            // throws InvalidCastException.
            var obj = (COptQuestSingleObjective) solution.engine.GetObjective();
            solution.setObjectiveValue(obj, objValue);
        }

        public virtual void SetObjectiveValue(COptQuestSingleObjective obj, double objValue)
        {
            solution.setObjectiveValue(obj, objValue);
        }

        public virtual void SetObjectiveValue(COptQuestObjective obj, double objValue)
        {
            solution.setObjectiveValue(obj, objValue);
        }

        public virtual double GetObjectiveValue(COptQuestObjective obj)
        {
            return solution.getObjectiveValue(obj);
        }

        /// <summary>
        /// Each typed overload upcasts and ends in the same getObjectiveValue(COptQuestObjective)
        /// call, so all of them return the same result for the same object.
        /// </summary>
        public virtual double GetObjectiveValue(COptQuestSingleObjective singleObj)
        {
            return solution.getObjectiveValue((COptQuestObjective) singleObj);
        }
	
        public virtual double GetObjectiveValue(COptQuestWeightedMultiObjective weightedObj)
        {
            return solution.getObjectiveValue((COptQuestObjective) weightedObj);
        }
	
        public virtual double GetObjectiveValue(COptQuestUserControlledObjective userObj)
        {
            return solution.getObjectiveValue((COptQuestObjective) userObj);
        }

        public virtual double GetObjectiveValue(COptQuestStringObjective stringObj)
        {
            return solution.getObjectiveValue((COptQuestObjective) stringObj);
        }


        public virtual double GetRequirementValue(COptQuestRequirement req)
        {
            return solution.getRequirementValue(req);
        }
	
        public virtual void SetRequirementValue(COptQuestRequirement req, double reqValue)
        {
            solution.setRequirementValue(req, reqValue);
        }

        public virtual double GetConstraintLHS(COptQuestStringConstraint con)
        {
            // The clause defaults to 1, so the one-argument forms read the first clause.
            return this.GetConstraintLHS(con, 1);
        }

        public virtual double GetConstraintLHS(COptQuestStringConstraint con, int clause)
        {
            // The constraint computes the left-hand side from the wrapped solution's values; this
            // class only supplies the solution.
            return con.getLHSValue(this.solution, clause);
        }
	
        public virtual double GetConstraintRHS(COptQuestStringConstraint con)
        {
            return this.GetConstraintRHS(con, 1);
        }
	
        public virtual double GetConstraintRHS(COptQuestStringConstraint con, int clause)
        {
            return con.getRHSValue(this.solution, clause);
        }

        public virtual double SolveExpression(String str)
        {
            // Each call builds a new parser bound to the engine, so nothing is cached between
            // calls. A parse failure throws -11064 with the parser's error code and the failing
            // fragment.
            Optimization.EquationParser2 exp = new Optimization.EquationParser2(solution.engine);
            if (exp.ParseExpression(str) == false)
            {
                throw new COptQuestException(- 11064, exp.GetErrorCode(), exp.GetErrorFragment());
            }
            return exp.Evaluate(solution);
        }

        public virtual int GetIteration()
        {
            return solution.getIteration();
        }

        public virtual bool IsFeasible()
        {
            // Feasibility is only defined after evaluation, so an unevaluated solution throws
            // -11400 instead of reporting false. Call IsEvaluated first to avoid the exception.
            if (!solution.isEvaluated())
            {
                throw new COptQuestException(-11400);
            }
            return solution.isFeasible();
        }
    
        public virtual bool IsMinimize()
        {
            return solution.isMinimize();
        }
    
        public virtual bool IsMaximize()
        {
            return solution.isMaximize();
        }

        public virtual bool IsFeasible(COptQuestStringConstraint constraint)
        {
            // Unlike the parameterless IsFeasible, these overloads do not check evaluation. Each
            // one hands this solution to the constraint or requirement, which decides.
            return constraint.isFeasible(this.solution, false);
        }
	
        public virtual bool IsFeasible(COptQuestRequirement req)
        {
            return req.isFeasible(this.solution);
        }
	
        public virtual bool IsFeasible(COptQuestOrRequirement requirement)
        {
            return requirement.isFeasible(this.solution);
        }

        public virtual bool SolutionMetConfidence()
        {
            return solution.metConfidence();
        }

        public virtual bool SolutionMetConfidence(COptQuestSingleObjective objective)
        {
            // The checks run in this order: replications must be on (-11092), then the objective
            // must have replication confidence (-15008).
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!objective.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return solution.metConfidence(objective);
        }
	
        public virtual bool SolutionMetConfidence(COptQuestRequirement theReq)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!theReq.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return solution.metConfidence(theReq);
        }


        public virtual double GetConfidenceWidth(COptQuestSingleObjective objective)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            if (!objective.hasReplicationConfidence())
            {
                throw new COptQuestException(- 15008);
            }
            return solution.getConfidenceWidth(objective);
        }
	
        public virtual double GetConfidenceWidth(COptQuestRequirement requirement)
        {
            // Unlike the objective overload, this one checks only that the requirement's
            // confidence is not null and does not check UseReplications.
            if (requirement.getReplicationConfidence() == null)
            {
                throw new COptQuestException(- 15008);
            }
            return solution.getConfidenceWidth(requirement);
        }

        /// <summary>
        /// This and IsRejected read the same isRejected flag, which RejectSolution sets.
        /// </summary>
        public virtual bool GetRejectSolution()
        {
            return this.solution.isRejected();
        }
	
        public virtual void RejectSolution()
        {
            this.solution.rejectSolution();
        }

        public virtual double CalculateStatisticOnMeasure(int measure, int statistic, double statisticValue)
        {
            // The measure and statistic codes are interpreted by the engine's Evaluator, not here.
            return this.solution.engine.Evaluator.ComputeStatistic(this.solution, measure, statistic, statisticValue);
        }
	
        public virtual double[] CalculateObservationsOnMeasure(int measure)
        {
            return this.solution.engine.Evaluator.ComputeObservationsOnMeasure(this.solution, measure);
        }

        public virtual int GetReplication()
        {
            if (solution.engine.UseReplications == false)
            {
                // Without replications, the solution reports replication 1, so callers can treat a
                // run without replications as a single replication.
                return 1;
            }
            return solution.getReplicationId();
        }
	
        public virtual bool IsLastReplication()
        {
            // Any non-zero termination reason marks the last replication, and 0 means no reason is
            // recorded. Unlike the reason getters below, this does not check UseReplications.
            if (solution.getTerminationReason() == 0)
            {
                return false;
            }
            return true;
        }
	
        public virtual int GetReplicationTerminationReason()
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getTerminationReason();
        }
	
        public virtual String GetReplicationTerminationReasonString()
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            // The text comes from OptimizationWrapper. Because it goes through
            // GetReplicationTerminationReason, the replication check runs twice.
            return Optimization.OptimizationWrapper.GetReplicationReason(GetReplicationTerminationReason());
        }

        public virtual bool IsValidSolution()
        {
            return solution.isValidSolution();
        }

        public virtual bool IsConstraintFeasible(COptQuestConstraint constraint)
        {
            return constraint.isFeasible(this.solution, false);
        }
	
        public virtual bool IsConstraintFeasible(COptQuestCompoundConstraint constraint)
        {
            // The compound constraint is cast to COptQuestOrConstraint, so any other compound type
            // throws InvalidCastException.
            return ((COptQuestOrConstraint) constraint).isFeasible(this.solution, false);
        }
	
        public virtual bool IsConstraintFeasible(COptQuestStringConstraint constraint)
        {
            return constraint.isFeasible(this.solution, false);
        }

        public virtual bool AreConstraintsValid()
        {
            return solution.areConstraintsValid(false);
        }

        public virtual bool IsVariableFeasible(COptQuestVariable variable)
        {
            // The tolerance of 0.00001 matches the one in AreVariablesValid, so per-variable
            // checks and the whole-solution check agree.
            return variable.IsValidValue(solution.getVariableValue(variable), 0.00001);
        }

        public virtual bool AreVariablesValid()
        {
            return this.solution.areVariablesValid(0.00001);
        }

        public virtual double GetFeasibilityIndex()
        {
            // Despite the method's name, this returns the engine's infeasibility index.
            return this.solution.getInfeasibilityIndex();
        }
	
        public virtual bool IsEvaluated()
        {
            return this.solution.isEvaluated();
        }

        public virtual bool IsRejected()
        {
            return this.solution.isRejected();
        }
	
        public virtual bool IsUsingReplications()
        {
            return this.solution.engine.UseReplications;
        }

	//Replications Methods
        public virtual IList<double> GetReplicationValues(COptQuestSingleObjective objective)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValues(objective);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestUserControlledObjective userObj)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            // User-controlled and string objectives are cast to the single-objective type so they
            // can use that engine overload.
            return solution.getReplicationValues((COptQuestSingleObjective) userObj);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestStringObjective stringObj)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValues((COptQuestSingleObjective) stringObj);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestWeightedMultiObjective objective)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValues(objective);
        }
	
        public virtual IList<double> GetReplicationValues(COptQuestRequirement requirement)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValues(requirement);
        }

        public virtual IList<double> GetReplicationValues(COptQuestUserControlledVariable userVar)
        {
            // Unlike the other overloads, the user-controlled variable overload does not check
            // UseReplications.
            return solution.getReplicationValues(userVar);
        }

        public virtual double GetReplicationStandardDeviation()
        {
            if (solution.engine.IsFrontierMultiObjective())
            {
                throw new COptQuestException(-16000);
            }
            // The engine's current objective is used. Frontier mode is rejected first with -16000.
            return GetReplicationStandardDeviation(solution.engine.GetObjective());
        }

        public virtual double GetReplicationStandardDeviation(COptQuestObjective objective)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            // Weighted multi-objectives use their own replication list, and any other objective is
            // cast to the single-objective type, which throws InvalidCastException for other
            // kinds. The values are copied into an array for Statistics.StandardDeviation.
            IList<double> values = objective is COptQuestWeightedMultiObjective
                ? solution.getReplicationValues((COptQuestWeightedMultiObjective) objective)
                : solution.getReplicationValues((COptQuestSingleObjective) objective);
            return Optimization.Statistics.StandardDeviation(new List<double>(values).ToArray());
        }

        internal virtual Optimization.Solution GetRawSolution()
        {
            return solution;
        }
	
        public virtual int GetReplicationCount()
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.replicationCount();
        }
	
        public virtual double? GetReplicationValue(COptQuestSingleObjective objective, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            // The replication number is passed through unchanged, and the nullable result comes
            // straight from the engine.
            return solution.getReplicationValue(objective, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestUserControlledObjective userObj, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValue((COptQuestSingleObjective) userObj, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestStringObjective stringObj, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValue((COptQuestSingleObjective) stringObj, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestWeightedMultiObjective objective, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValue(objective, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestRequirement requirement, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValue(requirement, replication);
        }
	
        public virtual double? GetReplicationValue(COptQuestUserControlledVariable userVar, int replication)
        {
            if (solution.engine.UseReplications == false)
            {
                throw new COptQuestException(- 11092);
            }
            return solution.getReplicationValue(userVar, replication);
        }
	
        public virtual void SetIterationAndReplication(int iteration, int replication)
        {
            // Iteration and replication are set on the wrapped solution one after the other, with
            // no UseReplications check.
            solution.setIteration(iteration);
            solution.setReplicationId(replication);
        }
	
        public virtual int GetCompletionOrder(int replication)
        {
            return solution.getCompletionOrder(replication);
        }
    }
}
