using System;

namespace Optimization
{
	/// <summary>
	/// The LP/MIP solver of the engine (a bounded-variable simplex with branch and bound).
	/// Variables are numbered 1..n and constraints 1..m; constraint types: 0 is &lt;=, 1 is =, 2 is &gt;=.
	/// Optimize builds the working arrays from the model and runs SolveMip, which maximizes
	/// (a minimized objective is negated) and leaves the best solution in incumbentValues.
	/// </summary>
	internal partial class SimplexSolver
	{
		private const double PositiveInfinity = 1.0e30;
		private const double ObjectiveThreshold = 1.0e20;
		private const double InitialRatioBound = 1.0e30;

		// the model, as the API sets it
		private RandomGenerator random;
		private int variableCount, constraintCount;
		private double[] objective = new double[1], lowerLimits = new double[1], upperLimits = new double[1];
		private double[] targetValues = new double[1], targetWeights = new double[1], rightHandSides = new double[1];
		private bool[] integerMarks = new bool[1];
		private int[] constraintTypes = new int[1], targetList = new int[1];
		private double[,] coefficients = new double[1, 1];
		private double objectiveConstant;
		private bool maximize, useTargets, unbounded;

		// the tableau: row r (1 the objective, 2.. the basic variables) and column c (1 the right-hand side,
		// 2.. the nonbasic variables) at r * tableauStride + c; firstOptimalTableau keeps the first optimal tableau
		private double[] tableauCells, firstOptimalTableau;
		private int tableauStride, constraintRows, rowLimitPlusOne, colLimitPlusOne, structuralCount, baseColumns, totalVariableCount;
		// variable v (structurals 1..n, then one slack per row): basic in row variablePositions[v] > 0 or nonbasic in
		// column -variablePositions[v]; it lies in [currentLowerBounds[v], currentLowerBounds[v] + currentRanges[v]]; |variableStates[v]| is 2 for an
		// integer, and variableStates[v] < 0 when the tableau holds currentLowerBounds + currentRanges - x instead of x - currentLowerBounds
		private int[] variablePositions, basisIndex, columnIndex, variableStates, sideTags, integerVariableList, firstOptimalBasisRows, firstOptimalBasisColumns, firstOptimalStates;
		private double[] currentRanges, currentLowerBounds, originalUpperBounds, originalLowerBounds, weightRow, incumbentValues, incumbentValuesCopy;
		// branch and bound: the stack of bound changes, the candidates, their penalties
		private int[] branchVariables, branchBoundShifts, branchUpperBounds, branchLowerBounds, branchSavedLowerBounds, branchSavedRanges, branchCandidates, overflowCandidates;
		private int[] orderPriority, leavingRow, enteringRow;
		private double[] branchNodeBounds, rowPrices, downPenalties, upPenalties, rowWeights, probeObjectiveDrops;
		// SolveBounded's work arrays
		private double[] basicValue, pivotRowCells, objectiveRowCells, pivotColumnCells, auxValues, pivotCoeffs, basisInverse, bufferPivot;

#pragma warning disable CS0414, CS0649 // settings that the engine leaves at their defaults, and counters kept for traces
		private int branchingCount, branchingCountAtLastSolution, pivotCountAtFirstRelaxation, pivotCountLimit = 1000000, auxIndex, auxLimit, auxPointer, auxRiskIndex, auxStepIndex, auxSweep, probeStepLimit;
		private int branchingRule = 1, basisSwapCount, bestColumn, bestRow, pivotCount, boundCount, solutionLimit = -1, colPointer;
		private int colRefIndex = 10, colSweep, colTargetIndex, columnSearchPos = 20, columnTally, completedIterations, cutCount = 10;
		private int dualSteps, selectedRow, hasInfeasibility = 1, hasUpperBounds, infeasibleCount, innerLoopCounter, iterationCap;
		private int lastColumnIndex, lastPivotIndex, selectedColumn, limitIndex, limitPivot = 500000, loopCounter, lowerIndex, markCount;
		private int branchStackCapacity, noProgressCount, pendingCount, phase, pivotRiskIndex = 5, pivotRowSave, pivotStep, pricingMode;
		private int integerSolutionCount, printLimit, ratioCount, recoveryCount, relaxationCount, replayIndex = int.MaxValue, mainLoopCount, riskFlag;
		private int riskLimit = 1000000, riskThreshold, columnCounter, rowSweep, branchDepth, mainLoopLimit = 1000000, scanLimit = 9, shiftCount;
		private int solveMode, stallCount, stepTargetIndex, stopRow = -1, swapCount, sweepCount, targetCount, tieCount = 10;
		private int integerCount, companionVariable, useAuxColumns = 1, integralObjective, zeroPivotCount;
		private double objectiveDivisor = 1.0, scaledRequiredObjective, relaxationObjective, unitStep = 1.0, halfUnit = 0.5, allowedDegradation, unusedResetValue, largestSkippedD, boundShift, stepRoundingTolerance = 1.0e-6, referenceObjective, currentLoopSetting, firstLoopSetting, laterLoopSetting, integerInfeasibilityWeight, boundViolationWeight, degradationWeight;
		private double roundingOffset = 0.5, roundingErrorTolerance = 1.0e-4, infinitePenaltyThreshold = ObjectiveThreshold, probeIntegerInfeasibility, gapFloorBase, gapFloorReduction, ratioTieTolerance, basisThreshold = 1.0e-9;
		private double integerTolerance = 1.0e-6, optimalityGap, boundTolerance = 1.0e-7, savedRange, costScale, probeBoundViolation, cutTolerance = 1.0e-6;
		private double dualTolerance = 1.0e-11, feasTolerance = 1.0e-7, ineligibleTolerance = 1.0e-9, largestSkippedA, largestSkippedB;
		private double largestSkippedC, negativeTolerance = 1.0e-8, objectiveSlack, objectiveValue, pivotScale, previousObjective;
		private double ratioValue, scaleFactor, smallValueTolerance = 1.0e-6, objectiveCutoff, incumbentObjective, tolPivot = 1.0e-6, requiredObjective, tolRatio;
		private double upperFeasibility = 1.0e-7;
		private bool useGapFloor, traceGap, traceSteps, scaleInfeasibilityByRange, auxFlagB, checkObjective, hasRangeBounds, hasSolution, isContinuous = true;
		private bool isFixedRun, isRestarted, storeFirstOptimalTableau, integerSolutionFound, traceAll, traceRisk, useAuxPath, useDualPath, verbose;
#pragma warning restore CS0414, CS0649

