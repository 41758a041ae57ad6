using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Optimization
{
	using COptQuestException = com.qualavan.optquest.COptQuestException;
	using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
	using COptQuestDiscreteVariable = com.qualavan.optquest.COptQuestDiscreteVariable;
	using COptQuestDualRequirement = com.qualavan.optquest.COptQuestDualRequirement;
	using COptQuestEQConstraint = com.qualavan.optquest.COptQuestEQConstraint;
	using COptQuestEnumerationVariable = com.qualavan.optquest.COptQuestEnumerationVariable;
	using COptQuestFrontierMultiObjective = com.qualavan.optquest.COptQuestFrontierMultiObjective;
	using COptQuestGEConstraint = com.qualavan.optquest.COptQuestGEConstraint;
	using COptQuestLEConstraint = com.qualavan.optquest.COptQuestLEConstraint;
	using COptQuestLowerRequirement = com.qualavan.optquest.COptQuestLowerRequirement;
	using COptQuestMultiObjective = com.qualavan.optquest.COptQuestMultiObjective;
	using COptQuestObjective = com.qualavan.optquest.COptQuestObjective;
	using COptQuestOrConstraint = com.qualavan.optquest.COptQuestOrConstraint;
	using COptQuestOrRequirement = com.qualavan.optquest.COptQuestOrRequirement;
	using COptQuestPermutationVariable = com.qualavan.optquest.COptQuestPermutationVariable;
	using COptQuestPortfolioLowerRequirement = com.qualavan.optquest.COptQuestPortfolioLowerRequirement;
	using COptQuestPortfolioUpperRequirement = com.qualavan.optquest.COptQuestPortfolioUpperRequirement;
	using COptQuestRequirement = com.qualavan.optquest.COptQuestRequirement;
	using COptQuestSearchParameters = com.qualavan.optquest.COptQuestSearchParameters;
	using COptQuestSelectionGroup = com.qualavan.optquest.COptQuestSelectionGroup;
	using COptQuestSingleObjective = com.qualavan.optquest.COptQuestSingleObjective;
	using COptQuestStringConstraint = com.qualavan.optquest.COptQuestStringConstraint;
	using COptQuestStringObjective = com.qualavan.optquest.COptQuestStringObjective;
	using COptQuestUpperRequirement = com.qualavan.optquest.COptQuestUpperRequirement;
	using COptQuestUserControlledVariable = com.qualavan.optquest.COptQuestUserControlledVariable;
	using COptQuestVariable = com.qualavan.optquest.COptQuestVariable;
	using COptQuestWeightedMultiObjective = com.qualavan.optquest.COptQuestWeightedMultiObjective;

	/// <summary>
	/// Represents a possible solution (values and objective values) to the given
	/// optimization problem. This allows OptQuest Engine to store and evaluate
	/// solutions. The interface for getting and setting values is public.
	/// </summary>
	internal class Solution : IComparable<Solution>
	{

		internal readonly SearchEngine engine;

		private readonly bool useInfeasibilityIndex;

		private double[] variableValues;
		private double[] normalizedValues;
		private double[] unmappedValues; // non-mapped values

		private OrderedDictionary objectiveValues;
		private IDictionary<COptQuestUserControlledVariable, IDictionary<int, double>> userVariableValues;
		private IDictionary<COptQuestRequirement, SolutionReplications> requirementValues;
		private ISet<int> completedReplications;
		private int completionOrder;

		private IDictionary<int, int> completionOrders;
		private int terminationReason = 0;

		private int replications = 0;
		private int replicationId;
		private double penalizedObjectiveValue;
		private int hashValue;
		private int iteration = -1;
		private SolutionInfo solutionInfo;
		private bool locked = false;

		private bool beingEvaluated = false; // indicates that this solution is in the middle of being evaluated

		private bool rejected = false; // this is set to true when the solution is manually rejected

		private bool evaluated = false; // true if this has been evaluated

		private ElapsedTimer evaluationTimer = new ElapsedTimer(); // the time spent evaluating this solution (computational time)

		private int evaluationIndex = -1; // index in the queue of solutions, -1 means not in the parallel process

		private MultiObjectiveComponents multiObjectiveComponents = null; // the multi-objective components of this solution

		private int processId = -1; // process id corresponding to this solution

		private long identity = IdSource.NextId(); // identity used for hashing and equality

		private static bool strictEvaluation;
		private static bool logInfeasibleSolutions;
		private static bool traceMapping;

		public Solution(SearchEngine def)
		{
			engine = def;
			useInfeasibilityIndex = engine.IsInfeasibilityIndexUsed();

			variableValues = new double[engine.GetVariableCount()];
			normalizedValues = new double[engine.GetVariableCount()];

			initializeCollections();
		}

		public Solution(SearchEngine def, Solution copyValuesSol)
		{
			engine = def;
			useInfeasibilityIndex = engine.IsInfeasibilityIndexUsed();

			variableValues = new double[engine.GetVariableCount()];
			normalizedValues = new double[engine.GetVariableCount()];

			initializeCollections();
			copyValuesFrom(copyValuesSol);
			// User-controlled values are not copied, but calculateHashValue leaves them out too,
			// so the copied hash still matches.
			hashValue = copyValuesSol.hashValue; // the hash value stays the same because the values stay the same
			solutionInfo = copyValuesSol.solutionInfo; // the solution info should get copied too.
		}

		/// <summary>
		/// Gets a set of replication ids that are complete
		/// </summary>
		public virtual ISet<int> getReplicationsCompleteSet()
		{
			return completedReplications;
		}

		private void initializeCollections()
		{
			completionOrders = new Dictionary<int, int>();

			// Insertion order places the components of a multi-objective before the combined
			// objective. completeEvaluation computes in key order, so the components are computed
			// first.
			objectiveValues = new OrderedDictionary();
			if (engine.GetObjective() is COptQuestMultiObjective)
			{
				foreach (COptQuestSingleObjective objective in ((COptQuestMultiObjective) engine.GetObjective()).objectives)
				{ // Index that part of this data structure that carries the objective value separately.
					objectiveValues[objective] = new SolutionReplications(); // Values are needed in aggregateReplicationSolutions.
				}
			}
			if (engine.GetObjective() != null)
			{
				objectiveValues[engine.GetObjective()] = new SolutionReplications();
			}

			requirementValues = new Dictionary<COptQuestRequirement, SolutionReplications>();
			// Every engine requirement gets an entry; any other requirement makes the lookups
			// throw KeyNotFoundException.
			foreach (COptQuestRequirement req in engine.GetRequirements())
			{
				requirementValues[req] = new SolutionReplications();
			}

			userVariableValues = new Dictionary<COptQuestUserControlledVariable, IDictionary<int, double>>();
			foreach (COptQuestVariable var in engine.GetVariables())
			{
				if (var is COptQuestUserControlledVariable)
				{
					userVariableValues[(COptQuestUserControlledVariable) var] = new Dictionary<int, double>();
				}
			}

			completedReplications = new HashSet<int>();
		}

		// This is the main method that compares solutions in the COptQuestEngine
		// It is important to note that the algorithm is different for maximization
		// or minimization.
		public virtual int CompareTo(Solution sol)
		{
			// A negative result means this solution ranks first, so an ascending sort puts the
			// best first. A feasible solution always beats an infeasible one. isFeasible throws on
			// unevaluated solutions; that exception is caught below and turned into 0, so such
			// solutions compare as equal.
			int result = 0;

			try
			{
				// Check for any hard constraint infeasibilities.
				if (isFeasible() && !sol.isFeasible())
				{
					return -1;
				}
				if (sol.isFeasible() && !isFeasible())
				{
					return 1;
				}

				// If here, all feasible or both infeasible
				if (useInfeasibilityIndex && !isFeasible() && !sol.isFeasible())
				{
					// Only pairs that are both infeasible, with the index enabled, compare by
					// infeasibility, lower first. All other pairs compare objectives, including
					// two infeasible solutions when the index is off.
					result = getInfeasibilityIndex().CompareTo(sol.getInfeasibilityIndex());
				}
				else
				{
					if (engine.GetObjective().IsMinimize())
					{
						result = getObjectiveValue().CompareTo(sol.getObjectiveValue());
					}
					else
					{
						// For maximization the operands are swapped, so the larger objective gives
						// a negative result.
						result = sol.getObjectiveValue().CompareTo(getObjectiveValue());
					}
				}

				// if we cant distinguish the order of their evaluation,
				// consider the solution that was put in the queue later
				// evaluated earlier
				if (result == 0)
				{
					// Ties fall to the iteration number, lower first. A solution whose iteration
					// was never set (-1) ranks before all others.
					return iteration.CompareTo(sol.iteration);
				}

				return result;
			}
			catch (COptQuestException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Checks if a all the values of this solutions are the same as another
		/// solution. The precision is how different a variables value is from the
		/// other as far as its range is concerned.
		/// </summary>
		internal virtual bool isEqual(Solution solution, double precision)
		{
			foreach (COptQuestVariable var in engine.AllVariables)
			{
				// The tolerance scales with the variable's range. Example: precision 0.01 on a
				// range of 200 accepts differences up to 2.
				double varRange = var.getVarRange();
				if (Math.Abs(solution.getVariableValue(var.getID()) - variableValues[var.getID()]) > precision * varRange)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the value for a variable.
		/// </summary>
		public virtual double getVariableValue(COptQuestVariable var)
		{
			return variableValues[var.getID()];
		}

		/// <summary>
		/// Gets the value for a variable based on the ID.
		/// </summary>
		public virtual double getVariableValue(int id)
		{
			return variableValues[id];
		}

		/// <summary>
		/// Gets a normalized value for a variable (0 to 1).
		/// </summary>
		public virtual double getNormalizedVariableValue(COptQuestVariable var)
		{
			return normalizedValues[var.getID()];
		}

		/// <summary>
		/// Gets a normalized value for a variable based on its ID (0 to 1).
		/// </summary>
		public virtual double getNormalizedVariableValue(int id)
		{
			return normalizedValues[id];
		}

		internal virtual double getUnMappedVariableValue(COptQuestVariable var)
		{
			// Until saveUnMapped is called, the current values are returned.
			if (unmappedValues == null)
			{
				return variableValues[var.getID()];
			}
			else
			{
				return unmappedValues[var.getID()];
			}
		}

		internal virtual double getRequirementValue(COptQuestRequirement req)
		{
			return requirementValues[req].GetSolutionValue();
		}

		/// <summary>
		/// Sets the value for a variable.
		/// </summary>
		public virtual void setVariableValue(COptQuestVariable var, double varValue)
		{
			setVariableValue(var.getID(), varValue);
		}

		/// <summary>
		/// Sets the value for a variable based on the ID.
		/// </summary>
		public virtual void setVariableValue(int varIndex, double varValue)
		{
			if (locked)
			{
				throw new COptQuestException(-10000, "Solution is locked because it is on a queue.");
			}

			variableValues[varIndex] = varValue;
			double lower = engine.GetVariableAt(varIndex).GetLowerBound();
			double upper = engine.GetVariableAt(varIndex).GetUpperBound();
			// Ranges narrower than 0.00001 use 1 to avoid dividing by zero. Example: bounds 10..20
			// with value 15 give 0.5; bounds 5..5 with value 5 give 0. Values outside the bounds
			// give normalized values outside 0..1.
			double range = upper - lower < 0.00001d ? 1.0d : upper - lower;
			normalizedValues[varIndex] = (varValue - lower) / (range);
		}

		/// <summary>
		/// Copies the variable values from to this solution from other solution.
		/// </summary>
		public virtual void copyValuesFrom(Solution source)
		{
			COptQuestVariable theVar;

			int myLen = engine.GetVariableCount();
			myLen = Math.Min(myLen, source.getVarValueLength());

			// Copies only up to the shorter of the two value arrays and skips user-controlled
			// values, which copyUserControlledFrom handles. Values go through setVariableValue, so
			// normalized values stay in step and a locked target throws.
			for (int i = 0; i < myLen; i++)
			{
				if (!(engine.GetVariableAt(i) is COptQuestUserControlledVariable))
				{
					theVar = engine.GetVariableAt(i);
					this.setVariableValue(theVar, source.getVariableValue(theVar));
				}
			}
		}

		internal virtual void copyUserControlledFrom(Solution source)
		{
			COptQuestVariable theVar;

			int myLen = engine.GetVariableCount();
			myLen = Math.Min(myLen, source.getVarValueLength());

			for (int i = 0; i < myLen; i++)
			{
				if (engine.GetVariableAt(i) is COptQuestUserControlledVariable)
				{
					theVar = engine.GetVariableAt(i);
					this.setVariableValue(theVar, source.getVariableValue(theVar));
				}
			}
		}

		/// <summary>
		/// Determines if the objective value of this solution is better (according
		/// to optimization direction) that the objective value of the passed in
		/// solution.
		/// </summary>
		public virtual bool isBetterObjectiveValue(Solution sol)
		{
			int result = 0;
			result = getObjectiveValue().CompareTo(sol.getObjectiveValue());

			// Equal values count as better in neither direction.
			if (engine.GetObjective().IsMinimize())
			{
				return result < 0;
			}
			return result > 0;
		}

		/// <summary>
		/// Gets the objective value from the objective value collection.
		/// </summary>
		public virtual double getObjectiveValue()
		{
			COptQuestObjective obj = engine.GetObjective();
			return ((SolutionReplications) objectiveValues[obj]).GetSolutionValue();
		}

		/// <summary>
		/// Gets the solution value for an objective. Exception if there is no
		/// objective by that name.
		/// </summary>
		public virtual double getObjectiveValue(COptQuestObjective objective)
		{
			SolutionReplications value = (SolutionReplications) objectiveValues[objective];
			// OrderedDictionary returns null for an unknown key, which becomes error -11045.
			if (value == null)
			{
				throw new COptQuestException(-11045);
			}
			return value.GetSolutionValue();
		}

		/// <summary>
		/// Sets the value of an objective.
		/// </summary>
		internal virtual void setObjectiveValue(COptQuestObjective objective, double objValue)
		{
			((SolutionReplications) objectiveValues[objective]).SetSolutionValue(objValue);
		}

		/// <summary>
		/// Sets the value of a requirement (called from the evaluator).
		/// </summary>
		internal virtual void setRequirementValue(COptQuestRequirement req, double val)
		{
			requirementValues[req].SetSolutionValue(val);
		}

		/// <summary>
		/// Penalized objective value for this solution (set by the evaluator).
		/// </summary>
		internal virtual void setPenalizedObjectiveValue(double penalizedValue)
		{
			penalizedObjectiveValue = penalizedValue;
		}

		/// <summary>
		/// Retrieves the penalized objective value for this solution.
		/// </summary>
		internal virtual double getPenalizedObjectiveValue()
		{
			if (evaluated)
			{
				return penalizedObjectiveValue;
			}
			else
			{
				// Outside strict mode, an unevaluated solution reports 0 instead of throwing.
				if (strictEvaluation)
				{
					throw new COptQuestException(0, "Retrieving penalized objective value from a solution that has not been evaluated.");
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Clears this solution as evaluated. Needed because a solution can
		/// potentially be used multiple times to represent a new solution by the
		/// search algorithm.
		/// </summary>
		internal virtual void clearEvaluated()
		{
			evaluated = false;
		}

		/// <summary>
		/// Sets this solution to be completly evaluated. (This needs to be true before
		/// this solutions objective / requirement values can be retrieved.).
		/// </summary>
		internal virtual void setEvaluated()
		{
			evaluated = true;
		}

		/// <summary>
		/// Determines if this solution has been evaluated.
		/// </summary>
		public virtual bool isEvaluated()
		{
			return evaluated;
		}

		/// <summary>
		/// Determines if this solution is feasible (feasibe with respect to constraints).
		/// </summary>
		internal virtual bool isFeasible()
		{
			// Checks run in this order: rejection, missing objective values (NaN), standalone
			// requirements, string constraints, then or-requirements.
			if (!isEvaluated())
			{
				throw new COptQuestException(-10000, "IsFeasible() - solution has not been evaluated.");
			}

			if (isRejected())
			{
				return false;
			}

			// If the objective value is NaN, then an objective is missing.
			foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
			{
				if (double.IsNaN(((SolutionReplications) objectiveValues[obj]).GetSolutionValue()))
				{
					return false;
				}
			}

			if (engine.GetRequirements().Count == 0 && engine.GetOrRequirements().Count == 0)
			{
				return true;
			}

			foreach (COptQuestRequirement req in engine.GetRequirements())
			{
				// Requirements inside an or-requirement are skipped here. The loop below accepts a
				// group when any single member is feasible.
				if (!req.isInOrRequirement() && !req.isFeasible(getRequirementValue(req)))
				{
					return false;
				}
			}

			foreach (COptQuestStringConstraint cons in engine.StringConstraints)
			{
				if (!cons.isFeasible(this, false))
				{
					return false;
				}
			}

			foreach (COptQuestOrRequirement cons in engine.GetOrRequirements())
			{
				bool val = false;
				foreach (COptQuestRequirement req in cons.GetRequirements())
				{
					if (req.isFeasible(getRequirementValue(req)))
					{
						val = true;
					}
				}
				if (!val)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Will check if this solution is valid, based on whether all the
		/// constraints are satisfied or not.  Note that only the value of the
		/// variables is taken into account, requirement and objective values for
		/// this solution are not considered.
		/// </summary>
		internal virtual bool isValidSolution()
		{
			if (!areVariablesValid(0.00001))
			{
				return false;
			}
			if (!areConstraintsValid(false))
			{
				return false;
			}
			return true;
		}

		internal virtual bool areVariablesValid(double tolerance)
		{
			// check variable feasibility
			foreach (COptQuestVariable var in engine.GetVariables())
			{
				if (!(var is COptQuestUserControlledVariable) && !var.IsValidValue(variableValues[var.getID()], tolerance))
				{
					return false;
				}
			}
			return true;
		}

		internal virtual bool areConstraintsValid(bool zeroTolerance)
		{
			foreach (COptQuestConstraint con in engine.GetConstraints())
			{
				if (!con.isFeasible(this, zeroTolerance))
				{
					return false;
				}
			}
			foreach (COptQuestConstraint con in engine.GetPendingConstraints())
			{
				if (!con.isFeasible(this, zeroTolerance))
				{
					return false;
				}
			}
			foreach (COptQuestOrConstraint orCons in engine.GetOrConstraints())
			{
				if (!orCons.isFeasible(this, zeroTolerance))
				{
					return false;
				}
			}
			return true;
		}

		private bool hasInfeasibleRequirements()
		{
			if (!engine.HasNonUserRequirements())
			{
				return false;
			}

			// String constraints recompute their requirement values before those values are read
			// below.
			foreach (COptQuestStringConstraint strCons in engine.StringConstraints)
			{
				if (strCons.getNumberOfRequirements() > 0)
				{
					strCons.calculateRequirementValues(this);
				}
			}

			// check requirements
			foreach (COptQuestRequirement req in engine.GetRequirements())
			{
				// Requirements that use user-controlled variables, or that are not standalone, are
				// ignored here.
				if (!req.hasUserVariables() && req.isStandalone())
				{
					if (getAbsoluteDeviation(req, req.GetLowerBound(), req.GetUpperBound()) > 0)
					{
						return true;
					}
				}
			}

			// check or requirements
			foreach (COptQuestOrRequirement orReq in engine.GetOrRequirements())
			{
				if (!orReq.hasUserVariables())
				{
					double infeas = double.MaxValue;
					foreach (COptQuestRequirement req in orReq.GetRequirements())
					{
						// An or-requirement counts as infeasible only when every member deviates.
						// Example: deviations of 3 and 0 give 0.
						infeas = Math.Min(getAbsoluteDeviation(req, req.GetLowerBound(), req.GetUpperBound()), infeas);
					}
					if (infeas > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		private void logInfeasibleSolution()
		{
			if (!logInfeasibleSolutions)
			{
				return;
			}
			DebugLog.WriteText("** Infeasible Solution **");
			DebugLog.WriteText("Total infeasible solutions = " + engine.InfeasibleSolutionCount);

			DebugLog.WriteText("Variables");
			foreach (COptQuestVariable var in engine.GetVariables())
			{
				double val = variableValues[var.getID()];
				bool valid = var.IsValidValue(val, 0.00001);
				string status;
				if (valid)
				{
					status = "Valid";
				}
				else
				{
					status = "Invalid";
				}
				DebugLog.WriteText(status + " Variable = " + var.GetName() + " LB = " + var.GetLowerBound() + " Value =  " + val + " UB " + var.GetUpperBound() + " Step " + var.GetStepSize());
			}

			if (engine.HasConstraints())
			{
				DebugLog.WriteText("Constraints");
				foreach (COptQuestConstraint con in engine.GetConstraints())
				{
					bool feasible = con.isFeasible(this, false);
					double lhs = con.getLHSValue(this);
					double rhs = con.GetRHS();
					String conInequality;
					if (con is COptQuestLEConstraint)
					{
						conInequality = " <= ";
					}
					else if (con is COptQuestGEConstraint)
					{
						conInequality = " >= ";
					}
					else
					{
						// Any constraint that is neither <= nor >= is printed as an equality.
						conInequality = " = ";
					}
					if (feasible)
					{
						DebugLog.WriteText("Feasible: " + lhs + conInequality + rhs);
					}
					else
					{
						DebugLog.WriteText("Infeasible: " + lhs + conInequality + rhs);
					}
				}
			}

			DebugLog.WriteText("** End Solution **");
		}

		// This method is called by the finite change modification to resolve
		// infeasible solutions. It makes adjustments to individual
		// variables while halting when we reach a valid solution OR
		// flag if we notice it headed in the wrong directions
		private bool repairWithTabuSearch(double varPrecision)
		{
			// The search works on a copy (current). This solution is overwritten only when a move
			// brings the worst constraint to zero distance.
			long startTime = Clock.CurrentTimeMillis();
			// With AllowNonEnumeration set, rounding replaces the tabu search entirely.
			if (engine.AllowNonEnumeration)
			{
				return repairByRounding(varPrecision);
			}

			List<TabuEntry> tabus = null;

			Solution current = new Solution(engine);
			current.copyValuesFrom(this);

			COptQuestVariable bestVar = null;
			double bestVal = 0;

			double bestInfeasInfoInfeas = -1;
			double lastImprovingInfeas = -1;

			int lastBestIdx = -1;

			// The visiting order comes from a permutation seeded with the engine's current
			// iteration, so the same iteration repeats the same order. The sequence covers IDs 0
			// to CountRealVariables - 1.
			SeededPermutation gen = new SeededPermutation(3489 * engine.CurrentIteration);
			gen.InitSequence(0, engine.CountRealVariables() - 1);

			int maxIter;
			if (engine.AllowNonEnumeration)
			{
				maxIter = 10;
			}
			else
			{
				maxIter = 100;
			}

			// The search always targets the single most infeasible linear constraint; variables
			// not in it are passed over.
			InfeasibleConstraintInfo infeasConstInfo = findMostInfeasibleConstraint(this);

			int iter = 1;
			while (iter < maxIter)
			{

				int i = gen.NextCycled();
				// end result - all vars have been modified, return best
				if (lastBestIdx == i)
				{
					// lastBestIdx holds the first variable tried since the last accepted move, so
					// meeting it again means a full cycle brought no improvement. The least bad
					// rejected move is then forced, made tabu, and the iteration counter advances.
					// Only these forced moves count toward maxIter. If no move was even tried, the
					// loop ends.
					if (bestVar == null)
					{
						break;
					}

					current.setVariableValue(bestVar, bestVal);
					infeasConstInfo.distance = bestInfeasInfoInfeas;
					// Update tabu and viable list
					addTabu(ref tabus, bestVar, bestVal, iter);
					lastImprovingInfeas = bestInfeasInfoInfeas;
					bestInfeasInfoInfeas = -1;
					lastBestIdx = -1;
					iter++;

					removeExpiredTabus(tabus, iter);

					// A new seed for each forced move makes the next cycle visit the variables in
					// a different order.
					gen = new SeededPermutation((3489 + iter) * engine.CurrentIteration);
					gen.InitSequence(0, engine.CountRealVariables() - 1);
					continue;
				}
				if (lastBestIdx == -1)
				{
					lastBestIdx = i;
				}

				COptQuestVariable var = engine.GetVariableAt(i);
				if (infeasConstInfo.constraint.containsVariable(var))
				{
					double coeff = infeasConstInfo.constraint.getCoefficientOf(var);
					InfeasibleConstraintInfo possInfeasInfo = new InfeasibleConstraintInfo(this);

					bool searchAllValues = false;

					double varval = current.getVariableValue(var);
					double newValue = 0;

					// I. Binary Variables - flip
					if (var.isZeroOne() || var.isFixed())
					{
						// Zero-one and fixed variables flip to the opposite bound. A flip that is
						// tabu passes the variable over.
						if (SearchEngine.IsNear(varval, var.GetLowerBound()))
						{
							newValue = var.GetUpperBound();
						}
						else
						{
							newValue = var.GetLowerBound();
						}
						if (isTabu(tabus, var, newValue))
						{
							continue;
						}
						current.setVariableValue(var, newValue);
						possInfeasInfo = findMostInfeasibleConstraint(current);

					}
						// II. Discrete Variables - search along the steps
					else if (var is COptQuestDiscreteVariable)
					{
						COptQuestDiscreteVariable disVar = (COptQuestDiscreteVariable) var;

						// Lowering the value reduces lhs in three cases: <= with a positive
						// coefficient, >= with a negative coefficient, or = with a positive
						// coefficient and lhs above rhs. Example: 2x + y <= 10 at lhs 14 searches
						// x downward. Every other case searches upward.
						RepairCandidate bestReapirInfo = new RepairCandidate(this);

						// are we inc or dec direction - depending on which gets us closer faster
						if ((infeasConstInfo.constraint is COptQuestLEConstraint && coeff > 0) || (infeasConstInfo.constraint is COptQuestGEConstraint && coeff < 0) || (infeasConstInfo.constraint is COptQuestEQConstraint && coeff > 0 && infeasConstInfo.constraint.GetRHS() < infeasConstInfo.lhsValue))
						{
							// Searching for a reduction in the infeasibility, so may multiple by a pos number
							for (int count = 0; count < disVar.GetValueCount(); count++)
							{
								// Candidates run up from the lower bound in steps and stop before
								// the current value, so the lowest steps are tried first.
								newValue = disVar.GetLowerBound() + disVar.GetStepSize() * count;

								// don't check more than the current value
								if (newValue >= varval)
								{
									break;
								}
								if (tryRepairValue(tabus, bestReapirInfo, newValue, varval, var, possInfeasInfo, current, lastImprovingInfeas))
								{
									searchAllValues = shouldContinueSearch(searchAllValues, bestReapirInfo, infeasConstInfo, possInfeasInfo, var);
									if (!searchAllValues)
									{
										break;
									}
								}
							}
						} // are we inc or dec direction
						else
						{
							// Searching for a reduction in the infeasibility, so may multiple by a neg number

							for (int count = disVar.GetValueCount() - 1; count >= 0; --count)
							{
								// Candidates run down from the top step and stop at the current
								// value.
								newValue = disVar.GetLowerBound() + disVar.GetStepSize() * count;

								// don't check less than the current value
								if (newValue <= varval)
								{
									break;
								}
								if (tryRepairValue(tabus, bestReapirInfo, newValue, varval, var, possInfeasInfo, current, lastImprovingInfeas))
								{
									searchAllValues = shouldContinueSearch(searchAllValues, bestReapirInfo, infeasConstInfo, possInfeasInfo, var);
									if (!searchAllValues)
									{
										break;
									}
								}
							}
						}

						// only set the searched for value if we found a better search for it
						if (double.IsNaN(bestReapirInfo.value))
						{
							continue;
						}

						newValue = bestReapirInfo.value;
						current.setVariableValue(var, newValue);
						possInfeasInfo = findMostInfeasibleConstraint(current);

					} // end discrete
						// III. Enumerated Variables - search sampling of all values
					else if (var is COptQuestEnumerationVariable)
					{
						COptQuestEnumerationVariable enuVar = (COptQuestEnumerationVariable) var;

						RepairCandidate bestRepairInfo = new RepairCandidate(this);

						// are we inc or dec direction - depending on which gets us closer faster
						if ((infeasConstInfo.constraint is COptQuestLEConstraint && coeff > 0) || (infeasConstInfo.constraint is COptQuestGEConstraint && coeff < 0) || (infeasConstInfo.constraint is COptQuestEQConstraint && coeff > 0 && infeasConstInfo.constraint.GetRHS() < infeasConstInfo.lhsValue))
						{
							// Searching for a reduction in the infeasibility, so may multiple by a pos number
							for (int count = enuVar.IndexOfNearestValue(varval) - 1; count >= 0; count--)
							{
								// These are the values at indices below the one nearest the
								// current value, taken nearest first.
								newValue = enuVar.GetValue(count);
								if (tryRepairValue(tabus, bestRepairInfo, newValue, varval, var, possInfeasInfo, current, lastImprovingInfeas))
								{
									searchAllValues = shouldContinueSearch(searchAllValues, bestRepairInfo, infeasConstInfo, possInfeasInfo, var);
									if (!searchAllValues)
									{
										break;
									}
								}
							}
						} // are we inc or dec direction
						else
						{
							// Searching for a reduction in the infeasibility, so may multiple by a neg number
							for (int count = enuVar.IndexOfNearestValue(varval) + 1; count < var.GetValueCount(); count++)
							{
								newValue = enuVar.GetValue(count);
								if (tryRepairValue(tabus, bestRepairInfo, newValue, varval, var, possInfeasInfo, current, lastImprovingInfeas))
								{
									searchAllValues = shouldContinueSearch(searchAllValues, bestRepairInfo, infeasConstInfo, possInfeasInfo, var);
									if (!searchAllValues)
									{
										break;
									}
								}
							}
						}

						// only set the searched for value if we found a better search for it
						if (double.IsNaN(bestRepairInfo.value))
						{
							continue;
						}

						newValue = bestRepairInfo.value;
						current.setVariableValue(var, newValue);
						possInfeasInfo = findMostInfeasibleConstraint(current);

					}
					else
					{ // not a variable type handled here
						continue;
					}

					// check if the solution became feasible
					if (SearchEngine.IsNear(possInfeasInfo.distance, 0))
					{
						// Zero distance only covers the linear constraints scanned by
						// findMostInfeasibleConstraint. Bounds, steps and other constraint kinds
						// are settled by the mapping and the full validity check before success is
						// counted.
						copyValuesFrom(current);
						mapToFeasibleWithoutMIP();
						if (isValidSolution())
						{
							engine.SolutionStatistics.TabuRepairSuccesses++;
							engine.TabuRepairMilliseconds += Clock.CurrentTimeMillis() - startTime;
							return true;
						}
						else
						{
							engine.SolutionStatistics.TabuRepairFailures++;
							engine.TabuRepairMilliseconds += Clock.CurrentTimeMillis() - startTime;
							return false;
						}
					}

					// A strictly smaller distance is accepted at once, resets the cycle marker and
					// makes the new value tabu. The worst constraint may now be a different one.
					if (possInfeasInfo.distance < infeasConstInfo.distance)
					{
						// reset the other iterator
						lastBestIdx = -1;
						infeasConstInfo = possInfeasInfo;

						// move on
						addTabu(ref tabus, var, newValue, iter);
					}
					else
					{
						// A rejected move is undone but remembered if it is the least bad so far,
						// so it can be forced at the end of a cycle.
						current.setVariableValue(var, varval);

						// This is the best change, but it was not good enough to accept
						if (bestInfeasInfoInfeas < 0 || possInfeasInfo.distance < bestInfeasInfoInfeas)
						{
							bestVar = var;
							bestVal = newValue;
							bestInfeasInfoInfeas = possInfeasInfo.distance;
						}
					}
				}
			} // end while

			// Reaching maxIter counts as a failure. Elapsed time is recorded on every exit except
			// the opening rounding branch.
			engine.SolutionStatistics.TabuRepairFailures++;
			engine.TabuRepairMilliseconds += Clock.CurrentTimeMillis() - startTime;
			if (engine.AllowNonEnumeration && repairByRounding(varPrecision))
			{
				return true;
			}
			return false;
		}

		private bool shouldContinueSearch(bool searchAllValues, RepairCandidate bestInfo, InfeasibleConstraintInfo currentInfeasConstInfo, InfeasibleConstraintInfo infeasConstInfo, COptQuestVariable var)
		{
			// Decides whether to try further values after a recorded trial; once true, it stays
			// true for the rest of the scan. The scan continues when the trial moved the worst
			// constraint to a different one that also contains the variable. It also continues
			// when the targeted constraint is an equality, which can be overshot in either
			// direction.
			if (searchAllValues)
			{
				return true;
			}
			if (!infeasConstInfo.constraint.Equals(currentInfeasConstInfo.constraint))
			{
				if (infeasConstInfo.constraint.containsVariable(var))
				{
					return true;
				}
			}
			if (currentInfeasConstInfo.constraint is COptQuestEQConstraint)
			{
				return true;
			}
			return false;
		}

		private bool tryRepairValue(List<TabuEntry> tabus, RepairCandidate bestInfo, double newVal, double oldVal, COptQuestVariable var, InfeasibleConstraintInfo infeasConstInfo, Solution current, double lastImprovingInfeas)
		{
			// Returns false when the value was not tried (equal to the current value, or tabu) and
			// true when it was. A trial leaves newVal written into current.
			if (SearchEngine.IsNear(oldVal, newVal))
			{
				return false;
			}
			if (isTabu(tabus, var, newVal))
			{
				return false;
			}
			current.setVariableValue(var, newVal);
			infeasConstInfo.CopyFrom(findMostInfeasibleConstraint(current));
			// A distance equal to that of the last forced move counts as tried but is not
			// recorded, so the search does not settle back on that level.
			if (lastImprovingInfeas >= 0 && SearchEngine.IsNear(infeasConstInfo.distance, lastImprovingInfeas))
			{
				return true;
			}
			// A negative infeasibility means no candidate has been recorded yet.
			if (bestInfo.infeasibility < 0)
			{
				bestInfo.value = newVal;
				bestInfo.infeasibility = infeasConstInfo.distance;
			}
			else if (infeasConstInfo.distance < bestInfo.infeasibility)
			{
				bestInfo.value = newVal;
				bestInfo.infeasibility = infeasConstInfo.distance;
			}
			else if (SearchEngine.IsNear(infeasConstInfo.distance, bestInfo.infeasibility) && System.Math.Abs(newVal - oldVal) < System.Math.Abs(bestInfo.value - oldVal))
			{
				// When distances are equal, the smaller move from the old value wins.
				bestInfo.value = newVal;
				bestInfo.infeasibility = infeasConstInfo.distance;
			}
			return true;
		}

		// is the variable / value pair on the tabu list?
		private bool isTabu(List<TabuEntry> tabus, COptQuestVariable var, double val)
		{
			// A null list means nothing is tabu yet; addTabu creates the list through ref.
			if (tabus == null)
			{
				return false;
			}

			foreach (TabuEntry tabu in tabus)
			{
				if (tabu.variable == var)
				{
					if (SearchEngine.IsNear(tabu.value, val))
					{
						return true;
					}
				}
			}
			return false;
		}

		// add the tabu elem (this var, val, for 'length' number of iterations ahead
		private void addTabu(ref List<TabuEntry> tabus, COptQuestVariable var, double val, int iter)
		{
			if (tabus == null)
			{
				tabus = new List<TabuEntry>();
			}

			// The tenure base is the enumeration's value count or the engine's variable count, and
			// never less than 8. An entry expires at iter + NextInt(base/4, base/2). Example: 20
			// variables give NextInt(5, 10); the floor of 8 gives NextInt(2, 4).
			int tenureBase = 0;
			if (var is COptQuestEnumerationVariable)
			{
				tenureBase = ((COptQuestEnumerationVariable) var).GetValueCount();
			}
			else
			{
				tenureBase = engine.GetVariableCount();
			}

			if (tenureBase < 8)
			{
				tenureBase = 8;
			}
			TabuEntry tabu = new TabuEntry(this, var, val, iter + (engine.RandomSource.NextInt(tenureBase / 4, tenureBase / 2)));
			tabus.Add(tabu);
		}

		// removes items on the list that have expired
		private void removeExpiredTabus(List<TabuEntry> tabus, int iter)
		{
			if (tabus == null)
			{
				return;
			}

			for (int i = tabus.Count - 1; i >= 0; i--)
			{
				TabuEntry tabu = tabus[i];
				// An entry stays tabu through the iteration equal to its expiry and is dropped
				// after it. The loop runs backward so that removals do not skip entries.
				if (tabu.expiry < iter)
				{
					tabus.Remove(tabu);
				}
			}
		}

		// find the most infeasibile constraint
		private InfeasibleConstraintInfo findMostInfeasibleConstraint(Solution sol)
		{
			// Starting at -1 means the first constraint is taken even when it is satisfied
			// (distance 0), so constraint stays null only when there are no constraints. On ties,
			// the earlier constraint is kept.
			double infeasConstInfeas = -1;
			double infeasConstLhs = -1;
			COptQuestConstraint infeasCons = null;
			foreach (COptQuestConstraint con in engine.GetConstraints())
			{
				double lhs = 0;
				double rhs = con.GetRHS();
				for (int i = 0; i < con.GetNumberOfVariables(); i++)
				{
					COptQuestVariable var = con.GetVariableAt(i);
					lhs += con.GetCoefficientAt(i) * sol.getVariableValue(var);
				}

				double distance = 0;
				// A constraint satisfied within 0.00001 has distance 0. Example: x + y <= 10 with
				// x = 7 and y = 6 gives distance 3; lhs 13 is kept for the direction test.
				if (con is COptQuestLEConstraint && lhs > rhs + 0.00001d)
				{
					distance = lhs - rhs;
				}
				if (con is COptQuestGEConstraint && lhs < rhs - 0.00001d)
				{
					distance = rhs - lhs;
				}
				if (con is COptQuestEQConstraint && !SearchEngine.IsNear(lhs, rhs))
				{
					distance = System.Math.Abs(lhs - rhs);
				}

				if (distance > infeasConstInfeas)
				{
					infeasConstInfeas = distance;
					infeasConstLhs = lhs;
					infeasCons = con;
				}
			}

			return new InfeasibleConstraintInfo(this, infeasCons, infeasConstInfeas, infeasConstLhs);

		}

		/// <summary>
		/// Adjusts values of solutions to satisfy constraints. This is mostly used
		/// in the 'repair' search routine. Returns false if no adjustment could
		/// be computed.
		/// </summary>
		internal virtual bool mapToConstraints(int changeIndex)
		{
			// get max scale factor
			double scale = int.MaxValue;
			// int.MaxValue marks a variable that no constraint touched; later code tests for it
			// with IsNear.
			double[] varScale = new double[engine.GetVariableCount()];
			for (int i = 0; i < engine.GetVariableCount(); i++)
			{
				varScale[i] = int.MaxValue;
			}
			double rhs, lhs;
			rhs = 0;
			lhs = 0;

			foreach (COptQuestConstraint cons in engine.GetConstraints())
			{
				rhs = cons.GetRHS();
				lhs = cons.getLHSValue(this);
				// need no div by zero
				if (SearchEngine.IsNear(lhs, 0))
				{
					// A single constraint with a zero left side aborts the whole mapping, and no
					// value has been changed yet.
					return false;
				}

				foreach (ConstraintTerm var in cons.getTerms())
				{
					if (!SearchEngine.IsNear(var.getCoefficient(), 0))
					{
						int id = var.getVariable().getID();
						// This is the shift of this one variable that alone moves lhs onto rhs.
						// Example: coefficient 2 with rhs - lhs = 4 gives +2. For each variable,
						// the smallest shift over its constraints is kept.
						double divide = (rhs - lhs) / var.getCoefficient();
						if (divide < varScale[id])
						{
							varScale[id] = divide;
						}
					}
				}
				// This is the fraction by which every term must grow to move this constraint's lhs
				// onto its rhs: lhs * (1 + (rhs - lhs) / lhs) = rhs. Example: lhs 8 and rhs 10
				// give 0.25. The smallest fraction over all constraints is kept.
				double totalScale = (rhs - lhs) / lhs;
				if (totalScale < scale)
				{
					scale = totalScale;
				}
			}

			// scale all constrained variables when no single variable is given
			if (changeIndex == -1)
			{
				if (scale == int.MaxValue)
				{
					return false;
				}
				// if we end up on 0s, this causes a non reversible 0
				if (SearchEngine.IsNear(scale, 0))
				{
					return false;
				}
				for (int i = 0; i < engine.GetVariableCount(); i++)
				{
					if (!SearchEngine.IsNear(varScale[i], int.MaxValue))
					{
						// Every variable that appears in any constraint is scaled, not only the
						// terms of the tightest constraint.
						variableValues[i] = variableValues[i] * (1 + scale);
					}
				}
			}
			else
			{
				if (SearchEngine.IsNear(varScale[changeIndex], int.MaxValue))
				{
					return false;
				}
				variableValues[changeIndex] = variableValues[changeIndex] + varScale[changeIndex];
			}

			// Here discrete values are rounded up to their step, whereas mapToFeasibleWithoutMIP
			// uses Satisfy.
			mapToBounds(true);
			return true;
		}

		private bool repairWithResourceMapping(double varPrecision)
		{
			if (traceMapping)
			{
				Console.Write(" Pre: ");
				for (int i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}

			// First Pass - bound the constrained variables and fix each violated constraint
			foreach (COptQuestConstraint con in this.engine.GetConstraints())
			{
				// Constraints are handled one at a time in engine order, and repairing a later one
				// can break an earlier one, so a full check follows the pass.
				foreach (ConstraintTerm var in con.getTerms())
				{
					// Only variables that appear in a constraint are clamped here.
					COptQuestVariable optqVar = var.getVariable();

					// keep the variables within their bounds
					if (variableValues[optqVar.getID()] < optqVar.GetLowerBound())
					{
						variableValues[optqVar.getID()] = optqVar.GetLowerBound();
					}
					if (variableValues[optqVar.getID()] > optqVar.GetUpperBound())
					{
						variableValues[optqVar.getID()] = optqVar.GetUpperBound();
					}
				}
				// Constraints that are still violated
				if (!con.isFeasible(this, false))
				{
					distributeViolation(con);
				}
				roundConstraintVariables(con);
			}
			if (traceMapping)
			{
				Console.Write(" Mid: ");
				for (int i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}

			// Second Pass - map the variables if the constraints are satisfied
			if (areConstraintsValid(false))
			{
				// The full mapping runs only once every constraint holds. Otherwise the rounding
				// repair below starts from the partly repaired values.
				mapToFeasibleWithoutMIP();
			}

			if (traceMapping)
			{
				Console.Write(" Mid: ");
				for (int i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}

			bool returnResult = true;
			// if still not valid, fall back to rounding and the solution mapper
			if (isValidSolution())
			{
				engine.SolutionStatistics.ResourceMappingRepairSuccesses++;
			}
			else
			{
				isValidSolution();
				engine.SolutionStatistics.ResourceMappingRepairFailures++;
				returnResult = repairByRounding(varPrecision);

			}

			if (traceMapping)
			{
				Console.Write(" Aft: ");
				for (int i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}

			return returnResult;
		}

		private void distributeViolation(COptQuestConstraint con)
		{
			double rhs = con.GetRHS();
			double lhs = con.getLHSValue(this);
			// distribute the violation proportionally to the room each variable has
			double[] varRoom = new double[engine.GetVariableCount()];
			// Room is indexed by variable ID rather than term position, so the array spans all
			// engine variables.
			for (int i = 0; i < engine.GetVariableCount(); i++)
			{
				varRoom[i] = 0;
			}
			double totalRoom = 0;

			foreach (ConstraintTerm var in con.getTerms())
			{
				double coeff = var.getCoefficient();

				if (!SearchEngine.IsNear(coeff, 0))
				{
					COptQuestVariable optqVar = var.getVariable();
					// Room is how far a term can move in the repairing direction before its
					// variable reaches a bound: down toward the lower bound for <=, up toward the
					// upper bound for >=. Equality constraints get no room here, so they always
					// use the full-range rule below.
					if (con is COptQuestLEConstraint)
					{
						varRoom[optqVar.getID()] = coeff * (variableValues[optqVar.getID()] - optqVar.GetLowerBound());
					}
					if (con is COptQuestGEConstraint)
					{
						varRoom[optqVar.getID()] = coeff * (optqVar.GetUpperBound() - variableValues[optqVar.getID()]);
					}

					totalRoom += varRoom[optqVar.getID()];
				}
			}

			// no room left, use the full variable ranges instead
			if (totalRoom < 0.00001)
			{
				// With no room left, each share comes from coefficient times full variable range
				// instead. If that total is also below 0.00001, the values are left untouched. The
				// results may fall outside the bounds; mapToBounds clamps them later.
				totalRoom = 0;
				for (int i = 0; i < con.GetNumberOfVariables(); i++)
				{
					double numer = con.GetCoefficientAt(i);
					if (!SearchEngine.IsNear(numer, 0))
					{
						COptQuestVariable optqVar = con.GetVariableAt(i);
						varRoom[optqVar.getID()] = numer * optqVar.getVarRange();
						totalRoom += varRoom[optqVar.getID()];
					}
				}
				if (totalRoom < 0.00001)
				{
					return;
				}
			}

			for (int i = 0; i < con.GetNumberOfVariables(); i++)
			{
				if (!SearchEngine.IsNear(con.GetCoefficientAt(i), 0))
				{
					COptQuestVariable optqVar = con.GetVariableAt(i);
					double coeff = con.GetCoefficientAt(i);
					// Each term moves by its share of the excess, divided by its coefficient, so
					// the left side drops by exactly lhs - rhs in total. Example: x + y <= 10 with
					// x = 8, y = 6 and both lower bounds 0 gives room 8 and 6, total 14. x loses
					// 4*8/14 ≈ 2.29 and y loses 4*6/14 ≈ 1.71, which leaves lhs at 10. For >=
					// constraints lhs - rhs is negative, so the same line raises the values.
					variableValues[optqVar.getID()] = variableValues[optqVar.getID()] - (((lhs - rhs) * (varRoom[optqVar.getID()] / totalRoom)) / coeff);
				}
			}

			if (traceMapping)
			{
				Console.Write(" Nxt: ");
				for (int i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}
		}

		private void roundConstraintVariables(COptQuestConstraint con)
		{
			double rhs = con.GetRHS();

			int i;
			// Terms are rounded in a random order seeded by the current iteration, because each
			// rounding changes the lhs that the next term is tested against. For that reason lhs
			// is recomputed for every variable.
			SeededPermutation gen = new SeededPermutation(3489 * engine.CurrentIteration);
			gen.InitRandom(0, con.GetNumberOfVariables() - 1);
			while ((i = gen.DrawRandom()) >= 0)
			{
				if (!SearchEngine.IsNear(con.GetCoefficientAt(i), 0))
				{
					COptQuestVariable var = con.GetVariableAt(i);
					double coeff = con.GetCoefficientAt(i);
					if (!var.IsOnStep(variableValues[var.getID()]))
					{
						double lb = var.RoundDownToStep(variableValues[var.getID()]);
						double ub = var.RoundUpToStep(variableValues[var.getID()]);
						double lowerDistance = Math.Abs(variableValues[var.getID()] - lb);
						double upperDistance = Math.Abs(variableValues[var.getID()] - ub);
						double lhs = con.getLHSValue(this);

						if (con is COptQuestEQConstraint)
						{
							// For = constraints, the value rounds down when lhs would stay at most
							// rhs + 0.00001, and up otherwise. Example: 2x + y = 10 with x = 2.6,
							// step 1 and lhs 10: rounding down gives 8.8, so x becomes 2.
							if (lhs + ((lb - variableValues[var.getID()]) * coeff) <= rhs + 0.00001)
							{
								variableValues[var.getID()] = lb;
							}
							else
							{
								variableValues[var.getID()] = ub;
							}
						}

						if (con is COptQuestLEConstraint)
						{
							// For <= constraints, the nearer lower step is taken only if the
							// constraint still holds. Otherwise the upper step is used, as it is
							// whenever the upper step is at least as near.
							if (lowerDistance < upperDistance)
							{
								if (lhs + ((lb - variableValues[var.getID()]) * coeff) <= rhs + 0.00001)
								{
									variableValues[var.getID()] = lb;
								}
								else
								{
									variableValues[var.getID()] = ub;
								}
							}
							else
							{
								variableValues[var.getID()] = ub;
							}
						}

						if (con is COptQuestGEConstraint)
						{
							// This mirrors the <= case for >= constraints.
							if (upperDistance < lowerDistance)
							{
								// only round up if the constraint stays satisfied
								if (lhs - ((variableValues[var.getID()] - ub) * coeff) >= rhs - 0.00001)
								{
									variableValues[var.getID()] = ub;
								}
								else
								{
									variableValues[var.getID()] = lb;
								}
							}
							else
							{
								variableValues[var.getID()] = lb;
							}
						}
					}
				}
			}

			if (traceMapping)
			{
				Console.Write(" Int: ");
				for (i = 0; i < variableValues.Length; i++)
				{
					Console.Write("" + variableValues[i] + ",");
				}
				Console.WriteLine();
			}
		}

		private bool repairPickN()
		{
			int numVars = engine.GetVariableCount();

			// Zero-one flags are cached in the engine's SelectionRepairState on first use and
			// reused on later calls, so they rely on the variable set staying the same.
			SelectionRepairState info = engine.GetSelectionRepairState();
			if (info.sortedIndices == null)
			{
				info.sortedIndices = new int[numVars];
				info.zeroOneVariables = new bool[numVars];
				info.setToOne = new bool[numVars];


				for (int i = 0; i < numVars; i++)
				{
					if (engine.GetVariableAt(i).isZeroOne())
					{
						info.zeroOneVariables[i] = true;
					}
					else
					{
						info.zeroOneVariables[i] = false;
					}
				}
			}

			for (int i = 0; i < numVars; i++)
			{
				info.sortedIndices[i] = i;
				info.setToOne[i] = false;
			}

			// Variables are ordered by current value, largest first. Groups of adjacent near-equal
			// values are reshuffled with a seed read from the shared state and advanced there, so
			// ties fall differently between calls.
			IndexSorter.SortIndicesDescending(0, numVars - 1, info.sortedIndices, variableValues);

			bool firstTime = true;
			double curVal = 0;
			int curIndex = -1;
			int lastIndex = -1;

			for (int i = 0; i < numVars; i++)
			{
				double theVal = variableValues[info.sortedIndices[i]];

				if (firstTime)
				{
					curVal = theVal;
					curIndex = i;
					firstTime = false;
					continue;
				}

				if (!SearchEngine.IsNear(curVal, theVal))
				{ // if current is different
					firstTime = true;
					lastIndex = i - 1;
					if (curIndex != lastIndex)
					{
						SeededPermutation gen = new SeededPermutation((234 * info.seed++));
						gen.Permute(curIndex, lastIndex, info.sortedIndices);
					}
				}

				if (i == numVars - 1)
				{
					lastIndex = i;
					if (curIndex != lastIndex)
					{
						SeededPermutation gen = new SeededPermutation((234 * info.seed++));
						gen.Permute(curIndex, lastIndex, info.sortedIndices);
					}

				}
			}

			// The working copy starts with every zero-one variable at 0 and all other variables at
			// their current values.
			Solution solution = new Solution(engine);
			for (int i = 0; i < numVars; i++)
			{
				if (!info.zeroOneVariables[i])
				{
					solution.setVariableValue(i, variableValues[i]);
				}
				else
				{
					solution.setVariableValue(i, 0);
				}
			}

			// Zero-one variables are raised to 1 one at a time in that order, keeping earlier ones
			// at 1, and the first valid combination is copied back. If no combination is valid,
			// this solution stays unchanged and false is returned.
			for (int i = 0; i < numVars; i++)
			{
				int j = info.sortedIndices[i];
				if (!info.zeroOneVariables[j])
				{
					solution.setVariableValue(j, variableValues[j]);
				}
				else
				{
					solution.setVariableValue(j, 1);
					if (solution.isValidSolution())
					{
						copyValuesFrom(solution);
						mapToFeasibleWithoutMIP();
						engine.SolutionStatistics.PickOrSelectionRepairSuccesses++;
						return true;
					}
				}
			}
			return false;
		}

		private bool repairSelection()
		{
			int numVars = engine.GetVariableCount();

			SelectionRepairState info = engine.GetSelectionRepairState();
			if (info.sortedIndices == null)
			{
				info.sortedIndices = new int[numVars];
				info.zeroOneVariables = new bool[numVars];
				info.setToOne = new bool[numVars];

				info.selectionCandidates = new int[numVars][][];
				foreach (COptQuestConstraint con in engine.GetConstraints())
				{
					// For constraints of classification 11 or 12, the term with coefficient 1 maps
					// to a group made of the terms with coefficient -1. A variable can collect
					// several groups. Each group array is sized for all terms but one.
					if (con.getClassification() == 11 || con.getClassification() == 12)
					{
						int[] rBarCandidates = new int[con.GetNumberOfVariables() - 1];
						int rXi0Index = -1;
						int candidatesIdx = 0;
						foreach (ConstraintTerm var in con.getTerms())
						{
							int idx = var.getVariable().getID();
							if (SearchEngine.IsNear(var.getCoefficient(), 1))
							{
								rXi0Index = idx;
							}
							if (SearchEngine.IsNear(var.getCoefficient(), -1))
							{
								rBarCandidates[candidatesIdx++] = idx;
							}
						}

						if (info.selectionCandidates[rXi0Index] == null)
						{
							info.selectionCandidates[rXi0Index] = new int[1][];
							info.selectionCandidates[rXi0Index][0] = rBarCandidates;
						}
						else
						{
							int arLen = info.selectionCandidates[rXi0Index].Length;
							int[][] oldArray = info.selectionCandidates[rXi0Index];
							info.selectionCandidates[rXi0Index] = new int[arLen + 1][];
							for (int j = 0; j < arLen; j++)
							{
								info.selectionCandidates[rXi0Index][j] = oldArray[j];
							}
							info.selectionCandidates[rXi0Index][arLen] = rBarCandidates;
						}
					}
				}

				// 1. quick test to see if one is feasible with the lower bound values
				Solution tempSol = new Solution(engine);
				// Only unconstrained variables are set to their lower bound; constrained ones stay
				// at 0. A failure sets termination reason 12 and throws -1201, which can only
				// happen on first use, since this block runs once per state.
				foreach (COptQuestVariable var in engine.GetVariables())
				{
					if (!var.isInConstraint())
					{
						tempSol.setVariableValue(var, var.GetLowerBound());
					}
				}
				if (!tempSol.isValidSolution())
				{
					engine.SetTerminationReason(12);
					throw new COptQuestException(-1201); // throwing it to be visible in the log
				}

				for (int i = 0; i < numVars; i++)
				{
					if (engine.GetVariableAt(i).isZeroOne())
					{
						info.zeroOneVariables[i] = true;
					}
					else
					{
						info.zeroOneVariables[i] = false;
					}
				}
			}

			for (int i = 0; i < numVars; i++)
			{
				info.sortedIndices[i] = i;
				info.setToOne[i] = false;
			}


			IndexSorter.SortIndicesDescending(0, numVars - 1, info.sortedIndices, variableValues);
			bool firstTime = true;
			double curVal = 0;
			int curIndex = -1;
			int lastIndex = -1;

			for (int i = 0; i < numVars; i++)
			{
				double theVal = variableValues[info.sortedIndices[i]];

				if (firstTime)
				{
					curVal = theVal;
					curIndex = i;
					firstTime = false;
					continue;
				}

				if (!SearchEngine.IsNear(curVal, theVal))
				{ // if current is different
					firstTime = true;
					lastIndex = i - 1;
					if (curIndex != lastIndex)
					{
						SeededPermutation gen = new SeededPermutation((234 * info.seed++));
						gen.Permute(curIndex, lastIndex, info.sortedIndices);
					}
				}

				if (i == numVars - 1)
				{
					lastIndex = i;
					if (curIndex != lastIndex)
					{
						SeededPermutation gen = new SeededPermutation((234 * info.seed++));
						gen.Permute(curIndex, lastIndex, info.sortedIndices);
					}

				}
			}

			Solution solution = new Solution(engine);
			for (int ii = 0; ii < numVars; ii++)
			{
				int i = info.sortedIndices[ii];
				if (!info.zeroOneVariables[i])
				{
					solution.setVariableValue(i, variableValues[i]);
				}
				else
				{
					if (SearchEngine.IsNear(solution.getVariableValue(i), 1))
					{
						continue; // the variable has already been set to 1
					}
					// Zero-one values below 0.5 are zeroed in this solution; values of 0.5 or more
					// become 1 in the working copy.
					if (variableValues[i] < 0.5)
					{
						variableValues[i] = 0;
					}
					else
					{
						solution.setVariableValue(i, 1);
						info.setToOne[i] = true;
						if (info.selectionCandidates[i] != null)
						{
							// 2. Outer Loop
							for (int ind = 0; ind < info.selectionCandidates[i].Length; ind++)
							{
								bool brk = false;

								for (int k = 0; k < info.selectionCandidates[i][ind].Length; k++)
								{
									int yiInd = info.selectionCandidates[i][ind][k];
									if (!SearchEngine.IsNear(solution.getVariableValue(yiInd), 1))
									{
										brk = true;
										break;
									}
								}
								if (brk)
								{
									break;
								}

								double maxVal = -1e25;
								int maxIdx = -1;
								for (int k = 0; k < info.selectionCandidates[i][ind].Length; k++)
								{
									int idx = info.selectionCandidates[i][ind][k];
									if (maxIdx == -1 || variableValues[idx] > maxVal)
									{
										maxIdx = idx;
										maxVal = variableValues[idx];
									}
								}
								solution.setVariableValue(maxIdx, 1);
								info.setToOne[maxIdx] = true;
							}
						}

						// On an invalid result, every variable recorded in setToOne is reset to 0,
						// including those set in earlier steps of this pass.
						if (!solution.isValidSolution())
						{
							for (int ii2 = 0; ii2 < numVars; ii2++)
							{
								if (info.setToOne[ii2])
								{
									solution.setVariableValue(ii2, 0);
									info.setToOne[ii2] = false;
								}
							}
						}
					}

				}
			}

			// mapToFeasible rechecks validity after snapping values to their steps.
			copyValuesFrom(solution);
			mapToFeasibleWithoutMIP();

			engine.SolutionStatistics.PickOrSelectionRepairSuccesses++;
			return true;
		}

		/// <summary>
		/// Saves the unmapped variable values to a temp array.
		/// </summary>
		internal virtual void saveUnMapped()
		{
			unmappedValues = new double[variableValues.Length];
			for (int i = 0; i < variableValues.Length; i++)
			{
				unmappedValues[i] = variableValues[i];
			}
		}

		/// <summary>
		/// Tries to map a solution to an feasible solution with respect to hard constraints
		/// and variables.  If all the variables satisfy their types, and there are no
		/// hard constraints, then no mapping is neccesary.
		/// </summary>
		internal virtual bool mapToFeasible(double varPrecision)
		{
			// Bounds and steps are enforced first, so the requirement and validity tests see
			// mapped values.
			mapToFeasibleWithoutMIP();
			bool result;

			// infeasible requirements are first handled by a nonlinear repair search
			if (hasInfeasibleRequirements() && engine.SearchParameters.bHANDLE_NONLINEAR && engine.SearchMode == SearchEngine.SearchModeKind.Standard)
			{
				// The branch requires Standard mode, so switching modes keeps the nested
				// optimization from entering this repair again. createRepairParameters also turns
				// nonlinear handling off.
				engine.SearchMode = SearchEngine.SearchModeKind.NonlinearRepair;
				COptQuestSearchParameters prams = createRepairParameters(varPrecision);
				result = new NonlinearOptimization(engine, this, prams).TryOptimize();
				engine.SearchMode = SearchEngine.SearchModeKind.Standard;
				if (!result)
				{
					return false;
				}
			}

			result = true;
			// now try non-exact mapping
			if (engine.HasConstraints() && !isValidSolution())
			{
				// Only one repair heuristic runs, chosen in this priority order.
				if (engine.UsePickNHeuristic)
				{
					result = repairPickN();
				}
				else if (engine.UseSelectionHeuristic)
				{
					result = repairSelection();
				}
				else if (engine.UseResourceMapping)
				{
					result = repairWithResourceMapping(varPrecision);
				}
				else if (engine.UseTabuHeuristic)
				{
					result = repairWithTabuSearch(varPrecision);
				}
				else
				{
					result = repairByRounding(varPrecision);
				}
				if (result)
				{
					// make sure the variables are integers on the correct steps
					foreach (COptQuestVariable var in engine.GetVariables())
					{
						// Satisfy puts each value back on its type and step, which a repair may
						// have left. Validity is then rechecked, so a repair that reported success
						// can still end in false.
						int id = var.getID();
						variableValues[id] = var.Satisfy(variableValues[id]);
					}
					result = isValidSolution();
				}
			}
			else
			{
				mapToFeasibleWithoutMIP();
			}

			if (!result)
			{
				// Every failure is counted, but details are logged only in strict mode and when
				// logInfeasibleSolutions is set.
				engine.InfeasibleSolutionCount++;
				if (strictEvaluation)
				{
					logInfeasibleSolution();
				}
			}
			return result;
		}

		/// <summary>
		/// puts the values of the COptQuestSelectionGroup variable into the
		/// constituent variables.
		/// </summary>
		internal virtual void mapSelectionGroup()
		{
			foreach (COptQuestSelectionGroup selectionVar in engine.SelectionGroups)
			{
				COptQuestVariable groupVar = selectionVar.selectingVariable;
				double offVal = selectionVar.getValueIndicatingSelectionIsOff();
				// Members are reset to their lower bound when the selecting variable equals the
				// off value. This goes through setVariableValue, so it throws on a locked
				// solution.
				if (SearchEngine.IsNear(getVariableValue(groupVar), offVal))
				{
					foreach (COptQuestVariable var in selectionVar.variables)
					{
						setVariableValue(var, var.GetLowerBound());
					}
				}
			}
		}

		/// <summary>
		/// Maps the variable values to their bounds and types without solving a MIP.
		/// </summary>
		internal virtual void mapToFeasibleWithoutMIP()
		{
			this.mapToBounds(false);
		}

		/// <summary>
		/// Truncates values of integer / discrete variables. It makes continuous variables feasible. After
		/// this method the values will be exactly on the lower boundary, upper boundary or in between.
		/// </summary>
		private void mapToBounds(bool roundDiscreteUp)
		{
			// Selection groups are applied first, so switched-off members are reset to their lower
			// bound and then pass through the same clamping.
			this.mapSelectionGroup();

			foreach (COptQuestVariable var in engine.GetVariables())
			{
				// User-controlled values come from the evaluator, and permutation values are left
				// as they are.
				if (!(var is COptQuestUserControlledVariable) && !(var is COptQuestPermutationVariable))
				{
					int id = var.getID();
					// bound
					variableValues[id] = var.ClampToBounds(variableValues[id]);
					if (var is COptQuestDiscreteVariable)
					{
						COptQuestDiscreteVariable disVar = (COptQuestDiscreteVariable) var;
						if (roundDiscreteUp)
						{
							// Rounding up is used only when called from mapToConstraints.
							variableValues[id] = disVar.RoundUpToStep(variableValues[id]);
						}
						else
						{
							variableValues[id] = disVar.Satisfy(variableValues[id]);
						}
					}
					else if (var is OrConstraintVariable)
					{
						OrConstraintVariable eVar = (OrConstraintVariable) var;
						variableValues[id] = eVar.Satisfy(variableValues[id]);
					}
					// Exclusive ranges are applied last, after clamping and stepping.
					variableValues[id] = var.MoveOutOfExclusiveRanges(variableValues[id]);
				}
			}
		}

		/// <summary>
		/// This method uses a simple method for making a solution integer by rounding. It
		/// applies the solution mapper if this does not produce a solution
		/// that is both valid and feasible.
		/// </summary>
		private bool repairByRounding(double varPrecision)
		{
			mapToFeasibleWithoutMIP();
			if (isValidSolution())
			{
				return true;
			}
			// Or-constraint variables hold the index of the chosen alternative, set here to the
			// most feasible one before the mapper runs.
			foreach (COptQuestVariable var in engine.GetVariables())
			{
				if (!(var is COptQuestUserControlledVariable) && !(var is COptQuestPermutationVariable))
				{
					int id = var.getID();
					if (var is OrConstraintVariable)
					{
						int indexSel = ((OrConstraintVariable) var).FindMostFeasibleConstraint(this);
						variableValues[id] = indexSel;
					}
				}
			}

			// the backup method
			if (!engine.SolutionMapper.TryMapSolution(this, null))
			{ // make this solution valid
				engine.SolutionStatistics.RoundingMapperFailures += 1;
				return false;
			}

			// A mapper success alone is not enough; validity is checked after each of the two
			// mapper passes, and each outcome updates its own counter.
			if (isValidSolution())
			{
				engine.SolutionStatistics.RoundingRepairSuccesses += 1;
				return true;
			}

			// second attempt
			if (!engine.SolutionMapper.TryMapSolution(this, null))
			{ // make this solution valid
				engine.SolutionStatistics.RoundingMapperFailures += 1;
				return false;
			}

			if (isValidSolution())
			{
				engine.SolutionStatistics.RoundingRepairSuccesses += 1;
				return true;
			}

			engine.SolutionStatistics.RoundingRepairFailures++;
			return false;
		}

		private COptQuestSearchParameters createRepairParameters(double varPrecision)
		{
			COptQuestSearchParameters prams = new COptQuestSearchParameters();
			prams.bHANDLE_NONLINEAR = false;
			prams.bKRIG_GENERATOR = false;
			// The ending precision is never below 0.0001. Example: 0.00005 becomes 0.0001, while
			// 0.01 stays.
			if (varPrecision > 0.0001)
			{
				prams.ENDING_VARIABLE_PRECISION = varPrecision;
			}
			else
			{
				prams.ENDING_VARIABLE_PRECISION = 0.0001;
			}
			prams.bAUTOSTOPCYCLES = true;
			return prams;
		}

		public override int GetHashCode()
		{
			// The hash code is identity-based, so two solutions with equal values are neither
			// Equal nor hashed alike. getHashValue gives the value-based hash. The cast keeps the
			// low 32 bits of the id.
			return (int) identity;
		}

		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
			if (!(o is Solution))
			{
				return false;
			}
			Solution sol = (Solution) o;
			// Equality also rests on identity, which keeps it consistent with GetHashCode.
			return identity == sol.identity;
		}

		/// <summary>
		/// Calculates hash code used when being put into the map.  The hash code
		/// depends on the integer / discrete variable values, continuous
		/// variable values are taken into account on the starting precision grid.
		/// </summary>
		internal virtual void calculateHashValue()
		{
			// This is a value-based hash, kept apart from GetHashCode, which uses identity.
			hashValue = 0;
			int multiplier = 1;

			foreach (COptQuestVariable optVar in engine.GetVariables())
			{
				// User-controlled and or-constraint helper variables are left out, so solutions
				// that differ only in those values share a hash.
				if (!(optVar is COptQuestUserControlledVariable) && !(optVar is OrConstraintVariable) && !(optVar is OrExclusiveVariable))
				{
					int varID = optVar.getID();
					int offset = optVar.GetChoiceCount();
					int val = 0;
					if (optVar.isZeroOne())
					{
						val = (int) variableValues[varID];
					}
					else if (optVar is COptQuestDiscreteVariable)
					{
						// This is the step index rounded to the nearest step. Example: lower bound
						// 5 with step 0.5 maps 7.5 to 5.
						val = (int)(0.5 + ((variableValues[varID] - optVar.GetRangeLowerBound())/optVar.GetStepSize()));
					}
					else if (optVar is COptQuestEnumerationVariable)
					{
						val = ((COptQuestEnumerationVariable) optVar).IndexOfNearestValue(variableValues[varID]);
					}
					else if (optVar is COptQuestPermutationVariable)
					{
						val = (int) (0.5 + (variableValues[varID] - optVar.GetRangeLowerBound()));
					}
					else
					{
						// Continuous values fall into bins of width range ×
						// STARTING_VARIABLE_PRECISION. Example: range 0..100 at precision 0.01
						// gives bins of width 1, so 42.6 maps to (int)43.1 = 43 and 42.4 maps to
						// 42.
						double theRange = (optVar.GetRangeUpperBound() - optVar.GetRangeLowerBound()) * engine.SearchParameters.STARTING_VARIABLE_PRECISION;
						if (SearchEngine.IsNear(theRange, 0))
						{
							// A zero range would divide by zero, so a tiny bin width is used
							// instead.
							theRange = 0.00001;
						}
						val = (int)(0.5 + ((variableValues[varID] - optVar.GetRangeLowerBound())/theRange));
					}

					// The values are packed in mixed radix: the running hash is multiplied by the
					// previous variable's choice count before this value is added. Example: a
					// first variable at 2 with 3 choices, then a second at 1, gives 2 and then
					// 2*3+1 = 7. When the multiplication could pass int.MaxValue, the hash is
					// divided by 17 instead, so distinct solutions can share a hash.
					if (hashValue < int.MaxValue/multiplier)
					{
						hashValue *= multiplier;
					}
					else
					{
						hashValue /= 17;
					}
					hashValue += val;

					if (offset < 1)
					{
						multiplier = 1;
					}
					else
					{
						multiplier = offset;
					}
				}
			}
		}

		// returns the deviation of the avg from the bounds as a value in [0,1]
		// which gives us a way to compare infeasible solutions, and finds the best one to 
		// work on
		internal virtual double getPercentDeviation(COptQuestRequirement theReq, double lbound, double ubound)
		{
			double val = getRequirementValue(theReq);
			double range = theReq.getValueRange();

			// Deviation counts only beyond the tolerance and is divided by the requirement's
			// range. Example: lower bound 50, tolerance 1, value 40 and range 200 give 0.05. Dual
			// requirements test both sides. The 0.99 cap keeps each requirement below 1, and a
			// zero range yields infinity, which the cap turns into 0.99.
			double distance = 0.0;
			if (theReq is COptQuestLowerRequirement || theReq is COptQuestPortfolioLowerRequirement || theReq is COptQuestDualRequirement)
			{
				if (val < lbound - theReq.getTolerance())
				{
					distance = Math.Abs(val - lbound) / range;
				}
			}
			if (theReq is COptQuestUpperRequirement || theReq is COptQuestPortfolioUpperRequirement || theReq is COptQuestDualRequirement)
			{
				if (val > ubound + theReq.getTolerance())
				{
					distance = Math.Abs(val - ubound) / range;
				}
			}

			// so we know it's infeasible
			distance = Math.Min(distance, 0.99d);
			return distance;
		}

		// returns the actual difference from the bounds to the mean
		internal virtual double getAbsoluteDeviation(COptQuestRequirement theReq, double lbound, double ubound)
		{
			double val = getRequirementValue(theReq);

			// This is the same test in raw units, without normalizing or capping; it returns 0
			// inside the tolerance.
			double distance = 0.0;
			if (theReq is COptQuestLowerRequirement || theReq is COptQuestPortfolioLowerRequirement || theReq is COptQuestDualRequirement)
			{
				if (val < lbound - theReq.getTolerance())
				{
					distance = Math.Abs(val - lbound);
				}
			}
			if (theReq is COptQuestUpperRequirement || theReq is COptQuestPortfolioUpperRequirement || theReq is COptQuestDualRequirement)
			{
				if (val > ubound + theReq.getTolerance())
				{
					distance = Math.Abs(val - ubound);
				}
			}
			return distance;
		}

		/// <summary>
		/// Calculate infeasibility information from prioritized infeasibilities
		/// </summary>
		internal virtual double getInfeasibilityIndex()
		{
			double infeasStatistic = 0.0;
			foreach (COptQuestRequirement req in engine.GetRequirements())
			{
				// get percent that constraint doesn't meet
				infeasStatistic += getPercentDeviation(req, req.GetLowerBound(), req.GetUpperBound());
			}

			// an or-requirement counts its least infeasible member
			foreach (COptQuestOrRequirement orReq in engine.GetOrRequirements())
			{
				double infeasStatisticOr = double.MaxValue;
				foreach (COptQuestRequirement req in orReq.GetRequirements())
				{
					infeasStatisticOr = Math.Min(getPercentDeviation(req, req.GetLowerBound(), req.GetUpperBound()), infeasStatisticOr);
				}
				// An or-requirement with no members adds nothing.
				if (infeasStatisticOr < double.MaxValue)
				{
					infeasStatistic += infeasStatisticOr;
				}
			}
			return infeasStatistic;
		}

		/// <summary>
		/// Gets the hash value based on the solution values to the problem variables.
		/// </summary>
		internal virtual int getHashValue()
		{
			return hashValue;
		}

		/// <summary>
		/// Sets the iteration in which this solution was generated.
		/// </summary>
		public virtual void setIteration(int iter)
		{
			iteration = iter;
		}

		/// <summary>
		/// Gets the iteration in which this solution was generated.
		/// </summary>
		public virtual int getIteration()
		{
			return iteration;
		}

		/// <summary>
		/// Gets the completion ordering for replications.
		/// </summary>
		public virtual int getCompletionOrder(int rep)
		{
			try
			{
				// A replication that was never aggregated raises KeyNotFoundException, which is
				// printed and turned into -1.
				return completionOrders[rep];
			}
			catch (Exception t)
			{
				Console.WriteLine(t.ToString());
				Console.Write(t.StackTrace);
			}
			return -1;
		}


		/// <summary>
		/// Sets the solution information.
		/// </summary>
		public virtual void setSolutionInfo(SolutionInfo info)
		{
			this.solutionInfo = info;
		}

		/// <summary>
		/// Gets the solution information.
		/// </summary>
		public virtual SolutionInfo getSolutionInfo()
		{
			return solutionInfo;
		}

		internal virtual void printSolution()
		{
			Console.WriteLine("SOLUTION VALUES");
			foreach (COptQuestVariable var in engine.GetVariables())
			{
				if (!(var is OrConstraintVariable))
				{
					int id = var.getID();
					Console.Write(id + "=" + variableValues[id] + ",");
				}
			}
			Console.WriteLine();
		}

		/// <summary>
		/// Determines if this solution is being evalutation.
		/// </summary>
		internal virtual bool isLocked()
		{
			return locked;
		}

		/// <summary>
		/// Sets this solution being evaled, which means it is locked for changes.
		/// </summary>
		internal virtual void @lock()
		{
			this.locked = true;
		}

		/// <summary>
		/// Unlocks solution for modification.
		/// </summary>
		internal virtual void unlock()
		{
			this.locked = false;
		}

		/// <summary>
		/// The variable values array length.
		/// </summary>
		internal virtual int getVarValueLength()
		{
			return variableValues.Length;
		}

		/// <summary>
		/// Starts or stops timing this solution evaluation.
		/// </summary>
		internal virtual void setBeingEvaluated(bool flag)
		{
			beingEvaluated = flag;
			// Resume and Pause accumulate, so time across several evaluation spans adds up.
			if (beingEvaluated)
			{
				evaluationTimer.Resume(); // starts the stopwatch
			}
			else
			{
				evaluationTimer.Pause(); // stops the stopwatch
			}
		}

		/// <summary>
		/// The amount of time the evaluator spent on this solution
		/// (computation time)
		/// </summary>
		internal virtual long getEvaluationTime()
		{
			return evaluationTimer.GetElapsedMilliseconds();
		}

		internal virtual void setEvaluationIndex(int? index)
		{
			// A null index throws InvalidOperationException.
			this.evaluationIndex = index.Value;
		}

		internal virtual int? getEvaluationIndex()
		{
			return new int?(evaluationIndex);
		}

		internal virtual int? getPID()
		{
			return new int?(processId);
		}

		internal virtual void setPID(int pid)
		{
			this.processId = pid;
		}

		/// <summary>
		/// Gets the replication id that generated this solution, -1 if there were
		/// no replications performed for this solution, replication id from 0 ->
		/// (number of replications - 1) otherwise. The replication id is a unique
		/// integer that is incremented by 1 for each replication evaluation.
		/// </summary>
		public virtual int getReplicationId()
		{
			return replicationId;
		}

		/// <summary>
		/// Sets the replication id.
		/// </summary>
		public virtual void setReplicationId(int replication)
		{
			replicationId = replication;
		}

		/// <summary>
		/// The number of replications (for a stochastic problem) performed.
		/// </summary>
		public virtual int replicationCount()
		{
			return replications;
		}

		/// <summary>
		/// For multi-objective optimization, this sets the individual components
		/// for each objective.
		/// </summary>
		internal virtual void addMultiObjectiveComponents(MultiObjectiveComponents comp)
		{
			multiObjectiveComponents = comp;

		}

		internal virtual string getMultiObjectiveComponentsCsv()
		{
			if (multiObjectiveComponents == null)
			{
				return "";
			}

			string xml = "";
			// The layout is value/weight pairs, then distance to frontier, weighted sum, minimum
			// ratio, residual sum, weighted residual sum, phase and frontier size. Two objectives
			// give 11 fields.
			for (int i = 0; i < multiObjectiveComponents.ObjectiveWeights.Length; i++)
			{
				xml += multiObjectiveComponents.ObjectiveValues[i] + "," + multiObjectiveComponents.ObjectiveWeights[i] + ",";
			}
			xml += multiObjectiveComponents.DistanceToFrontier + "," + multiObjectiveComponents.WeightedSum + "," + multiObjectiveComponents.MinimumRatio + "," + multiObjectiveComponents.ResidualSum + "," + multiObjectiveComponents.WeightedResidualSum;
			xml += "," + multiObjectiveComponents.Phase + "," + multiObjectiveComponents.FrontierSize;
			return xml;
		}

		/// <summary>
		/// Sets this solution to be a rejected solution. This means that this
		/// solution cannot be mapped to a feasible solution and should be
		/// rejected.  In this case the mapping routine was called within the
		/// evaluator.
		/// </summary>
		internal virtual bool setUserRejected()
		{
			return this.rejected = true;
		}

		/// <summary>
		/// True if this solution has been rejected, false otherwise.
		/// </summary>
		internal virtual bool isRejected()
		{
			return rejected;
		}

		/// <summary>
		/// Is the overall optimization direction maximize.
		/// </summary>
		internal virtual bool isMaximize()
		{
			// A frontier multi-objective has no single direction, so this throws -16001.
			if (engine.IsFrontierMultiObjective())
			{
				throw new COptQuestException(-16001);
			}
			return engine.GetObjective().IsMaximize();
		}

		/// <summary>
		/// Is the overall optimization direction minimize.
		/// </summary>
		internal virtual bool isMinimize()
		{
			if (engine.GetObjective() is COptQuestFrontierMultiObjective)
			{
				throw new COptQuestException(-16001);
			}
			return engine.GetObjective().IsMinimize();
		}

		/// <summary>
		/// Rejects this solution by marking its objective values invalid and the solution rejected.
		/// </summary>
		internal virtual void rejectSolution()
		{
			// isFeasible treats NaN objective values as missing.
			foreach (object objective in new List<object>(objectiveValues.Keys.Cast<object>()))
			{
				((SolutionReplications) objectiveValues[objective]).SetSolutionValue(double.NaN); // this indicates that no values are valid
			}
			setUserRejected(); // this is like a feasibility constraint
		}

		/// <summary>
		/// The number of requirements to be analyzed for this solution.
		/// </summary>
		internal virtual int getNumberOfRequirements()
		{
			return this.requirementValues.Count;
		}

		/// <summary>
		/// The termination reason regarding solution statistics collection (how many replications). Possible values:
		/// 1 = Maximum Number of Replications Reached
		/// 2 = Stopped Adding Replications After Confidence Levels were met
		/// 3 = Stopped Adding Replications because the stochastic solution was worse than the best
		/// solution by more than the confidence width.
		/// </summary>
		internal virtual int getTerminationReason()
		{
			return terminationReason;
		}

		/// <summary>
		/// Sets the termination reason.
		/// </summary>
		internal virtual void setTerminationReason(int reason)
		{
			terminationReason = reason;
		}

		/// <summary>
		/// Gets a list of replication values for an objective (in the replication order) with index being the
		/// replication id for that value, and the value being the stochastic simulation output response value.
		/// </summary>
		internal virtual IList<double> getReplicationValues(COptQuestSingleObjective objective)
		{
			return ((SolutionReplications) objectiveValues[objective]).GetReplicationValues();
		}

		/// <summary>
		/// Gets a list of replication values for aweighted multi-objective (in the replication order) with index being the
		/// replication id for that value and the value the stochastic weighted combination value.
		/// </summary>
		internal virtual IList<double> getReplicationValues(COptQuestWeightedMultiObjective weightedObj)
		{
			return ((SolutionReplications) objectiveValues[weightedObj]).GetReplicationValues();
		}

		/// <summary>
		/// Gets a list of replication values for a requirement.
		/// </summary>
		/// <param name="req"> the requirement object </param>
		/// <returns> a list of values for each replication </returns>
		internal virtual IList<double> getReplicationValues(COptQuestRequirement req)
		{
			return requirementValues[req].GetReplicationValues();
		}

		/// <summary>
		/// Gets a list of replication values for a stochastic user controlled variable.
		/// </summary>
		/// <param name="userVar"> the variable object </param>
		/// <returns> a list of values for each replication </returns>
		internal virtual IList<double> getReplicationValues(COptQuestUserControlledVariable userVar)
		{
			// Values come in dictionary enumeration order, not sorted by replication id.
			return new List<double>(userVariableValues[userVar].Values);
		}

		/// <summary>
		/// Gets an objective value for a particular replcation.
		/// </summary>
		/// <param name="singleObj"> the objective object </param>
		/// <param name="replication"> the replication id </param>
		/// <returns> the value for the objective on the replicationn </returns>
		internal virtual double? getReplicationValue(COptQuestSingleObjective singleObj, int replication)
		{
			return ((SolutionReplications) objectiveValues[singleObj]).GetReplicationValue(replication);
		}

		/// <summary>
		/// Gets an objective value for a particular replcation.
		/// </summary>
		/// <param name="weightedObj"> the objective object </param>
		/// <param name="replication"> the replication id </param>
		/// <returns> the value for the objective on the replicationn </returns>
		internal virtual double? getReplicationValue(COptQuestWeightedMultiObjective weightedObj, int replication)
		{
			return ((SolutionReplications) objectiveValues[weightedObj]).GetReplicationValue(replication);
		}

		/// <summary>
		/// Gets an requirement value for a particular replcation.
		/// </summary>
		/// <param name="req"> the requirement object </param>
		/// <param name="replication"> the replication id </param>
		/// <returns> the value for the requirement on the replicationn </returns>
		internal virtual double? getReplicationValue(COptQuestRequirement req, int replication)
		{
			return requirementValues[req].GetReplicationValue(replication);
		}

		/// <summary>
		/// Gets a replication variable value for a particular replication.
		/// </summary>
		/// <param name="userVar"> the variable object </param>
		/// <param name="replication"> the replication id </param>
		/// <returns> the value for the variable on the replicationn </returns>
		internal virtual double? getReplicationValue(COptQuestUserControlledVariable userVar, int replication)
		{
			// A missing replication throws KeyNotFoundException rather than returning null.
			return userVariableValues[userVar][replication];
		}

		/// <summary>
		/// Completes the evaluation for this solution.
		/// </summary>
		internal virtual void completeEvaluation()
		{
			if (!rejected)
			{
				// Rejected solutions get -1 and do not use up a completion number.
				completionOrder = this.engine.NextCompletionOrder();
			}
			else
			{
				completionOrder = -1;
			}

			// Requirement values of string constraints are refreshed before the objectives are
			// computed.
			foreach (COptQuestStringConstraint strCons in engine.StringConstraints)
			{
				if (strCons.getNumberOfRequirements() > 0)
				{
					strCons.calculateRequirementValues(this);
				}
			}

			// Keys come in insertion order, so component objectives are computed before the
			// combined one.
			foreach (object objective in objectiveValues.Keys)
			{
				((COptQuestObjective) objective).computeValue(this);
			}

			if (engine.UseRandomStart)
			{
				engine.Evaluator.ComputePortfolioRequirementValues(this);
			}

			if (engine.GetObjective() is COptQuestWeightedMultiObjective)
			{ // compute the weighted value
				((COptQuestWeightedMultiObjective) engine.GetObjective()).computeValue(this);
			}

			// The timer stops last, so the computation above counts as evaluation time.
			this.setBeingEvaluated(false);
		}

		/// <summary>
		/// Aggregates a solution that has completed all the replications. In this case
		/// aggregation means either replacing, or taking the worst objective, requirement
		/// or string constraint values. Also, aggregate determines the correct order of
		/// aggregation.
		/// </summary>
		internal virtual void aggregateReplicationSolutions(Solution sol)
		{
			if (engine.UseReplications)
			{
				// sol holds one replication's results, stored under its replication id; a repeated
				// id overwrites the earlier entry.
				int replicationIndex = sol.getReplicationId();
				completionOrders[replicationIndex] = sol.completionOrder;


				foreach (object obj in objectiveValues.Keys)
				{
					((SolutionReplications) objectiveValues[(COptQuestObjective) obj]).SetReplicationValue(replicationIndex, sol.getObjectiveValue((COptQuestObjective) obj));
				}

				foreach (COptQuestRequirement req in requirementValues.Keys)
				{
					requirementValues[req].SetReplicationValue(replicationIndex, sol.getRequirementValue(req));
				}

				foreach (COptQuestUserControlledVariable var in userVariableValues.Keys)
				{
					userVariableValues[var][replicationIndex] = sol.getVariableValue(var);
				}

				// evaluate the objective and requirement values for the user controlled vars
				foreach (COptQuestUserControlledVariable var in userVariableValues.Keys)
				{
					// Order matters: user variable values first, then string constraints computed
					// from them, then requirements, then objectives.
					Statistic info = var.getStatistic();
					if (info.GetStatistic() == 0)
					{ // if worst
						this.setVariableValue(var, sol.getVariableValue(var));
					}
					else
					{
						IList<double> values = new List<double>(userVariableValues[var].Values);
						double val = Statistic.Compute(info.GetStatistic(), info.GetStatisticValue(), values);
						this.setVariableValue(var, val);
					}
				}

				// then evaluate the string constraints - for the user variables
				foreach (COptQuestStringConstraint strCons in engine.StringConstraints)
				{
					if (strCons.getNumberOfRequirements() > 0)
					{
						strCons.calculateRequirementValues(this);
					}
				}

				// evaluate the requirements basd on the worst / confidence - on user variables
				foreach (COptQuestRequirement req in requirementValues.Keys)
				{
					Statistic info = req.getStatistic();
					if (info.GetStatistic() == 0)
					{ // if worst
						requirementValues[req].SetSolutionValue(getRequirementValue(req));
					}
					else
					{
						info.ComputeInto(requirementValues[req]);
					}
				}

				// then the objectives, in the right order
				foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
				{
					// propagate user values statistically
					Statistic info = obj.getStatistic();
					if (obj is COptQuestStringObjective)
					{
						((COptQuestStringObjective) obj).computeValue(this);
						if (info.GetStatistic() == 0)
						{
							((SolutionReplications) objectiveValues[(COptQuestObjective) obj]).SetSolutionValue(getObjectiveValue(obj));
						}
						else
						{
							info.ComputeInto((SolutionReplications) objectiveValues[(COptQuestObjective) obj]);
						}
					}
					else
					{
						// if not a string objective then - just copy over the whole collectoin
						if (info.GetStatistic() == 0)
						{
							((SolutionReplications) objectiveValues[(COptQuestObjective) obj]).SetSolutionValue(sol.getObjectiveValue((COptQuestObjective) obj));
						}
						else
						{
							info.ComputeInto((SolutionReplications) objectiveValues[(COptQuestObjective) obj]);
						}
					}
				}

				// save the solution rep ids that have been evaluated in a multireplcation step
				completedReplications.Add(sol.getReplicationId());

				// record the number of replications that have been processed
				foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
				{
					// The count is taken from the first single objective's stored list. With no
					// single objectives it stays unchanged.
					replications = ((SolutionReplications) objectiveValues[obj]).GetReplicationValues().Count;
					break;
				}

				if (engine.GetObjective() is COptQuestWeightedMultiObjective)
				{
					((COptQuestWeightedMultiObjective) engine.GetObjective()).computeValue(this);
				}
			}
			else
			{ // just running one simulation run
				// Without replications nothing is stored per replication, and the count is fixed
				// at 1.
				replications = 1;
			}
		}

		/// <summary>
		/// Checks if confidence levels have been checked.
		/// </summary>
		internal virtual bool metConfidence()
		{
			foreach (COptQuestRequirement req in requirementValues.Keys)
			{
				if (!metConfidence(req))
				{
					return false;
				}
			}

			foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
			{
				if (!metConfidence(obj))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if confidence level was met for the objective.
		/// </summary>
		internal virtual bool metConfidence(COptQuestSingleObjective objective)
		{
			ReplicationConfidence interval = objective.getReplicationConfidence();
			// A missing confidence setting counts as met.
			return interval == null || interval.metConfidence(((SolutionReplications) objectiveValues[objective]).GetReplicationValues());
		}

		/// <summary>
		/// Checks if confidence level has been met for the requirement.
		/// </summary>
		internal virtual bool metConfidence(COptQuestRequirement theReq)
		{
			ReplicationConfidence interval = theReq.getReplicationConfidence();
			return interval == null || interval.metConfidence(requirementValues[theReq].GetReplicationValues());
		}

		/// <summary>
		/// Computes the confidence width for an objective.
		/// </summary>
		internal virtual double getConfidenceWidth(COptQuestSingleObjective obj)
		{
			return obj.getReplicationConfidence().getConfidenceWidth(((SolutionReplications) objectiveValues[obj]).GetReplicationValues());
		}

		/// <summary>
		/// Computes the confidence width for a requiremnet.
		/// </summary>
		internal virtual double getConfidenceWidth(COptQuestRequirement req)
		{
			return req.getReplicationConfidence().getConfidenceWidth(requirementValues[req].GetReplicationValues());
		}

		/// <summary>
		/// Checks if the replications are complete.
		/// </summary>
		public virtual bool replicationsComplete()
		{
			ReplicationSettings repsPrams = engine.GetReplicationSettings();
			// The reasons set here are 1 for the maximum reached or no confidence testing, 2 for
			// confidence met, and 3 for worse than the best by more than the confidence width.
			// Example: minimizing with best 100, current 120 and width 15 stops with reason 3; a
			// width of 25 keeps going.
			if (replications < repsPrams.GetMinReplications())
			{ // still need to do the min replications
				return false;
			}

			// not enough info to know, so terminate
			if (!repsPrams.HasConfidenceTesting() || repsPrams.IsComplete())
			{
				terminationReason = 1;
				return true;
			}

			if (replications >= repsPrams.GetMaxReplications())
			{ // we hit the maximum replication count
				terminationReason = 1;
				return true;
			}

			if (metConfidence())
			{
				terminationReason = 2;
				return true;
			}

			// see if we should go even further, test to see if the confindence statistic is far off
			if (engine.GetEliteBest() == null)
			{ // no record yet, do not update the stats
				return false;
			}
			foreach (COptQuestSingleObjective obj in engine.GetSingleObjectives())
			{
				ReplicationConfidence interval = obj.getReplicationConfidence();
				if (interval != null)
				{
					if (interval.getConfidenceType() == ReplicationConfidence.ConfidenceType.ConfidenceOrWorseThanBest)
					{
						double bestValue = engine.GetEliteBest().getObjectiveValue(obj);
						double currentValue = ((SolutionReplications) objectiveValues[obj]).GetSolutionValue();
						if ((engine.GetObjective().IsMinimize() && currentValue > bestValue) || (engine.GetObjective().IsMaximize() && currentValue < bestValue))
						{
							double difference = Math.Abs(currentValue - bestValue);
							double size = interval.getConfidenceWidth(((SolutionReplications) objectiveValues[obj]).GetReplicationValues());
							if (difference > size)
							{ // this stochastic value is worse by more than the confidence width
								terminationReason = 3;
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Holds the worst linear constraint for a solution, with its distance from feasibility and
		/// its lhs.
		/// </summary>
		private class InfeasibleConstraintInfo
		{
			private readonly Solution outer;
			internal COptQuestConstraint constraint;
			internal double distance;
			internal double lhsValue;

			internal InfeasibleConstraintInfo(Solution outerInstance)
			{
				outer = outerInstance;
			}

			internal InfeasibleConstraintInfo(Solution outerInstance, COptQuestConstraint constraint, double distFromFeas, double solutionLhs)
			{
				outer = outerInstance;
				this.constraint = constraint;
				distance = distFromFeas;
				lhsValue = solutionLhs;
			}

			internal virtual void CopyFrom(InfeasibleConstraintInfo infeasibleConstInfo)
			{
				constraint = infeasibleConstInfo.constraint;
				distance = infeasibleConstInfo.distance;
				lhsValue = infeasibleConstInfo.lhsValue;
			}
		}

		/// <summary>
		/// Holds the best value found for one variable; a NaN value and -1 infeasibility mean none
		/// has been found yet.
		/// </summary>
		private class RepairCandidate
		{
			private readonly Solution outer;
			internal double value = double.NaN;
			internal double infeasibility = -1;

			public RepairCandidate(Solution outerInstance)
			{
				outer = outerInstance;
			}
		}

		/// <summary>
		/// These are tabu tuples = (var, val, iter)
		/// </summary>
		private class TabuEntry
		{
			private readonly Solution outer;
			internal COptQuestVariable variable;
			internal double value;
			/// <summary>
			/// This is the last iteration during which the entry is still tabu.
			/// </summary>
			internal int expiry;

			internal TabuEntry(Solution outerInstance, COptQuestVariable var, double val, int iter)
			{
				outer = outerInstance;
				variable = var;
				value = val;
				expiry = iter;
			}
		}
	}

}
