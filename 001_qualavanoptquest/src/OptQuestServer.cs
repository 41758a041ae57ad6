/*
 * Exposes an optimization engine to COM clients through plain integer handles. Most items built
 * here (variables, constraints, requirements, objectives and permutation groups) are handed to the
 * engine wrapper and stored in a per-kind table under an ID from one shared counter, so an ID
 * names at most one item of any kind; the weighted and frontier containers are kept in their own
 * fields instead. Evaluated solutions are addressed by their iteration number, which the evaluate
 * event caches and the monitor-status event drops, while caller-created suggested solutions get
 * negative IDs. Listener callbacks carry only these integers, and clients pass them back to the
 * solution accessors, which resolve them through getSolution. Library exceptions and failed
 * lookups both surface as a plain System.Exception whose message is a numeric error code. A
 * typical order is: add items and listeners, optionally call SetEvaluate, call Optimize, then
 * answer each evaluate event with EvaluateComplete.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using com.qualavan.optquest;

namespace qualavan.optquest {
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// these members only through the IOptQuest interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class OptQuestServer : IOptQuest {

        /// <summary>
        /// Set only by AddWeightedMultiObjective and never cleared here. While it is non-null, the
        /// weighted sub-objective methods may be called, and neither this nor a pattern frontier
        /// can be created again.
        /// </summary>
        private com.qualavan.optquest.COptQuestWeightedMultiObjective weightedObj;
        /// <summary>
        /// Set only by AddPatternFrontierObjective. It is checked together with weightedObj, so an
        /// instance holds at most one of the two containers.
        /// </summary>
        private com.qualavan.optquest.COptQuestFrontierMultiObjective frontierObj;
        /// <summary>
        /// Holds the objective function from the most recent AddObjectiveFunction call.
        /// AddVariableToObjectiveFunction always adds terms to this one, even when earlier
        /// objective functions exist.
        /// </summary>
        private com.qualavan.optquest.COptQuestObjectiveFunction linearObj;

        private bool usingReplications;

        /// <summary>
        /// Created in the constructor and used for the whole life of this instance. Every engine
        /// operation is delegated to it.
        /// </summary>
        private COMOptimization theOpt;

        /// <summary>
        /// Every event method loops over this list in insertion order. Nothing prevents duplicates,
        /// so a listener added twice receives each callback twice.
        /// </summary>
        public System.Collections.Generic.List<IOptQuestEvents> theListeners = new System.Collections.Generic.List<IOptQuestEvents>();

        /// <summary>
        /// The lookup tables map integer IDs to library objects. The Hashtable indexer returns null
        /// for a missing key, and casting null succeeds, so each lookup below detects a bad ID with
        /// a null check rather than by catching an exception.
        /// </summary>
        private Hashtable variables = new Hashtable();
        private Hashtable objectives = new Hashtable();
        /// <summary>
        /// String constraints are kept apart from the numeric constraints. SetConstraintTolerance
        /// and RemoveConstraint search both tables; every other constraint method searches only one
        /// of them.
        /// </summary>
        private Hashtable stringConstraints = new Hashtable();
        private Hashtable constraints = new Hashtable();
        private Hashtable requirements = new Hashtable();
        private Hashtable permGroups = new Hashtable();
        /// <summary>
        /// Holds solutions made by CreateSolution, keyed by their negative IDs. An entry leaves
        /// this table once AddSuggestedSolution hands it to the engine.
        /// </summary>
        private Hashtable suggestedSolutions = new Hashtable();
        /// <summary>
        /// Caches solutions under their iteration number while they are being evaluated.
        /// EvaluateEvent fills it and MonitorStatusEvent removes entries; EvaluateComplete can only
        /// see solutions that are present here.
        /// </summary>
        private Hashtable solutions = new Hashtable();

        /// <summary>
        /// Shared by every Add method and by CreateSolution. An ID is consumed only after the item
        /// has been stored. Example: adding a variable returns 1, a GE constraint then returns 2,
        /// CreateSolution returns -3, and the next variable gets 4.
        /// </summary>
        private int uniqueID = 1;
        /// <summary>
        /// Defaults to one. SetEvaluate changes it, and Optimize passes it to the engine just
        /// before starting.
        /// </summary>
        private int numEvaluators = 1;

        /// <summary>
        /// These codes are turned into strings and used as the exception message, which is the only
        /// error detail a client receives.
        /// </summary>
        public static int EXCEPT_BADVARID = -16101;
        public static int EXCEPT_BADOBJID = -16102;
        public static int EXCEPT_BADCONSTRAINTID = -16103;
        public static int EXCEPT_BADREQUIREMENTID = -16104;
        public static int EXCEPT_NOWEIGHTEDOBJ = -16105;
        public static int EXCEPT_NOLINEAROBJ = -16106;
        public static int EXCEPT_NOPERMGROUP = -16107;
        public static int EXCEPT_BADVARTYPE = -16108;

        /// <summary>
        /// Passes this instance to the engine wrapper when it is constructed, so the wrapper exists
        /// before any Add method runs.
        /// </summary>
        public OptQuestServer() {
            theOpt = new COMOptimization(this);
        }

        /// <summary>
        /// A null solution is reported to listeners as -1. Otherwise the solution is cached under
        /// its iteration number, and each listener receives that number to use as the solution ID
        /// in the accessor methods.
        /// </summary>
        internal void EvaluateEvent(com.qualavan.optquest.COptQuestSolution solution) {
            foreach (IOptQuestEvents listenerImp in theListeners) {
                if (solution == null) {
                    listenerImp.EvaluateEvent(-1);
                } else {
                    // The cache check is needed because the add sits inside the listener loop.
                    // With two listeners, the first pass stores the solution and the second finds
                    // it, so Hashtable.Add never sees a duplicate key. Because the caching happens
                    // inside the loop, a solution is cached only when at least one listener is
                    // registered.
                    COptQuestSolution temp = (COptQuestSolution)solutions[solution.GetIteration()];
                    if (temp == null) {
                        solutions.Add(solution.GetIteration(), solution);
                    }
                    listenerImp.EvaluateEvent(solution.GetIteration());
                }
            }
        }

        /// <summary>
        /// Listeners are notified first and the cache entry is removed afterwards, so they can
        /// still read the solution during the callback. After removal, getSolution falls back to
        /// the engine's stored solutions, and EvaluateComplete rejects that ID.
        /// </summary>
        internal void MonitorStatusEvent(com.qualavan.optquest.COptQuestSolution solution) {
            foreach (IOptQuestEvents listenerImp in theListeners) {
                listenerImp.MonitorStatusEvent(solution.GetIteration());
            }

            // Hashtable.Remove does nothing when the key is absent, so an iteration that was never
            // cached does not cause an error.
            solutions.Remove(solution.GetIteration());
        }

        /// <summary>
        /// Only forwards the iteration number and does not cache the solution. Accessors called
        /// with this ID resolve it through getSolution, which checks the cache and then the engine.
        /// </summary>
        internal void EfficientFrontierEvent(com.qualavan.optquest.COptQuestSolution solution) {
            foreach (IOptQuestEvents listenerImp in theListeners) {
                listenerImp.EfficientFrontierEvent(solution.GetIteration());
            }
        }

        /// <summary>
        /// Appends the listener without any check, so a listener registered twice is notified
        /// twice.
        /// </summary>
        public void AddListener(IOptQuestEvents evt) {
            theListeners.Add(evt);
        }

        /// <summary>
        /// Returns the version of the common language runtime hosting this object, for example in
        /// the form "4.0.30319.42000".
        /// </summary>
        public string CLRVersion() {
            return System.Environment.Version.ToString();
        }

        /// <summary>
        /// All the Add*Variable methods follow the same steps: construct the variable, register it
        /// with the engine, store it, and return the ID. If construction or registration throws,
        /// nothing is stored, uniqueID stays the same, and the library error number becomes the
        /// exception message.
        /// </summary>
        public int AddContinuousVariable(String name, double lowerBound, double upperBound) {
            try {
                COptQuestContinuousVariable theVar = new COptQuestContinuousVariable(name, lowerBound, upperBound);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                // The post-increment returns the current value and then advances it. If uniqueID
                // is 3, the caller receives 3 and the next ID is 4.
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The bounds and step size are passed through unchecked, so the library constructor
        /// decides whether they are valid.
        /// </summary>
        public int AddDiscreteVariable(String name, double lowerBound, double upperBound, double stepSize) {
            try {
                COptQuestDiscreteVariable theVar = new COptQuestDiscreteVariable(name, lowerBound, upperBound, stepSize);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// A binary variable takes no bounds; only the name is passed.
        /// </summary>
        public int AddBinaryVariable(String name) {
            try {
                COptQuestBinaryVariable theVar = new COptQuestBinaryVariable(name);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Integer variables take bounds but no step size, unlike the discrete and design kinds.
        /// </summary>
        public int AddIntegerVariable(String name, double lowerBound, double upperBound) {
            try {
                COptQuestIntegerVariable theVar = new COptQuestIntegerVariable(name, lowerBound, upperBound);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Same parameters as AddDiscreteVariable, but builds the design variable type.
        /// </summary>
        public int AddDesignVariable(String name, double lowerBound, double upperBound, double stepSize) {
            try {
                COptQuestDesignVariable theVar = new COptQuestDesignVariable(name, lowerBound, upperBound, stepSize);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Permutation variables are the only kind that AddVariableToPermutationGroup and
        /// PermutationGroupContainsVariable accept.
        /// </summary>
        public int AddPermutationVariable(String name) {
            try {
                COptQuestPermutationVariable theVar = new COptQuestPermutationVariable(name);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {

                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// No bounds are given here. ChangeVariableConstraint and
        /// SetUserControlledVariableConstraint are the engine switches related to variables of this
        /// kind.
        /// </summary>
        public int AddUserControlledVariable(String name) {
            try {
                COptQuestUserControlledVariable theVar = new COptQuestUserControlledVariable(name);
                theOpt.AddVariable(theVar);
                variables.Add(uniqueID, theVar);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        // Constraints

        public int AddStringConstraint(string name, string expression) {
            // The constraint is stored in stringConstraints. It is therefore invisible to
            // AddVariableToConstraint, but it is the only kind that the LHS/RHS, per-constraint
            // feasibility, linearity and expression-check methods accept.
            try {
                COptQuestStringConstraint newConst = new COptQuestStringConstraint(name, expression);
                theOpt.AddConstraint(newConst);
                stringConstraints.Add(uniqueID, newConst);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// There is no try block here, so a library exception from HasUserVariables reaches the
        /// caller unconverted. An unknown ID throws the bad-constraint code.
        /// </summary>
        public Boolean StringConstraintHasUserVariables(int stringConstraintID) {
            COptQuestStringConstraint constraint = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
            if (constraint != null) {
                return constraint.HasUserVariables();
            }
            throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
        }

        public Boolean StringConstraintIsLinear(int stringConstraintID) {
            COptQuestStringConstraint constraint = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
            if (constraint != null) {
                // The expression is checked before asking whether it is linear. Neither call is
                // inside a try, so a library error from the check reaches the caller as its own
                // exception type rather than as a numeric message.
                constraint.CheckExpression();
                return constraint.IsLinear();
            } else {
                throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
            }
        }

        // Requirements

        public int AddLowerRequirement(String name, double lowerBound) {
            // Requirements follow the same build, register, store and return pattern as the
            // variables. Values are later attached to each solution through
            // SetSolutionRequirementValue.
            try {
                COptQuestLowerRequirement theReq = new COptQuestLowerRequirement(name, lowerBound);
                theOpt.AddRequirement(theReq);
                requirements.Add(uniqueID, theReq);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Same as AddLowerRequirement but with an upper bound.
        /// </summary>
        public int AddUpperRequirement(String name, double upperBound) {
            try {
                COptQuestUpperRequirement theReq = new COptQuestUpperRequirement(name, upperBound);
                theOpt.AddRequirement(theReq);
                requirements.Add(uniqueID, theReq);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// A single requirement with both bounds, created from lowerBound and upperBound in that
        /// order.
        /// </summary>
        public int AddDualRequirement(String name, double lowerBound, double upperBound) {
            try {
                COptQuestDualRequirement theReq = new COptQuestDualRequirement(name, lowerBound, upperBound);
                theOpt.AddRequirement(theReq);
                requirements.Add(uniqueID, theReq);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The bad-ID exception is thrown inside the try but is a System.Exception, not a
        /// COptQuestException. It therefore passes the catch unchanged, while a library error from
        /// SetTolerance is converted to its number.
        /// </summary>
        public void SetRequirementTolerance(int reqID, double tolerance) {
            try {
                COptQuestRequirement req = (COptQuestRequirement)requirements[reqID];
                if (req != null) {
                    req.SetTolerance(tolerance);
                } else {
                    throw new System.Exception(EXCEPT_BADREQUIREMENTID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Numeric constraints are created with only a right-hand side; their left-hand terms are
        /// added afterwards, one at a time, through AddVariableToConstraint.
        /// </summary>
        public int AddGEConstraint(String name, double rhs) {
            try {
                COptQuestGEConstraint newConst = new COptQuestGEConstraint(name, rhs);
                theOpt.AddConstraint(newConst);
                constraints.Add(uniqueID, newConst);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The equality form of AddGEConstraint, stored in the same constraints table.
        /// </summary>
        public int AddEQConstraint(String name, double rhs) {
            try {
                COptQuestEQConstraint newConst = new COptQuestEQConstraint(name, rhs);
                theOpt.AddConstraint(newConst);
                constraints.Add(uniqueID, newConst);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The less-or-equal form, stored in the same constraints table.
        /// </summary>
        public int AddLEConstraint(String name, double rhs) {
            try {
                COptQuestLEConstraint newConst = new COptQuestLEConstraint(name, rhs);
                theOpt.AddConstraint(newConst);
                constraints.Add(uniqueID, newConst);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public void SetConstraintTolerance(int constraintID, double tolerance) {

            // The numeric table is searched first and the string table second. IDs come from one
            // counter, so at most one table can match.
            COptQuestConstraint cst = (COptQuestConstraint)constraints[constraintID];
            if (cst != null) {
                cst.SetTolerance(tolerance);
                return;
            }

            COptQuestStringConstraint scst = (COptQuestStringConstraint)stringConstraints[constraintID];
            if (scst != null) {
                scst.SetTolerance(tolerance);
                return;
            }

            // There is no try block here, so a library error from SetTolerance is not converted to
            // a numeric message.
            throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
        }

        /// <summary>
        /// The constraint is looked up before the variable. When both IDs are bad, the caller
        /// receives the bad-constraint code, not the bad-variable code.
        /// </summary>
        public void AddVariableToConstraint(int constraintID, int variableID, double coeff) {
            try {
                COptQuestConstraint cst = (COptQuestConstraint)constraints[constraintID];
                if (cst != null) {
                    COptQuestVariable var = (COptQuestVariable)variables[variableID];
                    if (var != null) {
                        cst.AddVariable(var, coeff);
                    } else {
                        throw new System.Exception(EXCEPT_BADVARID.ToString());
                    }
                } else {
                    throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Each branch removes the constraint from the engine before dropping it from the table. If
        /// the engine throws, the table entry stays and the ID still resolves. Removed IDs are
        /// never handed out again, because uniqueID only grows.
        /// </summary>
        public void RemoveConstraint(int constraintID) {
            try {
                COptQuestConstraint cst = (COptQuestConstraint)constraints[constraintID];
                if (cst != null) {
                    theOpt.RemoveConstraint(cst);
                    constraints.Remove(constraintID);
                } else {
                    COptQuestStringConstraint scst = (COptQuestStringConstraint)stringConstraints[constraintID];
                    if (scst != null) {
                        theOpt.RemoveConstraint(scst);
                        stringConstraints.Remove(constraintID);
                    } else {
                        throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
                    }
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Passed straight to the engine without conversion of library errors.
        /// </summary>
        public void SetLicenseID(int license) {
            theOpt.SetLicenseID(license);
        }

        /// <summary>
        /// This method only creates and registers the objective. Its value is supplied per solution
        /// through SetSolutionObjectiveValue, which is the method that writes objective values into
        /// a solution.
        /// </summary>
        public int AddUserControlledObjective(String name, Boolean setMaximize) {
            try {
                COptQuestUserControlledObjective newObj = new COptQuestUserControlledObjective(name);

                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }

                theOpt.AddObjective(newObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public int AddStringObjective(String name,
                                            String expression,
                                            Boolean setMaximize) {
            try {
                // The string objective is built from its expression alone, and the name is applied
                // afterwards with SetName.
                COptQuestStringObjective newObj = (new COptQuestStringObjective(expression));
                newObj.SetName(name);

                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }

                theOpt.AddObjective(newObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Each call replaces linearObj, so later AddVariableToObjectiveFunction calls target only
        /// the newest objective function. Earlier ones stay in the objectives table and can still
        /// be used with objective-ID methods.
        /// </summary>
        public int AddObjectiveFunction(String name, Boolean setMaximize) {
            try {
                linearObj = new COptQuestObjectiveFunction(name);
                linearObj.SetName(name);

                if (setMaximize) {
                    linearObj.SetMaximize();
                } else {
                    linearObj.SetMinimize();
                }

                // Uses the engine's AddObjectiveFunction entry point rather than the AddObjective
                // used for other objective kinds.
                theOpt.AddObjectiveFunction(linearObj);
                objectives.Add(uniqueID, linearObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public void AddVariableToObjectiveFunction(int variableID, double coeff) {
            // The check sits outside the try, so a missing objective function raises the
            // no-linear-objective code before any variable lookup happens.
            if (linearObj == null) {
                throw new System.Exception(OptQuestServer.EXCEPT_NOLINEAROBJ.ToString());
            }

            try {
                COptQuestVariable var = (COptQuestVariable)variables[variableID];
                if (var != null) {

                    linearObj.AddVariable(var, coeff);
                } else {
                    throw new System.Exception(OptQuestServer.EXCEPT_BADVARID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The same fixed code is thrown whether a weighted or a frontier container already exists.
        /// The container gets no ID and is not placed in objectives, so it cannot be passed to any
        /// method that takes an objective ID.
        /// </summary>
        public void AddWeightedMultiObjective(String name, Boolean setMaximize) {
            if (weightedObj != null || frontierObj != null) {
                throw new System.Exception((-11044).ToString());
            }
            try {
                weightedObj = new COptQuestWeightedMultiObjective(name);
                if (setMaximize) {
                    weightedObj.SetMaximize();
                } else {
                    weightedObj.SetMinimize();
                }
                theOpt.AddObjective(weightedObj);
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The three weighted variants differ only in the AddObjective overload they call:
        /// coefficient alone, coefficient plus goal, or coefficient plus a minimum and maximum. The
        /// sub-objective goes into weightedObj rather than directly to the engine, but it is still
        /// stored in objectives so its ID works with the solution accessors.
        /// </summary>
        public int AddStringObjectiveToWeightedMultiObjective1(String name,
                                            String expression,
                                            Boolean setMaximize,
                                            double coefficient) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestStringObjective newObj = new COptQuestStringObjective(expression);
                newObj.SetName(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Same as the first variant, with a goal value also passed to the weighted container.
        /// </summary>
        public int AddStringObjectiveToWeightedMultiObjective2(String name,
                                            String expression,
                                            Boolean setMaximize,
                                            double coefficient,
                                            double goal) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestStringObjective newObj = new com.qualavan.optquest.COptQuestStringObjective(expression);
                newObj.SetName(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient, goal);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Same as the first variant, with minObj and maxObj also passed to the weighted container.
        /// </summary>
        public int AddStringObjectiveToWeightedMultiObjective3(String name,
                                            String expression,
                                            Boolean setMaximize,
                                            double coefficient,
                                            double minObj,
                                            double maxObj) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestStringObjective newObj = new com.qualavan.optquest.COptQuestStringObjective(expression);
                newObj.SetName(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient, minObj, maxObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// These mirror the three string variants for user-controlled objectives, whose values come
        /// from SetSolutionObjectiveValue rather than from an expression.
        /// </summary>
        public int AddUserControlledObjectiveToWeightedMultiObjective1(String name,
                                                Boolean setMaximize,
                                                double coefficient) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestUserControlledObjective newObj = new COptQuestUserControlledObjective(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public int AddUserControlledObjectiveToWeightedMultiObjective2(String name,
                                                Boolean setMaximize,
                                                double coefficient,
                                                double goal) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestUserControlledObjective newObj = new COptQuestUserControlledObjective(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient, goal);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Same pattern, using the overload that takes a coefficient plus a minimum and maximum.
        /// </summary>
        public int AddUserControlledObjectiveToWeightedMultiObjective3(String name,
                                                Boolean setMaximize,
                                                double coefficient,
                                                 double minObj,
                                                 double maxObj) {
            if (weightedObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestUserControlledObjective newObj = new COptQuestUserControlledObjective(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                weightedObj.AddObjective(newObj, coefficient, minObj, maxObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Shares the fixed code with AddWeightedMultiObjective, so a weighted container and a
        /// frontier container can never both exist. Like that container, this one receives no ID.
        /// </summary>
        public void AddPatternFrontierObjective(String name) {
            if (weightedObj != null || frontierObj != null) {
                throw new System.Exception((-11044).ToString());
            }
            try {
                frontierObj = new COptQuestFrontierMultiObjective(name);
                theOpt.AddObjective(frontierObj);
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public int AddStringObjectiveToPatternFrontierObjective(String name,
                                                String expression,
                                                Boolean setMaximize) {
            // A missing frontier container is reported with the same code the weighted methods
            // use, EXCEPT_NOWEIGHTEDOBJ.
            if (frontierObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {

                COptQuestStringObjective newObj = new COptQuestStringObjective(expression);
                newObj.SetName(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                // The frontier overload takes no coefficient; each sub-objective only sets its own
                // direction.
                frontierObj.AddObjective(newObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Reads Count directly, with no null check on the returned list, unlike the index-based
        /// methods that follow.
        /// </summary>
        public int GetPatternFrontierNumSolutions() {
            System.Collections.Generic.List<com.qualavan.optquest.COptQuestSolution> frontiersolutions = theOpt.GetPatternFrontier();
            return frontiersolutions.Count;
        }

        /// <summary>
        /// Returns the iteration number of the solution at that index, which serves as a solution
        /// ID, or -1 if the list is null or the index is out of range. Example: with 3 frontier
        /// solutions, index 2 returns an iteration number and index 3 returns -1.
        /// </summary>
        public int GetPatternFrontierSolution(int index) {
            System.Collections.Generic.List<com.qualavan.optquest.COptQuestSolution> frontiersolutions = theOpt.GetPatternFrontier();

            if (frontiersolutions == null) {
                return -1;
            } else if (index < 0 || index >= frontiersolutions.Count) {
                return -1;
            }


            return (frontiersolutions[index]).GetIteration();
        }

        /// <summary>
        /// Uses the engine's per-objective frontier list with the same -1 rules. An unknown
        /// objective ID throws instead of returning -1.
        /// </summary>
        public int GetPatternFrontierSoluitonForObjective(int objID, int index) {
            COptQuestObjective obj = (COptQuestObjective)objectives[objID];

            if (obj != null) {
                System.Collections.Generic.List<com.qualavan.optquest.COptQuestSolution> frontiersolutions = theOpt.GetPatternFrontier(obj);

                if (frontiersolutions == null) {
                    return -1;
                } else if (index < 0 || index >= frontiersolutions.Count) {
                    return -1;
                }

                return (frontiersolutions[index]).GetIteration();
            } else {
                throw new System.Exception(EXCEPT_BADOBJID.ToString());
            }
        }

        /// <summary>
        /// The user-controlled counterpart of AddStringObjectiveToPatternFrontierObjective, with
        /// the same missing-container code.
        /// </summary>
        public int AddUserControlledObjectiveToPatternFrontierObjective(String name, Boolean setMaximize) {
            if (frontierObj == null) {
                throw new System.Exception(EXCEPT_NOWEIGHTEDOBJ.ToString());
            }
            try {
                COptQuestUserControlledObjective newObj = new COptQuestUserControlledObjective(name);
                if (setMaximize) {
                    newObj.SetMaximize();
                } else {
                    newObj.SetMinimize();
                }
                frontierObj.AddObjective(newObj);
                objectives.Add(uniqueID, newObj);
                return uniqueID++;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// A plain pass-through to the engine, with no conversion of library errors.
        /// </summary>
        public void SetMaximumIterations(int numIterations) {
            theOpt.SetMaximumIterations(numIterations);
        }

        public void Optimize() {
            try {
                // The evaluator count is sent again on every Optimize call. Calling SetEvaluate
                // after Optimize therefore changes nothing until the next Optimize;
                // ContinueOptimize and OptimizeAdditional do not send it at all.
                theOpt.SetEvaluate(numEvaluators);
                theOpt.Optimize();
            } catch (com.qualavan.optquest.COptQuestException e) {
                // Library errors are logged to the console and then converted to their error
                // number, like the rest of the class.
                Console.WriteLine("COptQuestException thrown in optquestserver.Optimize()");
                throw new System.Exception(e.ErrorNumber().ToString());
            } catch (System.Exception e) {
                Console.WriteLine("Exception thrown in optquestserver.Optimize()");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// All the solution Set/Get methods validate the item ID first and then resolve the
        /// solution. A bad item ID gives its own code, and an unknown solution gives -12001 from
        /// getSolution. None of them convert library errors.
        /// </summary>
        public void SetSolutionVariableValue(int solutionID, int variableID, double value) {
            COptQuestSolution sol;
            COptQuestVariable var = (COptQuestVariable)variables[variableID];
            if (var != null) {
                sol = getSolution(solutionID);
                sol.SetVariableValue(var, value);
            } else {
                throw new System.Exception(EXCEPT_BADVARID.ToString());
            }
        }

        public double GetSolutionVariableValue(int solutionID, int variableID) {
            COptQuestSolution sol;
            COptQuestVariable var = (COptQuestVariable)variables[variableID];
            if (var != null) {
                sol = getSolution(solutionID);
                return sol.GetVariableValue(var);
            } else {
                throw new System.Exception(EXCEPT_BADVARID.ToString());
            }
        }

        /// <summary>
        /// Objective values can be written into any objective with an ID, including sub-objectives
        /// of the weighted or frontier containers.
        /// </summary>
        public void SetSolutionObjectiveValue(int solutionID, int objID, double objValue) {
            COptQuestSolution sol;
            COptQuestObjective obj = (COptQuestObjective)objectives[objID];
            if (obj != null) {
                sol = getSolution(solutionID);
                sol.SetObjectiveValue(obj, objValue);
            } else {
                throw new System.Exception(EXCEPT_BADOBJID.ToString());
            }
        }

        public double GetSolutionObjectiveValue(int solutionID, int objID) {
            COptQuestSolution sol;
            COptQuestObjective obj = (COptQuestObjective)objectives[objID];
            if (obj != null) {
                sol = getSolution(solutionID);
                return sol.GetObjectiveValue(obj);
            } else {
                throw new System.Exception(EXCEPT_BADOBJID.ToString());
            }
        }

        /// <summary>
        /// Requirement values are written into a solution here, using a requirement ID from the
        /// Add*Requirement methods.
        /// </summary>
        public void SetSolutionRequirementValue(int solutionID, int reqID, double value) {
            COptQuestSolution sol;
            COptQuestRequirement req = (COptQuestRequirement)requirements[reqID];
            if (req != null) {
                sol = getSolution(solutionID);
                sol.SetRequirementValue(req, value);
            } else {
                throw new System.Exception(EXCEPT_BADREQUIREMENTID.ToString());
            }
        }

        public double GetSolutionRequirementValue(int solutionID, int reqID) {
            COptQuestSolution sol;
            COptQuestRequirement req = (COptQuestRequirement)requirements[reqID];
            if (req != null) {
                sol = getSolution(solutionID);
                return sol.GetRequirementValue(req);
            } else {
                throw new System.Exception(EXCEPT_BADREQUIREMENTID.ToString());
            }
        }

        /// <summary>
        /// Only string constraints are accepted here. A numeric constraint ID is reported with the
        /// bad-constraint code even though it exists.
        /// </summary>
        public double GetSolutionConstraintLHSValue(int solutionID, int stringConstraintID) {
            COptQuestSolution sol;
            COptQuestStringConstraint cst = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
            if (cst != null) {
                sol = getSolution(solutionID);
                return sol.GetConstraintLHS(cst);
            } else {
                throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
            }
        }

        /// <summary>
        /// Same lookup rules as the LHS method, returning the right-hand side instead.
        /// </summary>
        public double GetSolutionConstraintRHSValue(int solutionID, int stringConstraintID) {
            COptQuestSolution sol;
            COptQuestStringConstraint cst = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
            if (cst != null) {
                sol = getSolution(solutionID);
                return sol.GetConstraintRHS(cst);
            } else {
                throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
            }
        }

        /// <summary>
        /// Positive solution IDs already are iteration numbers, so the ID is returned as is without
        /// a lookup. A negative suggested ID also comes back unchanged, even if it does not exist.
        /// </summary>
        public int GetSolutionIteration(int solutionID) {
            return solutionID;
        }

        /// <summary>
        /// The whole-solution feasibility check; an unknown solution raises -12001 from
        /// getSolution.
        /// </summary>
        public Boolean IsSolutionFeasible(int solutionID) {
            try {
                COptQuestSolution sol = getSolution(solutionID);
                return sol.IsFeasible();
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Only string constraints are accepted here, as in the LHS/RHS methods.
        /// </summary>
        public Boolean IsSolutionStringConstraintFeasible(int solutionID, int stringConstraintID) {
            try {
                COptQuestSolution sol;
                COptQuestStringConstraint cst = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
                if (cst != null) {
                    sol = getSolution(solutionID);
                    return sol.IsConstraintFeasible(cst);
                } else {
                    throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Checks a single requirement against the solution, using the requirement-specific
        /// IsFeasible overload.
        /// </summary>
        public Boolean IsSolutionRequirementFeasible(int solutionID, int reqID) {
            try {
                COptQuestSolution sol;
                COptQuestRequirement req = (COptQuestRequirement)requirements[reqID];
                if (req != null) {
                    sol = getSolution(solutionID);
                    return sol.IsFeasible(req);
                } else {
                    throw new System.Exception(EXCEPT_BADREQUIREMENTID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Evaluates an arbitrary expression against the solution's values, with library parse
        /// errors converted to their error number.
        /// </summary>
        public double SolutionSolveExpression(int solutionID, string expression) {
            try {
                COptQuestSolution sol = getSolution(solutionID);
                return sol.SolveExpression(expression);
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// This reads only the evaluation cache, not getSolution. It must therefore be called after
        /// EvaluateEvent and before MonitorStatusEvent for that iteration; suggested IDs and
        /// solutions held only in the engine database give -12001.
        /// </summary>
        public void EvaluateComplete(int solutionID) {
            try {
                COptQuestSolution sol = (COptQuestSolution)solutions[solutionID];
                if (sol != null) {
                    theOpt.EvaluateComplete(sol);
                } else {
                    throw new System.Exception((-12001).ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Returns -1 when the engine has no best solution yet; otherwise returns the iteration
        /// number to use as a solution ID.
        /// </summary>
        public int GetBestSolution() {
            COptQuestSolution sol = theOpt.GetBestSolution();

            if (sol != null) {
                return sol.GetIteration();
            }

            return -1;
        }

        /// <summary>
        /// Unlike GetBestSolution, a missing result throws -12001 instead of returning -1.
        /// </summary>
        public int GetNthBestSolution(int nth) {
            try {
                COptQuestSolution sol = theOpt.GetNthBestSolution(nth);
                if (sol != null) {
                    return sol.GetIteration();
                }

                throw new System.Exception((-12001).ToString());
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The pass-throughs from here on forward straight to the engine, with no conversion of
        /// library errors.
        /// </summary>
        public int GetTerminationReason() {
            return theOpt.GetTerminationReason();
        }

        public void StopOptimization() {
            theOpt.StopOptimization();
        }

        public void SetMaximumTime(int numSeconds) {
            theOpt.SetMaximumTime(numSeconds);
        }

        /// <summary>
        /// Resumes the engine without resending numEvaluators, so the count from the last Optimize
        /// still applies.
        /// </summary>
        public void ContinueOptimize() {
            try {
                theOpt.ContinueOptimize();
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public void SetAdditionalIterations(int additonalIterations) {
            theOpt.SetAdditionalIterations(additonalIterations);
        }

        public void SetAdditionalTime(int additionalSeconds) {
            theOpt.SetAdditionalTime(additionalSeconds);
        }

        /// <summary>
        /// Runs further iterations using the limits set by SetAdditionalIterations and
        /// SetAdditionalTime.
        /// </summary>
        public void OptimizeAdditional() {
            try {
                theOpt.OptimizeAdditional();
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public void SetUserControlledStop(Boolean onOff) {
            theOpt.SetUserControlledStop(onOff);
        }

        public int GetElapsedTime() {
            return theOpt.GetElapsedTime();
        }

        /// <summary>
        /// Forwards to the engine method spelled SetDataBaseSize.
        /// </summary>
        public void SetDatabaseSize(int numSolutions) {
            theOpt.SetDataBaseSize(numSolutions);
        }

        public int GetApproxSolutionSize() {
            return theOpt.GetApproxSolutionSize();
        }

        public void SetRandomSeed(int seed) {
            theOpt.SetRandomSeed(seed);
        }

        public void LogSetup(string logFilePath) {
            theOpt.LogSetup(logFilePath);
        }

        public void LogSolutions(string logFilePath) {
            theOpt.LogSolutions(logFilePath);
        }

        public void UseEnglishOnly(Boolean onOff) {
            theOpt.UseEnglishOnly(onOff);
        }

        public int GetNumberofCompletedIterations() {
            return theOpt.GetNumberofCompletedIterations();
        }

        public int GetNumberOfFeasibleSolutions() {
            return theOpt.GetNumberOfFeasibleSolutions();
        }

        public int GetNumberOfInfeasibleSolutions() {
            return theOpt.GetNumberOfInfeasibleSolutions();
        }

        public void SetCannotGenerateAsTermReason(Boolean onOff) {
            theOpt.SetCannotGenerateAsTermReason(onOff);
        }

        /// <summary>
        /// Every exception, including the -12001 from getSolution, is swallowed and reported as -1.
        /// For a positive ID found in the cache, the result equals the ID, because the cache is
        /// keyed by iteration.
        /// </summary>
        public int GetIterationSolution(int iteration) {
            try {
                COptQuestSolution sol = getSolution(iteration);
                return sol.GetIteration();
            } catch (System.Exception) {
                return -1;
            }
        }

        public void SetUseInfeasibilityIndex(Boolean onOff) {
            theOpt.SetUseInfeasibilityIndex(onOff);
        }

        public void CheckOptimization() {
            try {
                theOpt.CheckOptimization();
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        public void SetUseMinimizeError(Boolean onOff) {
            theOpt.SetUseMinimizeError(onOff);
        }

        public void StopOnSuccessfulMILP(Boolean onOff) {
            theOpt.StopOnSuccessfulMILP(onOff);
        }

        public void SetUserControlledVariableConstraint(Boolean onOff) {
            theOpt.SetUserControlledVariableConstraint(onOff);
        }

        public void ChangeVariableConstraint() {
            theOpt.ChangeVariableConstraint();
        }

        public int GetNumberEfficientFrontier() {
            return theOpt.GetNumberEfficientFrontier();
        }

        /// <summary>
        /// The engine result is used without a null check before GetIteration is called on it.
        /// </summary>
        public int GetNthEfficientFrontier(int nth) {
            COptQuestSolution sol = theOpt.GetNthEfficientFrontier(nth);
            return sol.GetIteration();
        }

        public bool IsNthEfficientFrontierFeasible(int nth) {
            return theOpt.IsNthEfficientFrontierFeasible(nth);
        }


        /// <summary>
        /// The counter is consumed and then negated, so suggested IDs never collide with item IDs
        /// or with positive iteration numbers. Example: with uniqueID at 7, the caller receives -7
        /// and the next ID is 8. The ID is consumed even if CreateSolution throws.
        /// </summary>
        public int CreateSolution() {
            try {
                int id = uniqueID++;
                id = -id;
                COptQuestSolution sol = theOpt.CreateSolution();
                suggestedSolutions.Add(id, sol);
                return id;
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The entry is removed only after the engine accepts the solution, so after success the
        /// negative ID no longer resolves. If the engine throws, the entry stays and the call can
        /// be retried.
        /// </summary>
        public void AddSuggestedSolution(int solutionID) {
            try {
                COptQuestSolution sol = (COptQuestSolution)suggestedSolutions[solutionID];
                if (sol != null) {
                    theOpt.AddSuggestedSolution(sol);
                    suggestedSolutions.Remove(solutionID);
                } else {
                    throw new System.Exception((-12001).ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// The solution can be cached, in the engine, or a suggested one, because getSolution
        /// searches all three.
        /// </summary>
        public void RejectSolution(int solutionID) {
            try {
                COptQuestSolution sol = getSolution(solutionID);
                sol.RejectSolution();
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        // ---------------Replications ---------
        public void SetUseReplications(Boolean onOff) {
            // The flag is stored locally and also passed on to the engine.
            usingReplications = onOff;
            theOpt.SetUseReplications(onOff);
        }

        public void SetMinimumReplications(int minReps) {
            theOpt.SetMinimumReplications(minReps);
        }

        public void SetMaximumReplications(int maxReps) {
            theOpt.SetMaximumReplications(maxReps);
        }

        /// <summary>
        /// Any objective with an ID is accepted, including weighted and frontier sub-objectives;
        /// type, level and errPercent are passed through unchecked.
        /// </summary>
        public void SetReplicationConfidence(int objID, int type, int level, double errPercent) {
            COptQuestObjective obj = (COptQuestObjective)objectives[objID];
            if (obj != null) {
                obj.SetReplicationConfidence(type, level, errPercent);
            } else {
                throw new System.Exception(EXCEPT_BADOBJID.ToString());
            }
        }

        /// <summary>
        /// Validates a string constraint's expression, converting parse errors to their library
        /// error number.
        /// </summary>
        public void CheckConstraintExpression(int stringConstraintID) {
            try {
                COptQuestStringConstraint cst = (COptQuestStringConstraint)stringConstraints[stringConstraintID];
                if (cst != null) {
                    cst.CheckExpression();
                } else {
                    throw new System.Exception(EXCEPT_BADCONSTRAINTID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Only string objectives have an expression to check. Any other objective kind is reported
        /// with the same bad-objective code as an unknown ID.
        /// </summary>
        public void CheckObjectiveExpression(int objID) {
            try {
                COptQuestObjective obj = (COptQuestObjective)objectives[objID];
                if (obj != null) {
                    if (obj is COptQuestStringObjective) {
                        COptQuestStringObjective sObj = (COptQuestStringObjective)obj;
                        sObj.CheckExpression();
                    } else {
                        throw new System.Exception(EXCEPT_BADOBJID.ToString());
                    }
                } else {
                    throw new System.Exception(EXCEPT_BADOBJID.ToString());
                }
            } catch (com.qualavan.optquest.COptQuestException e) {
                throw new System.Exception(e.ErrorNumber().ToString());
            }
        }

        /// <summary>
        /// Only stores the value; it reaches the engine at the next Optimize call.
        /// </summary>
        public void SetEvaluate(int numberOfParallel) {
            numEvaluators = numberOfParallel;
        }

        /// <summary>
        /// The replication queries all resolve the ID through getSolution, so an unknown solution
        /// raises -12001 before the library is asked anything.
        /// </summary>
        public Boolean SolutionMetConfidence(int solutionID) {
            COptQuestSolution sol = getSolution(solutionID);
            return sol.SolutionMetConfidence();
        }

        public int GetReplication(int solutionID) {
            COptQuestSolution sol = getSolution(solutionID);
            return sol.GetReplication();
        }

        public Boolean IsLastReplication(int solutionID) {
            COptQuestSolution sol = getSolution(solutionID);
            return sol.IsLastReplication();
        }

        public double GetReplicationStandardDeviation(int solutionID) {
            COptQuestSolution sol = getSolution(solutionID);
            return sol.GetReplicationStandardDeviation();
        }

        /// <summary>
        /// The solution is resolved before the objective. When both IDs are bad, the caller
        /// receives -12001, not the bad-objective code.
        /// </summary>
        public double GetReplicationStandardDeviation(int solutionID, int objID) {
            COptQuestSolution sol = getSolution(solutionID);
            COptQuestObjective obj = (COptQuestObjective)objectives[objID];
            if (obj != null) {
                return sol.GetReplicationStandardDeviation(obj);
            } else {
                throw new System.Exception(EXCEPT_BADOBJID.ToString());
            }
        }

        public int GetReplicationTerminationReason(int solutionID) {
            COptQuestSolution sol = getSolution(solutionID);
            return sol.GetReplicationTerminationReason();
        }


        /// <summary>
        /// The group is stored in permGroups before the engine receives it. There is no try block,
        /// so library errors are not converted to a numeric message.
        /// </summary>
        public int AddPermutationGroup() {
            COptQuestPermutationGroup grp = new COptQuestPermutationGroup();
            permGroups.Add(uniqueID, grp);
            theOpt.AddPermutationGroup(grp);
            return uniqueID++;
        }

        /// <summary>
        /// The group is checked first, then that the variable exists, then its type. Each failure
        /// has its own code, and a variable of any kind other than permutation gets the bad-type
        /// code.
        /// </summary>
        public void AddVariableToPermutationGroup(int groupID, int varID) {
            COptQuestVariable var;
            COptQuestPermutationVariable permVar;
            COptQuestPermutationGroup grp = (COptQuestPermutationGroup)permGroups[groupID];
            if (grp != null) {
                var = (COptQuestVariable)variables[varID];
                if (var != null) {
                    if (var is COptQuestPermutationVariable) {
                        permVar = (COptQuestPermutationVariable)var;
                        grp.AddVariable(permVar);
                    } else {
                        throw new System.Exception(EXCEPT_BADVARTYPE.ToString());
                    }
                } else {
                    throw new System.Exception(EXCEPT_BADVARID.ToString());
                }
            } else {
                throw new System.Exception(EXCEPT_NOPERMGROUP.ToString());
            }
        }

        /// <summary>
        /// An unknown group ID throws the no-group code rather than returning zero.
        /// </summary>
        public int GetNumberOfVariablesInGroup(int groupID) {
            COptQuestPermutationGroup grp = (COptQuestPermutationGroup)permGroups[groupID];
            if (grp != null) {
                return grp.GetNumberOfVariables();
            } else {
                throw new System.Exception(EXCEPT_NOPERMGROUP.ToString());
            }
        }

        /// <summary>
        /// Unknown group IDs and non-permutation variables throw. An unknown variable ID, however,
        /// falls through to the final return and yields false.
        /// </summary>
        public bool PermutationGroupContainsVariable(int groupID, int varID) {
            COptQuestVariable var;
            COptQuestPermutationVariable permVar;
            COptQuestPermutationGroup grp = (COptQuestPermutationGroup)permGroups[groupID];
            if (grp != null) {
                var = (COptQuestVariable)variables[varID];
                if (var != null) {
                    if (var is COptQuestPermutationVariable) {
                        permVar = (COptQuestPermutationVariable)var;
                        return grp.ContainsVariable(permVar);
                    } else {
                        throw new System.Exception(EXCEPT_BADVARTYPE.ToString());
                    }
                }

            } else {
                throw new System.Exception(EXCEPT_NOPERMGROUP.ToString());
            }
            return false;
        }

        /// <summary>
        /// Positive IDs are looked up first in the evaluation cache, then in the engine's stored
        /// iterations. Zero and negative IDs are looked up only among the suggested solutions. Any
        /// miss throws -12001.
        /// </summary>
        private COptQuestSolution getSolution(int solutionID) {
            COptQuestSolution sol = null;
            // Zero takes the suggested branch and never matches, because suggested IDs are at most
            // -1.
            if (solutionID > 0) {
                sol = (COptQuestSolution)solutions[solutionID];
                if (sol != null) {
                    return sol;
                }
                // need to find the solution in the database. 
                sol = theOpt.GetIterationSolution(solutionID);
                if (sol != null) {
                    return sol;
                }

                throw new System.Exception((-12001).ToString());
            } else {
                // Suggested solutions are found only until AddSuggestedSolution removes them from
                // this table.
                sol = (COptQuestSolution)suggestedSolutions[solutionID];
                if (sol != null) {
                    return sol;
                }
                throw new System.Exception((-12001).ToString());
            }
        }
    }
        
}