		internal SimplexSolver(RandomGenerator random, string name)
		{
			this.random = random;
			zeroTolerance = 1.0e-9;
		}

		internal virtual void SetVariableCount(int count)
		{
			variableCount = count;
			objective = new double[count + 1];
			lowerLimits = new double[count + 1];
			upperLimits = new double[count + 1];
			integerMarks = new bool[count + 1];
			targetValues = new double[count + 1];
			targetWeights = new double[count + 1];
			Array.Fill(upperLimits, PositiveInfinity);
			Array.Fill(targetValues, double.NaN);
			coefficients = new double[constraintCount + 1, count + 1];
		}

		internal virtual void SetConstraintCount(int count)
		{
			constraintCount = count;
			rightHandSides = new double[count + 1];
			constraintTypes = new int[count + 1];
			coefficients = new double[count + 1, variableCount + 1];
		}

		internal virtual void SetConstraintCoefficient(int row, int variable, double value) { coefficients[row, variable] = value; }
		internal virtual void SetRightHandSide(int row, double value) { rightHandSides[row] = value; }
		internal virtual void SetConstraintType(int row, int type) { constraintTypes[row] = type; }
		internal virtual void SetVariableLowerBound(int variable, double value) { lowerLimits[variable] = value; }
		internal virtual void SetVariableUpperBound(int variable, double value) { upperLimits[variable] = value; }
		internal virtual void SetVariableInteger(int variable, bool isInteger) { integerMarks[variable] = isInteger; }
		internal virtual void SetObjectiveConstant(double value) { objectiveConstant = value; }
		internal virtual void SetMaximize() { maximize = true; }
		internal virtual void SetMinimize() { maximize = false; }

