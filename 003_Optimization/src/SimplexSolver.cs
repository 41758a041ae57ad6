/*
 * Runs a limited number of pivot steps on working copies of the objective row and the basic values
 * taken from tableauCells, measures the resulting objective, then restores the basis bookkeeping.
 * SolveBounded drives each step: it picks a row whose value lies below zero or beyond its upper
 * limit, then picks a column by a ratio test. Each step stores its scaled pivot row in
 * basisInverse and its scaled pivot column in bufferPivot, and later rows and columns are rebuilt
 * from these records by BuildPivotColumn and an inline loop. FindStep finds the latest step that
 * moved a variable, UpperLimitOf supplies the bound that basic values are tested against, and
 * Differs compares two routes to the same number. The methods share the selectedRow,
 * selectedColumn and columnCounter fields, so these hold whatever the last loop that set them
 * left.
 */
using System;

namespace Optimization
{
    partial class SimplexSolver
    {
        /// <summary>
        /// Threshold below which an update factor counts as zero and is skipped; Differs also uses
        /// it as the largest scaled gap it accepts.
        /// </summary>
        private double zeroTolerance;

        /// <summary>
        /// Performs up to probeStepLimit pivots, starting from the row already in selectedRow, then
        /// sets objectiveValue, may add a bound step for a fractional basic value, totals the probe
        /// infeasibilities and reverses every basis swap. Results come back through fields such as
        /// objectiveValue, previousObjective, completedIterations, probeBoundViolation,
        /// probeIntegerInfeasibility and the skipped-value tallies. Per-step arrays are indexed
        /// from 1 by step number, and slot 0 stays unused so that FindStep can return 0 for no
        /// earlier step.
        /// </summary>
        private void SolveBounded()
        {
            // Counts failed consistency checks; any nonzero count triggers the tableau rewrite at
            // the end.
            int mismatchCount = 0;
            int lastEntering = 0;
            // Tableau row r starts at r*stride and its cells are 1-based, so cell (r,c) is
            // tableauCells[r*stride + c]; rowStride is the slot width of each stored column in
            // bufferPivot.
            int stride = tableauStride;
            int rowStride = constraintRows;
            // Step records indexed by step number: which variable left and which entered, the
            // leaving variable's prior state, and the row and column of each pivot. They drive
            // both the rebuilding of later rows and columns and the final reversal.
            int[] leavingVars = new int[21];
            int[] enteringVars = new int[21];
            int[] savedStates = new int[21];
            int[] leavingRows = new int[21];
            int[] enteringCols = new int[21];
            // Snapshots of basisIndex and columnIndex, filled only when trackBasis is set and used
            // to confirm that the reversal restored the basis.
            int[] savedRowVars = new int[51];
            int[] savedColVars = new int[51];
            bool[] flipped = new bool[21];
            double bestCoefficient = 0.0;
            bool trackBasis = false;
            // Snapshot checks run only when range bounds exist and pivotCount lies between
            // lowerIndex and stopRow inclusive.
            if (hasRangeBounds)
            {
                trackBasis = pivotCount >= lowerIndex && pivotCount <= stopRow;
            }
            phase = 1;
            // The cap is written back to probeStepLimit, so it also limits later calls.
            probeStepLimit = Math.Min(probeStepLimit, 9);
            int offset = 0;
            // offset is advanced before it is used, so row 1 reads cell stride + 1, matching the
            // r*stride layout.
            for (int row = 1; row <= rowLimitPlusOne; row++)
            {
                offset += stride;
                basicValue[row] = tableauCells[offset + 1];
            }
            // Loads the caller's selected row and the objective row (row 1) as working copies;
            // later steps update both in place.
            offset = selectedRow * stride;
            for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
            {
                pivotRowCells[columnCounter] = tableauCells[offset + columnCounter];
                objectiveRowCells[columnCounter] = tableauCells[stride + columnCounter];
            }
            // Both of these cells start at 0. Each then accumulates the objective change by a
            // separate route, the row update and the column update, and the two are compared after
            // every pivot.
            objectiveRowCells[1] = 0.0;
            basicValue[1] = 0.0;
            // Keeps copies of the starting values, basis and objective row before any pivot
            // changes them.
            if (trackBasis)
            {
                basisIndex[1] = 0;
                columnIndex[1] = 0;
                for (int row = 1; row <= rowLimitPlusOne; row++)
                {
                    auxValues[row] = basicValue[row];
                    savedRowVars[row] = basisIndex[row];
                }
                for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    pivotCoeffs[columnCounter] = objectiveRowCells[columnCounter];
                    savedColVars[columnCounter] = columnIndex[columnCounter];
                }
            }
            // The first step uses the caller's row; pendingRow is then cleared, so every later
            // step chooses its own row.
            int pendingRow = selectedRow;
            // Defaults for a run of all steps; each early exit overwrites them with the step at
            // which it stopped.
            completedIterations = probeStepLimit;
            int stepCount = probeStepLimit + 1;
            for (int step = 1; step <= probeStepLimit; step++)
            {
                // Picks the row that falls furthest under the threshold, testing the value itself
                // and then its slack to UpperLimitOf. The threshold is -boundTolerance when
                // colPointer is 0 and -upperFeasibility otherwise, and only values strictly below
                // it qualify.
                if (pendingRow == 0)
                {
                    selectedRow = 0;
                    double bestValue;
                    if (colPointer == 0)
                    {
                        bestValue = -boundTolerance;
                    }
                    else
                    {
                        bestValue = -upperFeasibility;
                    }
                    for (int row = 2; row <= rowLimitPlusOne; row++)
                    {
                        double value = basicValue[row];
                        if (value < bestValue)
                        {
                            bestValue = value;
                            selectedRow = row;
                        }
                        else if (lastColumnIndex >= 1 && value >= -boundTolerance && value < -ineligibleTolerance)
                        {
                            // Values between -boundTolerance and -ineligibleTolerance that did not
                            // win are tallied, by largest magnitude and by count, when
                            // lastColumnIndex is at least 1. A row tallied here does not have its
                            // upper slack tested.
                            largestSkippedA = Math.Max(Math.Abs(value), largestSkippedA);
                            recoveryCount++;
                        }
                        else
                        {
                            // Slack to the upper limit: limit 5 and value 6.5 give -1.5, which
                            // competes with the below-zero candidates on the same scale.
                            value = UpperLimitOf(basisIndex[row]) - value;
                            if (value < bestValue)
                            {
                                bestValue = value;
                                selectedRow = row;
                            }
                            else if (lastColumnIndex >= 1 && value >= -boundTolerance && value < -ineligibleTolerance)
                            {
                                largestSkippedA = Math.Max(Math.Abs(value), largestSkippedA);
                                recoveryCount++;
                            }
                        }
                    }
                    // No qualifying row: selectedColumn -1 marks a normal stop, so the objective
                    // is later read from the objective row rather than set to infinity, and
                    // completedIterations counts only the steps that finished.
                    if (selectedRow == 0)
                    {
                        selectedColumn = -1;
                        stepCount = step;
                        completedIterations = step - 1;
                        break;
                    }
                    // Also stops when the leaving variable has state 2 or 3, sign ignored, and its
                    // violation is no worse than upperFeasibility. This can trigger only when
                    // colPointer is 0, because otherwise bestValue already lies below
                    // -upperFeasibility.
                    int state = Math.Abs(variableStates[basisIndex[selectedRow]]);
                    if ((state == 2 || state == 3) && bestValue >= -upperFeasibility)
                    {
                        selectedRow = 0;
                        selectedColumn = -1;
                        stepCount = step;
                        completedIterations = step - 1;
                        break;
                    }
                }
                pendingRow = 0;
                // Records the leaving variable and its state before any sign change, so that the
                // reversal can restore both.
                int leaving = basisIndex[selectedRow];
                leavingVars[step] = leaving;
                savedStates[step] = variableStates[leaving];
                leavingRows[step] = selectedRow;
                // If this variable entered at an earlier step, its row is rebuilt from that step's
                // stored row plus the later updates; otherwise it is rebuilt from the tableau.
                int cached = FindStep(enteringVars, leaving, step);
                BuildPivotColumn(cached, step, stride, enteringCols);
                // Column 1 of the rebuilt row must agree with the tracked basic value.
                if (Differs(pivotRowCells[1], basicValue[selectedRow], pivotRowCells[1]))
                {
                    mismatchCount++;
                }
                selectedColumn = 0;
                double bestRatio = -InitialRatioBound;
                double rowValue = basicValue[selectedRow];
                // A non-negative value means the row was chosen for exceeding its upper limit, so
                // its coefficients are negated and its value is later re-expressed as the distance
                // to that limit. NaN also takes this branch, because the test is written as not
                // less than zero.
                bool flip = !(rowValue < 0.0);
                for (columnCounter = 2; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    double coefficient = pivotRowCells[columnCounter];
                    if (flip)
                    {
                        coefficient = -coefficient;
                        pivotRowCells[columnCounter] = coefficient;
                    }
                    // Skips columns whose variable has a range below basisThreshold. For a
                    // coefficient below -negativeTolerance, |d|/coefficient is negative, and the
                    // largest ratio, the one closest to zero, wins.
                    if (!(currentRanges[columnIndex[columnCounter]] < basisThreshold))
                    {
                        if (coefficient < -negativeTolerance)
                        {
                            double ratio = Math.Abs(objectiveRowCells[columnCounter]) / coefficient;
                            // Ties within ratioTieTolerance go to the more negative coefficient:
                            // with a tolerance above 1e-7, ratios -0.5 and -0.5000001 with
                            // coefficients -2 and -4 tie, and the column with -4 is kept.
                            if (ratio > bestRatio - ratioTieTolerance)
                            {
                                if (ratio > bestRatio + ratioTieTolerance)
                                {
                                    bestRatio = ratio;
                                    selectedColumn = columnCounter;
                                    bestCoefficient = coefficient;
                                }
                                else if (coefficient < bestCoefficient)
                                {
                                    selectedColumn = columnCounter;
                                    bestCoefficient = coefficient;
                                }
                            }
                        }
                        else if (lastColumnIndex >= 1 && coefficient < -dualTolerance)
                        {
                            // Coefficients between -negativeTolerance and -dualTolerance are not
                            // eligible, but they are tallied when lastColumnIndex is at least 1.
                            largestSkippedB = Math.Max(Math.Abs(coefficient), largestSkippedB);
                            basisSwapCount++;
                        }
                    }
                }
                // No eligible column: the step counts as completed, selectedColumn stays 0, and
                // the objective later becomes PositiveInfinity.
                if (selectedColumn == 0)
                {
                    stepCount = step;
                    completedIterations = step;
                    break;
                }
                // For a flipped row, the sign of the leaving variable's state is inverted and the
                // row value becomes its slack to the upper limit: limit 5 and value 6.5 give -1.5,
                // which is now negative like a below-zero row.
                if (flip)
                {
                    variableStates[leaving] = -variableStates[leaving];
                    rowValue = UpperLimitOf(leaving) - rowValue;
                    pivotRowCells[1] = rowValue;
                    basicValue[selectedRow] = rowValue;
                }
                flipped[step] = flip;
                int entering = columnIndex[selectedColumn];
                enteringVars[step] = entering;
                enteringCols[step] = selectedColumn;
                // If the entering variable left at an earlier step, its column is rebuilt from the
                // column stored in bufferPivot for that step; otherwise it is read from the
                // tableau at selectedColumn.
                cached = FindStep(leavingVars, entering, step);
                if (cached == 0)
                {
                    offset = 0;
                    for (int row = 1; row <= rowLimitPlusOne; row++)
                    {
                        offset += stride;
                        pivotColumnCells[row] = tableauCells[offset + selectedColumn];
                    }
                }
                else
                {
                    offset = (cached - 1) * rowStride;
                    for (int row = 1; row <= rowLimitPlusOne; row++)
                    {
                        pivotColumnCells[row] = bufferPivot[offset + row];
                    }
                }
                // Applies each later step's stored column in order. The factor is this column's
                // entry in that step's pivot row, negated when that step flipped its row. The
                // pivot-row entry itself is replaced rather than accumulated.
                for (int inner = cached + 1; inner <= step - 1; inner++)
                {
                    offset = (inner - 1) * rowStride;
                    int pivotRow = leavingRows[inner];
                    double factor = pivotColumnCells[pivotRow];
                    if (Math.Abs(factor) > zeroTolerance)
                    {
                        if (flipped[inner])
                        {
                            factor = -factor;
                        }
                        for (int row = 1; row <= rowLimitPlusOne; row++)
                        {
                            pivotColumnCells[row] = pivotColumnCells[row] + factor * bufferPivot[offset + row];
                        }
                        pivotColumnCells[pivotRow] = factor * bufferPivot[offset + pivotRow];
                        offset = (inner - 1) * stride;
                        // The rebuilt entry must match the value that the row stored for that step
                        // holds in this column.
                        if (Differs(basisInverse[offset + selectedColumn], pivotColumnCells[pivotRow], pivotColumnCells[pivotRow]))
                        {
                            mismatchCount++;
                        }
                    }
                }
                // Negates the pivot entry so that the column agrees with this step's negated pivot
                // row.
                if (flipped[step])
                {
                    pivotColumnCells[selectedRow] = -pivotColumnCells[selectedRow];
                }
                if (Differs(pivotColumnCells[1], objectiveRowCells[selectedColumn], pivotColumnCells[1]))
                {
                    mismatchCount++;
                }
                if (Differs(pivotRowCells[selectedColumn], pivotColumnCells[selectedRow], pivotRowCells[selectedColumn]))
                {
                    mismatchCount++;
                }
                // Row update: the pivot row divided by the pivot is stored in basisInverse slot
                // step-1, and the objective row gains -d times that scaled row. The pivot position
                // becomes 1/pivot in the stored row and -d/pivot in the objective row. Example:
                // with pivot -2 and d = 3, the objective's pivot entry becomes 1.5.
                double pivot = pivotRowCells[selectedColumn];
                double costFactor = -objectiveRowCells[selectedColumn];
                // A near-zero cost factor leaves the objective row unchanged, but the scaled row
                // is still stored for later rebuilds.
                bool updateCosts = Math.Abs(costFactor) > zeroTolerance;
                offset = (step - 1) * stride;
                for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    double scaled = pivotRowCells[columnCounter] / pivot;
                    basisInverse[offset + columnCounter] = scaled;
                    if (updateCosts)
                    {
                        objectiveRowCells[columnCounter] = objectiveRowCells[columnCounter] + costFactor * scaled;
                    }
                }
                basisInverse[offset + selectedColumn] = 1.0 / pivot;
                if (updateCosts)
                {
                    objectiveRowCells[selectedColumn] = costFactor / pivot;
                }
                // Column update: the pivot column divided by minus the pivot is stored in
                // bufferPivot slot step-1, and basicValue gains the row value times it. The pivot
                // row takes 1/pivot and value/pivot; for example, value -1.5 and pivot -2 make the
                // new basic value 0.75.
                pivot = pivotColumnCells[selectedRow];
                double rowFactor = basicValue[selectedRow];
                bool updateValues = Math.Abs(rowFactor) > zeroTolerance;
                offset = (step - 1) * rowStride;
                for (int row = 1; row <= rowLimitPlusOne; row++)
                {
                    double scaled = pivotColumnCells[row] / -pivot;
                    bufferPivot[offset + row] = scaled;
                    if (updateValues)
                    {
                        basicValue[row] = basicValue[row] + rowFactor * scaled;
                    }
                }
                bufferPivot[offset + selectedRow] = 1.0 / pivot;
                if (updateValues)
                {
                    basicValue[selectedRow] = rowFactor / pivot;
                }
                // Both routes to the objective change must agree, and so must the pivot as seen
                // from the row and from the column.
                if (Differs(basicValue[1], objectiveRowCells[1], basicValue[1]))
                {
                    mismatchCount++;
                }
                if (Differs(pivotRowCells[selectedColumn], pivotColumnCells[selectedRow], pivotRowCells[selectedColumn]))
                {
                    mismatchCount++;
                }
                // Swaps the two variables. A positive variablePositions entry is the row of a
                // basic variable, and a negative entry is the negated column of a nonbasic
                // variable.
                basisIndex[selectedRow] = entering;
                columnIndex[selectedColumn] = leaving;
                variablePositions[entering] = selectedRow;
                variablePositions[leaving] = -selectedColumn;
                leavingRows[step] = selectedRow;
                enteringCols[step] = selectedColumn;
                lastEntering = entering;
            }
            // selectedColumn is 0 only when the last step found no eligible column; after a
            // row-selection stop it is -1, and after a full run it is the last pivot column.
            if (selectedColumn == 0)
            {
                objectiveValue = PositiveInfinity;
            }
            else
            {
                objectiveValue = -objectiveRowCells[1];
            }
            // previousObjective keeps the value from before any bound step is added.
            previousObjective = objectiveValue;
            // When the steps stopped for lack of a violated row and the objective is finite, the
            // last entering variable is checked. If it has state 2 and its basic value lies far
            // enough from an integer, its row supplies a bound step.
            if (selectedRow == 0 && objectiveValue < ObjectiveThreshold)
            {
                double fraction = 0.0;
                if (Math.Abs(variableStates[lastEntering]) == 2)
                {
                    int candidateRow = variablePositions[lastEntering];
                    double value = basicValue[candidateRow];
                    // frac is the part above the integer found after adding integerTolerance. For
                    // 3.7 it is 0.7 and the distance is 0.3; for 3.9999999 it is about -1e-7, so
                    // the distance is negative and the row is not used.
                    double frac = value - (int)(value + integerTolerance);
                    double distance = Math.Min(frac, 1.0 - frac);
                    if (distance > integerTolerance)
                    {
                        // Divides the distance by a range capped at 20: below 1 + integerTolerance
                        // the divisor is 1, otherwise it is the mean of the original range and the
                        // current range. Example: ranges 10 and 4 give 7, so 0.3 becomes about
                        // 0.043.
                        if (scaleInfeasibilityByRange)
                        {
                            double range = Math.Min(originalUpperBounds[lastEntering] - originalLowerBounds[lastEntering], 20.0);
                            double limit = Math.Min(currentRanges[lastEntering], 20.0);
                            if (range < 1.0 + integerTolerance)
                            {
                                range = 1.0;
                            }
                            else
                            {
                                range = (range + limit) / 2.0;
                            }
                            distance /= range;
                        }
                        // fraction keeps the unscaled frac, which later weights the two step
                        // directions.
                        if (distance > 0.0)
                        {
                            fraction = frac;
                            selectedRow = candidateRow;
                        }
                    }
                }
                // stepCount is one past the last completed step, so FindStep and BuildPivotColumn
                // both reach the step at which this variable entered.
                if (selectedRow != 0)
                {
                    int steps = stepCount;
                    BuildPivotColumn(FindStep(enteringVars, basisIndex[selectedRow], steps), steps, stride, enteringCols);
                    if (Differs(pivotRowCells[1], basicValue[selectedRow], pivotRowCells[1]))
                    {
                        mismatchCount++;
                    }
                    // Two ratio tests over the rebuilt row find the smallest ratio for moving the
                    // value down and for moving it up. Both start at PositiveInfinity, so a side
                    // with no candidate becomes an infinite step.
                    double downRatio = PositiveInfinity;
                    double upRatio = PositiveInfinity;
                    double threshold = fraction - 1.0;
                    for (columnCounter = 2; columnCounter <= colLimitPlusOne; columnCounter++)
                    {
                        int variable = columnIndex[columnCounter];
                        if (currentRanges[variable] > basisThreshold)
                        {
                            double coefficient = pivotRowCells[columnCounter];
                            int state = Math.Abs(variableStates[variable]);
                            // With pricingMode set and state 2 or 3, the coefficient is reduced to
                            // about (-1, 0]: -1.3 becomes 1.7 and then -0.3, and 0.4 becomes -0.6.
                            // Values above fraction-1 feed downRatio; the rest are shifted up by 1
                            // and feed upRatio. With fraction 0.7, -0.2 goes down, and -0.6 goes
                            // up as 0.4.
                            if (pricingMode != 0 && (state == 2 || state == 3))
                            {
                                if (coefficient < 0.0)
                                {
                                    coefficient += (int)(Math.Abs(coefficient) + 2.0);
                                }
                                coefficient -= (int)(coefficient + 1.0 - cutTolerance);
                                if (coefficient > threshold)
                                {
                                    if (coefficient < -cutTolerance)
                                    {
                                        double ratio = -Math.Abs(objectiveRowCells[columnCounter]) / coefficient;
                                        if (ratio < downRatio)
                                        {
                                            downRatio = ratio;
                                        }
                                    }
                                    else if (lastColumnIndex >= 1 && coefficient < -dualTolerance)
                                    {
                                        // Reduced coefficients between -cutTolerance and
                                        // -dualTolerance are tallied in the C counters rather than
                                        // used.
                                        largestSkippedC = Math.Max(Math.Abs(coefficient), largestSkippedC);
                                        innerLoopCounter++;
                                    }
                                }
                                else
                                {
                                    coefficient = 1.0 + coefficient;
                                    double ratio = Math.Abs(objectiveRowCells[columnCounter]) / coefficient;
                                    if (ratio < upRatio)
                                    {
                                        upRatio = ratio;
                                    }
                                }
                            }
                            else if (coefficient < -negativeTolerance)
                            {
                                // For other columns, a coefficient below -negativeTolerance bounds
                                // the downward move and one above negativeTolerance bounds the
                                // upward move. Values in between that still exceed dualTolerance
                                // in magnitude are only tallied.
                                double ratio = -Math.Abs(objectiveRowCells[columnCounter]) / coefficient;
                                if (ratio < downRatio)
                                {
                                    downRatio = ratio;
                                }
                            }
                            else if (lastColumnIndex >= 1 && coefficient < -dualTolerance)
                            {
                                largestSkippedB = Math.Max(Math.Abs(coefficient), largestSkippedB);
                                basisSwapCount++;
                            }
                            else if (coefficient > negativeTolerance)
                            {
                                double ratio = Math.Abs(objectiveRowCells[columnCounter]) / coefficient;
                                if (ratio < upRatio)
                                {
                                    upRatio = ratio;
                                }
                            }
                            else if (lastColumnIndex >= 1 && coefficient > dualTolerance)
                            {
                                largestSkippedB = Math.Max(Math.Abs(coefficient), largestSkippedB);
                                basisSwapCount++;
                            }
                        }
                    }
                    // Each ratio is weighted by the distance to the integer on its side. With
                    // fraction 0.7, downRatio 2 and upRatio 5 give steps 0.6 and 3.5, and 0.6 is
                    // added. A ratio or step above ObjectiveThreshold counts as infinite.
                    double downStep;
                    double upStep;
                    if (downRatio > ObjectiveThreshold)
                    {
                        downStep = PositiveInfinity;
                    }
                    else
                    {
                        downStep = downRatio * (1.0 - fraction);
                    }
                    if (upRatio > ObjectiveThreshold)
                    {
                        upStep = PositiveInfinity;
                    }
                    else
                    {
                        upStep = upRatio * fraction;
                    }
                    double boundStep = Math.Min(downStep, upStep);
                    if (boundStep > ObjectiveThreshold)
                    {
                        objectiveValue = PositiveInfinity;
                    }
                    else
                    {
                        objectiveValue += boundStep;
                    }
                }
            }
            // A finite objective resets the probe totals. When branchingRule is 0 and
            // checkObjective is set, the totals sum each basic value's distance below zero or
            // above its upper limit and, for state-2 variables, the distance to the nearest
            // integer.
            if (objectiveValue > ObjectiveThreshold)
            {
                objectiveValue = PositiveInfinity;
            }
            else
            {
                probeBoundViolation = 0.0;
                probeIntegerInfeasibility = 0.0;
                if (branchingRule == 0 && checkObjective)
                {
                    for (int row = 2; row <= rowLimitPlusOne; row++)
                    {
                        double value = basicValue[row];
                        if (value < 0.0)
                        {
                            probeBoundViolation -= value;
                        }
                        else
                        {
                            int variable = basisIndex[row];
                            double slack = UpperLimitOf(variable) - value;
                            if (slack < 0.0)
                            {
                                probeBoundViolation -= slack;
                            }
                            else if (Math.Abs(variableStates[variable]) == 2)
                            {
                                // Only a frac above integerTolerance counts, so 2.9999999 adds
                                // nothing while 2.25 adds 0.25.
                                double frac = value - (int)(value + integerTolerance);
                                if (frac > integerTolerance)
                                {
                                    probeIntegerInfeasibility += Math.Min(frac, 1.0 - frac);
                                }
                            }
                        }
                    }
                }
            }
            // Undoes the swaps from the last completed step back to the first, so a variable moved
            // several times returns through each position it held in between. Current positions
            // are checked against the recorded row and column, and the saved state also undoes any
            // sign flip. When at least one step completed, this loop leaves selectedRow and
            // selectedColumn at the first step's pivot.
            for (int back = stepCount - 1; back >= 1; back--)
            {
                int leaving = leavingVars[back];
                int restoredCol = -variablePositions[leaving];
                int entering = enteringVars[back];
                int restoredRow = variablePositions[entering];
                selectedRow = leavingRows[back];
                selectedColumn = enteringCols[back];
                if (selectedRow != restoredRow || selectedColumn != restoredCol)
                {
                    mismatchCount++;
                }
                basisIndex[restoredRow] = leaving;
                columnIndex[restoredCol] = entering;
                variablePositions[leaving] = restoredRow;
                variablePositions[entering] = -restoredCol;
                variableStates[leaving] = savedStates[back];
            }
            // With trackBasis set, every row and column after the first must hold the same
            // variable as before the steps.
            if (trackBasis)
            {
                for (int row = 2; row <= rowLimitPlusOne; row++)
                {
                    if (basisIndex[row] != savedRowVars[row])
                    {
                        mismatchCount++;
                    }
                }
                for (columnCounter = 2; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    if (columnIndex[columnCounter] != savedColVars[columnCounter])
                    {
                        mismatchCount++;
                    }
                }
            }
            // On any mismatch, tableau cell (1,1) is zeroed and each row flipped during the steps
            // is rewritten: entries from column 2 on are negated, and column 1 becomes
            // currentRanges of the row's variable minus its value.
            if (mismatchCount > 0)
            {
                tableauCells[stride + 1] = 0.0;
                for (int back = 1; back <= stepCount - 1; back++)
                {
                    selectedRow = leavingRows[back];
                    selectedColumn = enteringCols[back];
                    if (flipped[back])
                    {
                        // After the reversal basisIndex holds the starting basis, so this reads
                        // the row's original basic variable.
                        int variable = basisIndex[selectedRow];
                        offset = selectedRow * stride;
                        for (columnCounter = 2; columnCounter <= colLimitPlusOne; columnCounter++)
                        {
                            tableauCells[offset + columnCounter] = -tableauCells[offset + columnCounter];
                        }
                        tableauCells[offset + 1] = currentRanges[variable] - tableauCells[offset + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Fills pivotRowCells with row selectedRow as it stands after steps 1 to stepLimit-1. It
        /// starts from the tableau row, or from the row stored in basisInverse at cachedStep, then
        /// applies each later step's stored row, using enteringCols to find that step's pivot
        /// column. It writes columnCounter, so it must not run inside a loop over that field.
        /// </summary>
        private void BuildPivotColumn(int cachedStep, int stepLimit, int stride, int[] enteringCols)
        {
            int offset;
            if (cachedStep == 0)
            {
                offset = selectedRow * stride;
                for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    pivotRowCells[columnCounter] = tableauCells[offset + columnCounter];
                }
            }
            else
            {
                offset = (cachedStep - 1) * stride;
                for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
                {
                    pivotRowCells[columnCounter] = basisInverse[offset + columnCounter];
                }
            }
            for (int inner = cachedStep + 1; inner <= stepLimit - 1; inner++)
            {
                offset = (inner - 1) * stride;
                int col = enteringCols[inner];
                // The row gains factor times the stored scaled row, and its entry in that pivot
                // column becomes factor times 1/pivot. Example: entry 3 with pivot 2 gives factor
                // -3 and a new entry of -1.5.
                double factor = -pivotRowCells[col];
                // A near-zero factor leaves the row unchanged for that step.
                if (Math.Abs(factor) > zeroTolerance)
                {
                    for (columnCounter = 1; columnCounter <= colLimitPlusOne; columnCounter++)
                    {
                        pivotRowCells[columnCounter] = pivotRowCells[columnCounter] + factor * basisInverse[offset + columnCounter];
                    }
                    pivotRowCells[col] = factor * basisInverse[offset + col];
                }
            }
        }

        /// <summary>
        /// Returns the latest step before step whose entry in variables equals variable, or 0 if
        /// there is none. Example: a variable recorded at steps 2 and 4, searched with step 6,
        /// gives 4.
        /// </summary>
        private static int FindStep(int[] variables, int variable, int step)
        {
            for (int back = step - 1; back >= 1; back--)
            {
                if (variables[back] == variable)
                {
                    return back;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gives the limit used in violation tests: the variable's currentRanges, or 0 when that
        /// range is below basisThreshold, in which case any positive value counts as above the
        /// limit.
        /// </summary>
        private double UpperLimitOf(int variable)
        {
            if (currentRanges[variable] < basisThreshold)
            {
                return 0.0;
            }
            return currentRanges[variable];
        }

        /// <summary>
        /// Scales the gap by the larger of 1 and |scaleBase|, so values under 1 in magnitude are
        /// compared absolutely. Example: 1000 and 999 with scaleBase 1000 give 0.001, which is then
        /// tested against zeroTolerance.
        /// </summary>
        private bool Differs(double first, double second, double scaleBase)
        {
            double difference = (first - second) / Math.Max(1.0, Math.Abs(scaleBase));
            return Math.Abs(difference) > zeroTolerance;
        }
    }
}
