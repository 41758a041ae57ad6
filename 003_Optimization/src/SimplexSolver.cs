using System;

namespace Optimization
{
    partial class SimplexSolver
    {
        private double tolSlack;

        private void SolveBounded()
        {
            int mismatchCount = 0;
            int lastEntering = 0;
            int stride = tableauStride;
            int rowStride = constraintRows;
            int[] leavingVars = new int[21];
            int[] enteringVars = new int[21];
            int[] savedStates = new int[21];
            int[] leavingRows = new int[21];
            int[] enteringCols = new int[21];
            int[] savedRowVars = new int[51];
            int[] savedColVars = new int[51];
            bool[] flipped = new bool[21];
            double bestCoefficient = 0.0;
            bool trackBasis = false;
            if (hasRangeBounds)
            {
                trackBasis = boundCheckIndex >= lowerIndex && boundCheckIndex <= stopRow;
            }
            phase = 1;
            auxTargetIndex = Math.Min(auxTargetIndex, 9);
            int offset = 0;
            for (int row = 1; row <= rowLimitPlusOne; row++)
            {
                offset += stride;
                basicValue[row] = reducedCosts[offset + 1];
            }
            offset = enteringColumn * stride;
            for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
            {
                pivotColumn[rowCounter] = reducedCosts[offset + rowCounter];
                columnBuffer[rowCounter] = reducedCosts[stride + rowCounter];
            }
            columnBuffer[1] = 0.0;
            basicValue[1] = 0.0;
            if (trackBasis)
            {
                basisIndex[1] = 0;
                columnIndex[1] = 0;
                for (int row = 1; row <= rowLimitPlusOne; row++)
                {
                    auxValues[row] = basicValue[row];
                    savedRowVars[row] = basisIndex[row];
                }
                for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    pivotCoeffs[rowCounter] = columnBuffer[rowCounter];
                    savedColVars[rowCounter] = columnIndex[rowCounter];
                }
            }
            int pendingRow = enteringColumn;
            completedIterations = auxTargetIndex;
            int stepCount = auxTargetIndex + 1;
            for (int step = 1; step <= auxTargetIndex; step++)
            {
                if (pendingRow == 0)
                {
                    enteringColumn = 0;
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
                            enteringColumn = row;
                        }
                        else if (lastColumnIndex >= 1 && value >= -boundTolerance && value < -ineligibleTolerance)
                        {
                            largestSkippedA = Math.Max(Math.Abs(value), largestSkippedA);
                            recoveryCount++;
                        }
                        else
                        {
                            value = UpperLimitOf(basisIndex[row]) - value;
                            if (value < bestValue)
                            {
                                bestValue = value;
                                enteringColumn = row;
                            }
                            else if (lastColumnIndex >= 1 && value >= -boundTolerance && value < -ineligibleTolerance)
                            {
                                largestSkippedA = Math.Max(Math.Abs(value), largestSkippedA);
                                recoveryCount++;
                            }
                        }
                    }
                    if (enteringColumn == 0)
                    {
                        leavingRow2 = -1;
                        stepCount = step;
                        completedIterations = step - 1;
                        break;
                    }
                    int state = Math.Abs(rowState[basisIndex[enteringColumn]]);
                    if ((state == 2 || state == 3) && bestValue >= -upperFeasibility)
                    {
                        enteringColumn = 0;
                        leavingRow2 = -1;
                        stepCount = step;
                        completedIterations = step - 1;
                        break;
                    }
                }
                pendingRow = 0;
                int leaving = basisIndex[enteringColumn];
                leavingVars[step] = leaving;
                savedStates[step] = rowState[leaving];
                leavingRows[step] = enteringColumn;
                int cached = FindStep(enteringVars, leaving, step);
                BuildPivotColumn(cached, step, stride, enteringCols);
                if (Differs(pivotColumn[1], basicValue[enteringColumn], pivotColumn[1]))
                {
                    mismatchCount++;
                }
                leavingRow2 = 0;
                double bestRatio = -InitialRatioBound;
                double rowValue = basicValue[enteringColumn];
                bool flip = !(rowValue < 0.0);
                for (rowCounter = 2; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    double coefficient = pivotColumn[rowCounter];
                    if (flip)
                    {
                        coefficient = -coefficient;
                        pivotColumn[rowCounter] = coefficient;
                    }
                    if (!(limitValues[columnIndex[rowCounter]] < basisThreshold))
                    {
                        if (coefficient < -negativeTolerance)
                        {
                            double ratio = Math.Abs(columnBuffer[rowCounter]) / coefficient;
                            if (ratio > bestRatio - baseObjective)
                            {
                                if (ratio > bestRatio + baseObjective)
                                {
                                    bestRatio = ratio;
                                    leavingRow2 = rowCounter;
                                    bestCoefficient = coefficient;
                                }
                                else if (coefficient < bestCoefficient)
                                {
                                    leavingRow2 = rowCounter;
                                    bestCoefficient = coefficient;
                                }
                            }
                        }
                        else if (lastColumnIndex >= 1 && coefficient < -dualTolerance)
                        {
                            largestSkippedB = Math.Max(Math.Abs(coefficient), largestSkippedB);
                            basisSwapCount++;
                        }
                    }
                }
                if (leavingRow2 == 0)
                {
                    stepCount = step;
                    completedIterations = step;
                    break;
                }
                if (flip)
                {
                    rowState[leaving] = -rowState[leaving];
                    rowValue = UpperLimitOf(leaving) - rowValue;
                    pivotColumn[1] = rowValue;
                    basicValue[enteringColumn] = rowValue;
                }
                flipped[step] = flip;
                int entering = columnIndex[leavingRow2];
                enteringVars[step] = entering;
                enteringCols[step] = leavingRow2;
                cached = FindStep(leavingVars, entering, step);
                if (cached == 0)
                {
                    offset = 0;
                    for (int row = 1; row <= rowLimitPlusOne; row++)
                    {
                        offset += stride;
                        colBuffer2[row] = reducedCosts[offset + leavingRow2];
                    }
                }
                else
                {
                    offset = (cached - 1) * rowStride;
                    for (int row = 1; row <= rowLimitPlusOne; row++)
                    {
                        colBuffer2[row] = bufferPivot[offset + row];
                    }
                }
                for (int inner = cached + 1; inner <= step - 1; inner++)
                {
                    offset = (inner - 1) * rowStride;
                    int pivotRow = leavingRows[inner];
                    double factor = colBuffer2[pivotRow];
                    if (Math.Abs(factor) > tolSlack)
                    {
                        if (flipped[inner])
                        {
                            factor = -factor;
                        }
                        for (int row = 1; row <= rowLimitPlusOne; row++)
                        {
                            colBuffer2[row] = colBuffer2[row] + factor * bufferPivot[offset + row];
                        }
                        colBuffer2[pivotRow] = factor * bufferPivot[offset + pivotRow];
                        offset = (inner - 1) * stride;
                        if (Differs(basisInverse[offset + leavingRow2], colBuffer2[pivotRow], colBuffer2[pivotRow]))
                        {
                            mismatchCount++;
                        }
                    }
                }
                if (flipped[step])
                {
                    colBuffer2[enteringColumn] = -colBuffer2[enteringColumn];
                }
                if (Differs(colBuffer2[1], columnBuffer[leavingRow2], colBuffer2[1]))
                {
                    mismatchCount++;
                }
                if (Differs(pivotColumn[leavingRow2], colBuffer2[enteringColumn], pivotColumn[leavingRow2]))
                {
                    mismatchCount++;
                }
                double pivot = pivotColumn[leavingRow2];
                double costFactor = -columnBuffer[leavingRow2];
                bool updateCosts = Math.Abs(costFactor) > tolSlack;
                offset = (step - 1) * stride;
                for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    double scaled = pivotColumn[rowCounter] / pivot;
                    basisInverse[offset + rowCounter] = scaled;
                    if (updateCosts)
                    {
                        columnBuffer[rowCounter] = columnBuffer[rowCounter] + costFactor * scaled;
                    }
                }
                basisInverse[offset + leavingRow2] = 1.0 / pivot;
                if (updateCosts)
                {
                    columnBuffer[leavingRow2] = costFactor / pivot;
                }
                pivot = colBuffer2[enteringColumn];
                double rowFactor = basicValue[enteringColumn];
                bool updateValues = Math.Abs(rowFactor) > tolSlack;
                offset = (step - 1) * rowStride;
                for (int row = 1; row <= rowLimitPlusOne; row++)
                {
                    double scaled = colBuffer2[row] / -pivot;
                    bufferPivot[offset + row] = scaled;
                    if (updateValues)
                    {
                        basicValue[row] = basicValue[row] + rowFactor * scaled;
                    }
                }
                bufferPivot[offset + enteringColumn] = 1.0 / pivot;
                if (updateValues)
                {
                    basicValue[enteringColumn] = rowFactor / pivot;
                }
                if (Differs(basicValue[1], columnBuffer[1], basicValue[1]))
                {
                    mismatchCount++;
                }
                if (Differs(pivotColumn[leavingRow2], colBuffer2[enteringColumn], pivotColumn[leavingRow2]))
                {
                    mismatchCount++;
                }
                basisIndex[enteringColumn] = entering;
                columnIndex[leavingRow2] = leaving;
                artificialIndex[entering] = enteringColumn;
                artificialIndex[leaving] = -leavingRow2;
                leavingRows[step] = enteringColumn;
                enteringCols[step] = leavingRow2;
                lastEntering = entering;
            }
            if (leavingRow2 == 0)
            {
                objectiveValue = PositiveInfinity;
            }
            else
            {
                objectiveValue = -columnBuffer[1];
            }
            previousObjective = objectiveValue;
            if (enteringColumn == 0 && objectiveValue < ObjectiveThreshold)
            {
                double fraction = 0.0;
                if (Math.Abs(rowState[lastEntering]) == 2)
                {
                    int candidateRow = artificialIndex[lastEntering];
                    double value = basicValue[candidateRow];
                    double frac = value - (int)(value + bestBound);
                    double distance = Math.Min(frac, 1.0 - frac);
                    if (distance > bestBound)
                    {
                        if (auxFlagA)
                        {
                            double range = Math.Min(thresholds[lastEntering] - basicValues[lastEntering], 20.0);
                            double limit = Math.Min(limitValues[lastEntering], 20.0);
                            if (range < 1.0 + bestBound)
                            {
                                range = 1.0;
                            }
                            else
                            {
                                range = (range + limit) / 2.0;
                            }
                            distance /= range;
                        }
                        if (distance > 0.0)
                        {
                            fraction = frac;
                            enteringColumn = candidateRow;
                        }
                    }
                }
                if (enteringColumn != 0)
                {
                    int steps = stepCount;
                    BuildPivotColumn(FindStep(enteringVars, basisIndex[enteringColumn], steps), steps, stride, enteringCols);
                    if (Differs(pivotColumn[1], basicValue[enteringColumn], pivotColumn[1]))
                    {
                        mismatchCount++;
                    }
                    double downRatio = PositiveInfinity;
                    double upRatio = PositiveInfinity;
                    double threshold = fraction - 1.0;
                    for (rowCounter = 2; rowCounter <= colLimitPlusOne; rowCounter++)
                    {
                        int variable = columnIndex[rowCounter];
                        if (limitValues[variable] > basisThreshold)
                        {
                            double coefficient = pivotColumn[rowCounter];
                            int state = Math.Abs(rowState[variable]);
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
                                        double ratio = -Math.Abs(columnBuffer[rowCounter]) / coefficient;
                                        if (ratio < downRatio)
                                        {
                                            downRatio = ratio;
                                        }
                                    }
                                    else if (lastColumnIndex >= 1 && coefficient < -dualTolerance)
                                    {
                                        largestSkippedC = Math.Max(Math.Abs(coefficient), largestSkippedC);
                                        innerLoopCounter++;
                                    }
                                }
                                else
                                {
                                    coefficient = 1.0 + coefficient;
                                    double ratio = Math.Abs(columnBuffer[rowCounter]) / coefficient;
                                    if (ratio < upRatio)
                                    {
                                        upRatio = ratio;
                                    }
                                }
                            }
                            else if (coefficient < -negativeTolerance)
                            {
                                double ratio = -Math.Abs(columnBuffer[rowCounter]) / coefficient;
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
                                double ratio = Math.Abs(columnBuffer[rowCounter]) / coefficient;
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
            if (objectiveValue > ObjectiveThreshold)
            {
                objectiveValue = PositiveInfinity;
            }
            else
            {
                costShift = 0.0;
                act = 0.0;
                if (basicCount == 0 && checkObjective)
                {
                    for (int row = 2; row <= rowLimitPlusOne; row++)
                    {
                        double value = basicValue[row];
                        if (value < 0.0)
                        {
                            costShift -= value;
                        }
                        else
                        {
                            int variable = basisIndex[row];
                            double slack = UpperLimitOf(variable) - value;
                            if (slack < 0.0)
                            {
                                costShift -= slack;
                            }
                            else if (Math.Abs(rowState[variable]) == 2)
                            {
                                double frac = value - (int)(value + bestBound);
                                if (frac > bestBound)
                                {
                                    act += Math.Min(frac, 1.0 - frac);
                                }
                            }
                        }
                    }
                }
            }
            for (int back = stepCount - 1; back >= 1; back--)
            {
                int leaving = leavingVars[back];
                int restoredCol = -artificialIndex[leaving];
                int entering = enteringVars[back];
                int restoredRow = artificialIndex[entering];
                enteringColumn = leavingRows[back];
                leavingRow2 = enteringCols[back];
                if (enteringColumn != restoredRow || leavingRow2 != restoredCol)
                {
                    mismatchCount++;
                }
                basisIndex[restoredRow] = leaving;
                columnIndex[restoredCol] = entering;
                artificialIndex[leaving] = restoredRow;
                artificialIndex[entering] = -restoredCol;
                rowState[leaving] = savedStates[back];
            }
            if (trackBasis)
            {
                for (int row = 2; row <= rowLimitPlusOne; row++)
                {
                    if (basisIndex[row] != savedRowVars[row])
                    {
                        mismatchCount++;
                    }
                }
                for (rowCounter = 2; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    if (columnIndex[rowCounter] != savedColVars[rowCounter])
                    {
                        mismatchCount++;
                    }
                }
            }
            if (mismatchCount > 0)
            {
                reducedCosts[stride + 1] = 0.0;
                for (int back = 1; back <= stepCount - 1; back++)
                {
                    enteringColumn = leavingRows[back];
                    leavingRow2 = enteringCols[back];
                    if (flipped[back])
                    {
                        int variable = basisIndex[enteringColumn];
                        offset = enteringColumn * stride;
                        for (rowCounter = 2; rowCounter <= colLimitPlusOne; rowCounter++)
                        {
                            reducedCosts[offset + rowCounter] = -reducedCosts[offset + rowCounter];
                        }
                        reducedCosts[offset + 1] = limitValues[variable] - reducedCosts[offset + 1];
                    }
                }
            }
        }

        private void BuildPivotColumn(int cachedStep, int stepLimit, int stride, int[] enteringCols)
        {
            int offset;
            if (cachedStep == 0)
            {
                offset = enteringColumn * stride;
                for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    pivotColumn[rowCounter] = reducedCosts[offset + rowCounter];
                }
            }
            else
            {
                offset = (cachedStep - 1) * stride;
                for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
                {
                    pivotColumn[rowCounter] = basisInverse[offset + rowCounter];
                }
            }
            for (int inner = cachedStep + 1; inner <= stepLimit - 1; inner++)
            {
                offset = (inner - 1) * stride;
                int col = enteringCols[inner];
                double factor = -pivotColumn[col];
                if (Math.Abs(factor) > tolSlack)
                {
                    for (rowCounter = 1; rowCounter <= colLimitPlusOne; rowCounter++)
                    {
                        pivotColumn[rowCounter] = pivotColumn[rowCounter] + factor * basisInverse[offset + rowCounter];
                    }
                    pivotColumn[col] = factor * basisInverse[offset + col];
                }
            }
        }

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

        private double UpperLimitOf(int variable)
        {
            if (limitValues[variable] < basisThreshold)
            {
                return 0.0;
            }
            return limitValues[variable];
        }

        private bool Differs(double first, double second, double scaleBase)
        {
            double difference = (first - second) / Math.Max(1.0, Math.Abs(scaleBase));
            return Math.Abs(difference) > tolSlack;
        }
    }
}