		/// <summary>Sets the objective coefficient of a variable; it replaces the variable's target (SetVariableTarget).</summary>
		internal virtual void SetObjectiveCoefficient(int variable, double value)
		{
			objective[variable] = value;
			targetValues[variable] = double.NaN;
		}

		internal virtual void ClearObjective()
		{
			Array.Clear(objective);
			Array.Fill(targetValues, double.NaN);
			objectiveConstant = 0.0;
		}

		internal virtual bool IsFeasible() { return hasSolution; }
		internal virtual bool IsSolved() { return hasSolution; }
		internal virtual double GetVariableValue(int variable) { return incumbentValues == null ? 0.0 : incumbentValues[variable]; }

		internal virtual double GetObjectiveValue()
		{
			double value = objectiveConstant;
			for (int j = 1; j <= variableCount; j++)
			{
				value += objective[j] * GetVariableValue(j);
			}
			return value;
		}

		/// <summary>
		/// Solves the model. With targets (SetVariableTarget, SetVariableTargetWeight, EnableTargets) a variable's objective term is its weighted distance to its
		/// target: a deviation column d and the rows x - d &lt;= target, -x - d &lt;= -target are added for it.
		/// </summary>
		internal virtual void Optimize(string name)
		{
			int k = 0;
			targetList = new int[variableCount + 1];
			for (int j = 1; j <= variableCount; j++)
			{
				if (useTargets && !double.IsNaN(targetValues[j]))
				{
					targetList[++k] = j;
				}
			}
			int n = variableCount + k, m = constraintCount + 2 * k, vars = n + m;
			structuralCount = baseColumns = n;
			totalVariableCount = vars;
			rowLimitPlusOne = m + 1;
			colLimitPlusOne = n + 1;
			tableauStride = n + 2;
			constraintRows = m + 2;
			branchStackCapacity = 50 * (n + 10);
			iterationCap = tieCount + n;
			tableauCells = new double[(m + 2) * tableauStride];
			firstOptimalTableau = new double[(m + 2) * tableauStride];
			basisInverse = new double[21 * tableauStride];
			bufferPivot = new double[21 * constraintRows];
			variablePositions = new int[vars + 3]; variableStates = new int[vars + 3]; sideTags = new int[vars + 3]; firstOptimalStates = new int[vars + 3];
			orderPriority = new int[vars + 3]; leavingRow = new int[vars + 3]; enteringRow = new int[vars + 3]; integerVariableList = new int[vars + 3];
			currentRanges = new double[vars + 3]; currentLowerBounds = new double[vars + 3]; originalUpperBounds = new double[vars + 3]; originalLowerBounds = new double[vars + 3];
			weightRow = new double[vars + 3]; incumbentValues = new double[vars + 3]; incumbentValuesCopy = new double[vars + 3]; rowPrices = new double[vars + 3];
			downPenalties = new double[vars + 3]; upPenalties = new double[vars + 3];
			basisIndex = new int[m + 2]; firstOptimalBasisRows = new int[m + 2];
			basicValue = new double[m + 2]; pivotColumnCells = new double[m + 2]; auxValues = new double[m + 2];
			columnIndex = new int[n + 2]; firstOptimalBasisColumns = new int[n + 2];
			pivotRowCells = new double[n + 2]; objectiveRowCells = new double[n + 2]; pivotCoeffs = new double[n + 2];
			branchVariables = new int[branchStackCapacity + 2]; branchBoundShifts = new int[branchStackCapacity + 2]; branchUpperBounds = new int[branchStackCapacity + 2];
			branchLowerBounds = new int[branchStackCapacity + 2]; branchSavedLowerBounds = new int[branchStackCapacity + 2]; branchSavedRanges = new int[branchStackCapacity + 2];
			branchNodeBounds = new double[branchStackCapacity + 2];
			branchCandidates = new int[iterationCap + 1]; overflowCandidates = new int[iterationCap + 1];
			rowWeights = new double[21]; probeObjectiveDrops = new double[21];
			// settings that SolveMip changes while it runs
			boundCount = 6; limitIndex = 50; dualSteps = 0; ratioTieTolerance = 1.0e-9; phase = 0;
			hasSolution = false; unbounded = false; integerSolutionFound = false;
			SolveMip();
		}

