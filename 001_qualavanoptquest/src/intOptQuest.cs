/*
 * Declares the COM contract for an optimization engine. IOptQuest lets a client define variables,
 * requirements, constraints and objectives, drive a run, and read solutions back. IOptQuestEvents
 * is a callback interface that the client supplies through AddListener. Both interfaces are
 * IUnknown-based, so callers bind through the vtable in declaration order rather than by name.
 * Members pair up through ints: the Add and Create members return int, and many others take int
 * arguments named solutionID, variableID, constraintID, objID, reqID or groupID.
 */
namespace qualavan.optquest
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// InterfaceIsIUnknown gives COM clients only early vtable binding, with no IDispatch, so each
    /// method's slot follows its position in this declaration. Inserting, removing or reordering
    /// members shifts every later slot and breaks clients built against the earlier layout, so new
    /// members belong at the end.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOptQuest
    {
        /// <summary>
        /// Under default COM interop marshaling, this string return crosses as a BSTR, as do the
        /// string parameters below, and each bool parameter or return crosses as a VARIANT_BOOL.
        /// </summary>
        string CLRVersion();

        /// <summary>
        /// The listener is an IOptQuestEvents implemented on the client side, so calls made through
        /// it run the client's code across the COM boundary.
        /// </summary>
        void AddListener(IOptQuestEvents evt);

        int AddContinuousVariable(string name, double lowerBound, double upperBound);

        int AddDiscreteVariable(string name, double lowerBound, double upperBound, double stepSize);

        int AddBinaryVariable(string name);

        int AddIntegerVariable(string name, double lowerBound, double upperBound);

        int AddDesignVariable(string name, double lowerBound, double upperBound, double stepSize);

        int AddPermutationVariable(string name);

        int AddUserControlledVariable(string name);

        int AddLowerRequirement(string name, double lowerBound);

        int AddUpperRequirement(string name, double upperBound);

        int AddDualRequirement(string name, double lowerBound, double upperBound);

        void SetRequirementTolerance(int reqID, double tolerance);

        int AddPermutationGroup();

        void AddVariableToPermutationGroup(int groupID, int varID);

        int GetNumberOfVariablesInGroup(int groupID);

        bool PermutationGroupContainsVariable(int groupID, int varID);

        int AddStringConstraint(string name, string expression);

        int AddGEConstraint(string name, double rhs);

        int AddEQConstraint(string name, double rhs);

        int AddLEConstraint(string name, double rhs);

        void AddVariableToConstraint(int constraintID, int variableID, double coeff);

        void RemoveConstraint(int constraintID);

        bool StringConstraintHasUserVariables(int stringConstraintID);

        bool StringConstraintIsLinear(int stringConstraintID);

        void SetConstraintTolerance(int constraintID, double tolerance);

        /// <summary>
        /// This member returns nothing, so under COM interop a check can report a problem only as a
        /// failing HRESULT, which is what an exception thrown by a managed implementation becomes
        /// on the COM side.
        /// </summary>
        void CheckConstraintExpression(int constraintID);

        int AddUserControlledObjective(string name, bool setMaximize);

        int AddStringObjective(string name, string expression, bool setMaximize);

        void CheckObjectiveExpression(int objID);

        int AddObjectiveFunction(string name, bool setMaximize);

        void AddVariableToObjectiveFunction(int variableID, double coefficient);

        /// <summary>
        /// Unlike the Add members around it, this returns no int, so the weighted objective itself
        /// gets no handle from this call; each numbered member that follows adds a component and
        /// returns an int.
        /// </summary>
        void AddWeightedMultiObjective(string name, bool setMaximize);

        /// <summary>
        /// The 1, 2 and 3 suffixes give the three parameter lists distinct names, because COM has
        /// no overloading and same-named variants would be renamed on export, as happens to the
        /// second GetReplicationStandardDeviation.
        /// </summary>
        int AddStringObjectiveToWeightedMultiObjective1(string name, string expression, bool setMaximize, double coefficient);

        int AddStringObjectiveToWeightedMultiObjective2(string name, string expression, bool setMaximize, double coefficient, double goal);

        int AddStringObjectiveToWeightedMultiObjective3(string name, string expression, bool setMaximize, double coefficient, double minObj, double maxObj);

        int AddUserControlledObjectiveToWeightedMultiObjective1(string name, bool setMaximize, double coefficient);

        int AddUserControlledObjectiveToWeightedMultiObjective2(string name, bool setMaximize, double coefficient, double goal);

        int AddUserControlledObjectiveToWeightedMultiObjective3(string name, bool setMaximize, double coefficient, double minObj, double maxObj);

        void AddPatternFrontierObjective(string name);

        int AddStringObjectiveToPatternFrontierObjective(string name, string expression, bool setMaximize);

        int AddUserControlledObjectiveToPatternFrontierObjective(string name, bool setMaximize);

        void SetSolutionVariableValue(int solutionID, int variableID, double value);

        double GetSolutionVariableValue(int solutionID, int variableID);

        void SetSolutionRequirementValue(int solutionID, int reqID, double value);

        double GetSolutionRequirementValue(int solutionID, int reqID);

        double GetSolutionConstraintLHSValue(int solutionID, int stringConstraintID);

        double GetSolutionConstraintRHSValue(int solutionID, int stringConstraintID);

        int GetSolutionIteration(int solutionID);

        bool IsSolutionFeasible(int solutionID);

        bool IsSolutionStringConstraintFeasible(int solutionID, int stringConstraintID);

        bool IsSolutionRequirementFeasible(int solutionID, int reqID);

        double SolutionSolveExpression(int solutionID, string expression);

        void RejectSolution(int solutionID);

        void SetSolutionObjectiveValue(int solutionID, int objID, double objValue);

        double GetSolutionObjectiveValue(int solutionID, int objID);

        int GetBestSolution();

        int GetNthBestSolution(int nth);

        bool SolutionMetConfidence(int solutionID);

        int GetReplication(int solutionID);

        bool IsLastReplication(int solutionID);

        double GetReplicationStandardDeviation(int solutionID);

        /// <summary>
        /// COM has no overloading, so type library export keeps the plain name for the first
        /// overload and exposes this one as GetReplicationStandardDeviation_2, which is the name
        /// COM clients see; vtable callers reach it by slot regardless.
        /// </summary>
        double GetReplicationStandardDeviation(int solutionID, int ojbID);

        int GetReplicationTerminationReason(int solutionID);

        int GetPatternFrontierNumSolutions();

        int GetPatternFrontierSolution(int index);

        int GetPatternFrontierSoluitonForObjective(int objID, int index);

        void SetLicenseID(int license);

        void SetMaximumIterations(int numIterations);

        void Optimize();

        void EvaluateComplete(int solutionID);

        int GetTerminationReason();

        void StopOptimization();

        void SetMaximumTime(int numSeconds);

        void ContinueOptimize();

        void SetAdditionalIterations(int additonalIterations);

        void SetAdditionalTime(int additionalSeconds);

        void OptimizeAdditional();

        void SetUserControlledStop(bool onOff);

        int GetElapsedTime();

        int GetApproxSolutionSize();

        void SetDatabaseSize(int numSolutions);

        void SetRandomSeed(int seed);

        void LogSetup(string logFilePath);

        void LogSolutions(string logFilePath);

        void UseEnglishOnly(bool onOff);

        int GetNumberofCompletedIterations();

        int GetNumberOfFeasibleSolutions();

        int GetNumberOfInfeasibleSolutions();

        void SetCannotGenerateAsTermReason(bool onOff);

        int GetIterationSolution(int iteration);

        void SetUseInfeasibilityIndex(bool onOff);

        void CheckOptimization();

        void SetUseMinimizeError(bool onOff);

        void StopOnSuccessfulMILP(bool onOff);

        void SetEvaluate(int numberOfParallel);

        void SetUserControlledVariableConstraint(bool onOff);

        void ChangeVariableConstraint();

        int GetNumberEfficientFrontier();

        int GetNthEfficientFrontier(int nth);

        bool IsNthEfficientFrontierFeasible(int nth);

        int CreateSolution();

        void AddSuggestedSolution(int solutionID);

        void SetUseReplications(bool onOff);

        void SetMinimumReplications(int minReps);

        void SetMaximumReplications(int maxReps);

        /// <summary>
        /// The type and level parameters are plain ints, so this contract does not fix their
        /// allowed values, and COM callers pass raw numbers.
        /// </summary>
        void SetReplicationConfidence(int objID, int type, int level, double errPercent);
    }

    /// <summary>
    /// This is the callback contract that the client implements and registers through
    /// IOptQuest.AddListener. Because it is also IUnknown-based, its three slots are fixed by
    /// declaration order, so any change here breaks existing client implementations.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOptQuestEvents
    {
        /// <summary>
        /// The engine calls into the client here with an int solutionID, the same kind of int that
        /// members such as EvaluateComplete and GetSolutionVariableValue accept.
        /// </summary>
        void EvaluateEvent(int solutionID);

        void MonitorStatusEvent(int solutionID);

        void EfficientFrontierEvent(int solutionID);
    }
}
