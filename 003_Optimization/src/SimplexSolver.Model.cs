using System;

namespace Optimization
{
	/// <summary>
	/// The LP/MIP solver of the engine (a bounded-variable simplex with branch and bound).
	/// Variables are numbered 1..n and constraints 1..m; constraint types: 0 is &lt;=, 1 is =, 2 is &gt;=.
	/// Optimize builds the working arrays from the model and runs SolveMip, which maximizes
	/// (a minimized objective is negated) and leaves the best solution in lowerBounds.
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
		// 2.. the nonbasic variables) at r * tableauStride + c; pivotScores keeps the first optimal tableau
		private double[] reducedCosts, pivotScores;
		private int tableauStride, constraintRows, rowLimitPlusOne, colLimitPlusOne, numConstraints, baseColumns, auxRowCount;
		// variable v (structurals 1..n, then one slack per row): basic in row artificialIndex[v] > 0 or nonbasic in
		// column -artificialIndex[v]; it lies in [residuals[v], residuals[v] + limitValues[v]]; |rowState[v]| is 2 for an
		// integer, and rowState[v] < 0 when the tableau holds residuals + limitValues - x instead of x - residuals
		private int[] artificialIndex, basisIndex, columnIndex, rowState, sideTags, auxPivotIndex, columnCost, rowBasicCount, cycleGuard;
		private double[] limitValues, residuals, thresholds, basicValues, weightRow, lowerBounds, upperBounds;
		// branch and bound: the stack of bound changes, the candidates, their penalties
		private int[] pivotHistory, permutationA, permutationB, columnMap, markedColumns, markedPivots, integerVariables, stackCounts;
		private int[] orderPriority, leavingRow, enteringRow;
		private double[] slackValues, rowPrices, tempCosts, scaledCosts, rowWeights, tolCheckA;
		// SolveBounded's work arrays
		private double[] basicValue, pivotColumn, columnBuffer, colBuffer2, auxValues, pivotCoeffs, basisInverse, bufferPivot;

#pragma warning disable CS0414, CS0649 // settings that the engine leaves at their defaults, and counters kept for traces
		private int abz, aca, acb, aco = 1000000, auxIndex, auxLimit, auxPointer, auxRiskIndex, auxStepIndex, auxSweep, auxTargetIndex;
		private int basicCount = 1, basisSwapCount, bestColumn, bestRow, boundCheckIndex, boundCount, boundIndex = -1, colPointer;
		private int colRefIndex = 10, colSweep, colTargetIndex, columnSearchPos = 20, columnTally, completedIterations, cutCount = 10;
		private int dualSteps, enteringColumn, hasInfeasibility = 1, hasUpperBounds, infeasibleCount, innerLoopCounter, iterationCap;
		private int lastColumnIndex, lastPivotIndex, leavingRow2, limitIndex, limitPivot = 500000, loopCounter, lowerIndex, markCount;
		private int maxIterations, noProgressCount, pendingCount, phase, pivotRiskIndex = 5, pivotRowSave, pivotStep, pricingMode;
		private int primalSteps, printLimit, ratioCount, recoveryCount, refactorCount, replayIndex = int.MaxValue, riskCount, riskFlag;
		private int riskLimit = 1000000, riskThreshold, rowCounter, rowSweep, rowTally, rp = 1000000, scanLimit = 9, shiftCount;
		private int solveMode, stallCount, stepTargetIndex, stopRow = -1, swapCount, sweepCount, targetCount, tieCount = 10;
		private int unboundedCount, ur, useAuxColumns = 1, vq, zeroPivotCount;
		private double aae = 1.0, aaf, aah, aai = 1.0, aaj = 0.5, aam, aas, aaw, aaz, abe = 1.0e-6, abf, abg, abh, abi, abm, abn, abo;
		private double abs = 0.5, abu = 1.0e-4, acl = ObjectiveThreshold, act, adp, adq, baseObjective, basisThreshold = 1.0e-9;
		private double bestBound = 1.0e-6, bestObjective, boundTolerance = 1.0e-7, costBase, costScale, costShift, cutTolerance = 1.0e-6;
		private double dualTolerance = 1.0e-11, feasTolerance = 1.0e-7, ineligibleTolerance = 1.0e-9, largestSkippedA, largestSkippedB;
		private double largestSkippedC, negativeTolerance = 1.0e-8, objectiveSlack, objectiveValue, pivotScale, previousObjective;
		private double ratioValue, scaleFactor, smallValueTolerance = 1.0e-6, sumValue, tolDual, tolPivot = 1.0e-6, tolPrimal, tolRatio;
		private double upperFeasibility = 1.0e-7;
		private bool ado, aei, aek, auxFlagA, auxFlagB, checkObjective, hasRangeBounds, hasRetried, isBounded, isContinuous = true;
		private bool isFixedRun, isRestarted, skipRowCheck, stopRequested, traceAll, traceRisk, useAuxPath, useDualPath, verbose;
#pragma warning restore CS0414, CS0649