		// the model as the tableau sees it: the rows and the deviation columns of the targets follow the model's own
		private double CoefficientAt(int row, int variable)
		{
			if (row <= constraintCount)
			{
				return variable <= variableCount ? coefficients[row, variable] : 0.0;
			}
			int target = (row - constraintCount + 1) / 2;
			if (variable == variableCount + target)
			{
				return -1.0;
			}
			return variable != targetList[target] ? 0.0 : (row - constraintCount) % 2 == 1 ? 1.0 : -1.0;
		}

		private double RhsAt(int row)
		{
			if (row <= constraintCount)
			{
				return rightHandSides[row];
			}
			double target = targetValues[targetList[(row - constraintCount + 1) / 2]];
			return (row - constraintCount) % 2 == 1 ? target : -target;
		}

		/// <summary>The objective coefficient of a variable in the maximized objective.</summary>
		private double CostAt(int variable)
		{
			if (variable > variableCount)
			{
				return -targetWeights[targetList[variable - variableCount]];
			}
			if (useTargets && !double.IsNaN(targetValues[variable]))
			{
				return 0.0;
			}
			return maximize ? objective[variable] : -objective[variable];
		}

		/// <summary>Whether the last LP was unbounded.</summary>
		internal bool IsUnbounded() { return unbounded; }

		/// <summary>Whether the last solve ended without proving its solution optimal (within the gap of SetOptimalityGap).</summary>
		internal bool IsNotProvenOptimal() { return phase != 2; }

		/// <summary>Sets the target value of a variable: with EnableTargets its objective term is its distance to it.</summary>
		internal void SetVariableTarget(int variable, double value) { targetValues[variable] = value; }

		/// <summary>Sets the weight of a variable's distance to its target.</summary>
		internal void SetVariableTargetWeight(int variable, double weight) { targetWeights[variable] = weight; }

		/// <summary>Sets the gap: a branch must promise at least this much over the best solution.</summary>
		internal void SetOptimalityGap(double gap) { optimalityGap = gap; }

		/// <summary>The next solves use the objective coefficients only.</summary>
		internal void DisableTargets() { useTargets = false; }

		/// <summary>The next solves use the distance to the targets for the variables that have one.</summary>
		internal void EnableTargets() { useTargets = true; }

		/// <summary>Clears the result of the last solve.</summary>
		internal void ClearSolution()
		{
			hasSolution = false;
			unbounded = false;
			incumbentValues = null;
		}

		/// <summary>Prints the constraint rows (under DiscriminantAnalysis' column header).</summary>
		internal void PrintConstraintRows()
		{
			for (int row = 1; row <= constraintCount; row++)
			{
				for (int j = 1; j <= variableCount; j++)
				{
					Console.Write(Formatter.FormatEightDecimalsSpaced(coefficients[row, j], 14) + " ");
				}
				Console.WriteLine((constraintTypes[row] == 0 ? "<= " : constraintTypes[row] == 1 ? "= " : ">= ") + rightHandSides[row]);
			}
		}
	}
}