		internal SimplexSolver(RandomGenerator random, string name)
		{
			this.random = random;
			tolSlack = 1.0e-9;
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
		internal virtual void SetConstraintRhs(int row, double value) { rightHandSides[row] = value; }
		internal virtual void SetConstraintType(int row, int type) { constraintTypes[row] = type; }
		internal virtual void SetVariableLowerBound(int variable, double value) { lowerLimits[variable] = value; }
		internal virtual void SetVariableUpperBound(int variable, double value) { upperLimits[variable] = value; }
		internal virtual void SetVariableInteger(int variable, bool isInteger) { integerMarks[variable] = isInteger; }
		internal virtual void SetObjectiveConstant(double value) { objectiveConstant = value; }
		internal virtual void SetMaximize() { maximize = true; }
		internal virtual void SetMinimize() { maximize = false; }

		/// <summary>Sets the objective coefficient of a variable; it replaces the variable's target (afn).</summary>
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

		internal virtual bool IsFeasible() { return isBounded; }
		internal virtual bool IsSolved() { return isBounded; }
		internal virtual double GetVariableValue(int variable) { return lowerBounds == null ? 0.0 : lowerBounds[variable]; }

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
		/// Solves the model. With targets (afn, afo, afs) a variable's objective term is its weighted distance to its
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
			numConstraints = baseColumns = n;
			auxRowCount = vars;
			rowLimitPlusOne = m + 1;
			colLimitPlusOne = n + 1;
			tableauStride = n + 2;
			constraintRows = m + 2;
			maxIterations = 50 * (n + 10);
			iterationCap = tieCount + n;
			reducedCosts = new double[(m + 2) * tableauStride];
			pivotScores = new double[(m + 2) * tableauStride];
			basisInverse = new double[21 * tableauStride];
			bufferPivot = new double[21 * constraintRows];
			artificialIndex = new int[vars + 3]; rowState = new int[vars + 3]; sideTags = new int[vars + 3]; cycleGuard = new int[vars + 3];
			orderPriority = new int[vars + 3]; leavingRow = new int[vars + 3]; enteringRow = new int[vars + 3]; auxPivotIndex = new int[vars + 3];
			limitValues = new double[vars + 3]; residuals = new double[vars + 3]; thresholds = new double[vars + 3]; basicValues = new double[vars + 3];
			weightRow = new double[vars + 3]; lowerBounds = new double[vars + 3]; upperBounds = new double[vars + 3]; rowPrices = new double[vars + 3];
			tempCosts = new double[vars + 3]; scaledCosts = new double[vars + 3];
			basisIndex = new int[m + 2]; columnCost = new int[m + 2];
			basicValue = new double[m + 2]; colBuffer2 = new double[m + 2]; auxValues = new double[m + 2];
			columnIndex = new int[n + 2]; rowBasicCount = new int[n + 2];
			pivotColumn = new double[n + 2]; columnBuffer = new double[n + 2]; pivotCoeffs = new double[n + 2];
			pivotHistory = new int[maxIterations + 2]; permutationA = new int[maxIterations + 2]; permutationB = new int[maxIterations + 2];
			columnMap = new int[maxIterations + 2]; markedColumns = new int[maxIterations + 2]; markedPivots = new int[maxIterations + 2];
			slackValues = new double[maxIterations + 2];
			integerVariables = new int[iterationCap + 1]; stackCounts = new int[iterationCap + 1];
			rowWeights = new double[21]; tolCheckA = new double[21];
			// settings that SolveMip changes while it runs
			boundCount = 6; limitIndex = 50; dualSteps = 0; baseObjective = 1.0e-9; phase = 0;
			isBounded = false; unbounded = false; stopRequested = false;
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

		// the names the engine's callers use
		internal void aeu(int count) { SetVariableCount(count); }
		internal void aev(int count) { SetConstraintCount(count); }
		internal void aew() { SetMinimize(); }
		internal void aex() { SetMaximize(); }
		internal void aey(int variable, double value) { SetVariableUpperBound(variable, value); }
		internal void aez(int variable, double value) { SetVariableLowerBound(variable, value); }
		internal void afa(int variable, bool isInteger) { SetVariableInteger(variable, isInteger); }
		internal void afb(int row, int type) { SetConstraintType(row, type); }
		internal void afd(int row, double value) { SetConstraintRhs(row, value); }
		internal void afe(int variable, double value) { SetObjectiveCoefficient(variable, value); }
		internal void aff(int row, int variable, double value) { SetConstraintCoefficient(row, variable, value); }
		internal bool afh() { return IsFeasible(); }
		internal double afk() { return GetObjectiveValue(); }
		internal double afl(int variable) { return GetVariableValue(variable); }
		internal void agg(string name) { Optimize(name); }
		internal void agi(string name) { Optimize(name); }
		internal void SetLowerBound(int variable, double value) { SetVariableLowerBound(variable, value); }
		internal void SetUpperBound(int variable, double value) { SetVariableUpperBound(variable, value); }
		internal void SetRightHandSide(int row, double value) { SetConstraintRhs(row, value); }
		internal bool HasFeasibleSolution() { return IsFeasible(); }
		internal void Solve(string name) { Optimize(name); }

		/// <summary>Whether the last LP was unbounded.</summary>
		internal bool afi() { return unbounded; }

		/// <summary>Whether the last solve ended without proving its solution optimal (within the gap of afp).</summary>
		internal bool afj() { return phase != 2; }

		/// <summary>Sets the target value of a variable: with afs its objective term is its distance to it.</summary>
		internal void afn(int variable, double value) { targetValues[variable] = value; }

		/// <summary>Sets the weight of a variable's distance to its target.</summary>
		internal void afo(int variable, double weight) { targetWeights[variable] = weight; }

		/// <summary>Sets the gap: a branch must promise at least this much over the best solution.</summary>
		internal void afp(double gap) { bestObjective = gap; }

		/// <summary>The next solves use the objective coefficients only.</summary>
		internal void afr() { useTargets = false; }

		/// <summary>The next solves use the distance to the targets for the variables that have one.</summary>
		internal void afs() { useTargets = true; }

		/// <summary>Clears the result of the last solve.</summary>
		internal void aft()
		{
			isBounded = false;
			unbounded = false;
			lowerBounds = null;
		}

		/// <summary>Prints the constraint rows (under DiscriminantAnalysis' column header).</summary>
		internal void aer()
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
