/*
 * Runs a depth-first branch-and-bound search for integer solutions on a dense simplex tableau held
 * in the class's shared fields, treating a larger objective as better. Each pass of the main loop
 * first gets an LP optimum for the current bounds, either from a reset basis, by post-optimizing,
 * or after reoptimization. It then does one of four things: records a new incumbent, fixes or
 * tightens integer variables whose penalties exceed the allowed degradation, branches on a scored
 * fractional variable, or pops the branch stack and opens the sibling side. Branching changes
 * currentLowerBounds and currentRanges, so every push saves the pre-change bounds for its depth
 * before moving them, and backtracking restores from those snapshots. The first feasible LP
 * tableau is copied into the firstOptimal arrays, and its objective sets the initial bound and the
 * objective scale used when node bounds are exported.
 */
using System;

namespace Optimization
{
	internal partial class SimplexSolver
	{
		/// <summary>
		/// As used here, cell (row r, column c) is tableauCells[r*stride+c]. Row 1 is the objective
		/// row: its column 1 holds the LP objective and columns 2..colLimitPlusOne hold reduced
		/// costs. Rows 2..rowLimitPlusOne are basis rows, each with its value in column 1.
		/// variablePositions gives a variable's basis row when positive, its negated column when
		/// nonbasic, and 0 when the column was removed. Basic values are checked against
		/// 0..currentRanges, so they are measured from the variable's lower end.
		/// </summary>
		private void SolveMip()
		{
			// Set only when backtracking empties the branch stack; it turns the exit from the
			// inner pop loop into an exit from the main loop.
			bool backtrackDone=false;
			// Scratch counters. Several of them (iter, temp, pos, rowIdx) are reused for unrelated
			// purposes in different blocks, so a value only holds inside the block that set it.
			int nearZeroCount=0,degeneracyLimit=0,lateSearch=0,lateThreshold=0,pivotLimit=0,
				maxLoops=0,loopState=0,pass=0,innerPass=0,tightenFirst=0,branchCount=0,
				postOptCount=0,varIdx=0,temp=0,iter=0,intPart=0,swapVar=0,lastReoptPivot=0,
				direction=0,pos=0,canImprove=0,chunkSize=0,chunkStart=0,candidateLimit=0,
				rowIdx=0,weightPos=0,insertPos=0,count=0,chunkEnd=0,valueEnd=0,entry=0,
				basisRow=0,candidates=0,rescuePivot=0,chosenVar=0,upFixed=0,tallyIdx=0,
				tableStart=0,skippedCount=0,candidate=0,rounded=0,lpCount=0,prevPivot=0,
				pivotDelta=0,maxDepth=0,candidateCount=0,downSteps=0,upSteps=0,overflowCount=0,
				objectiveCell=0,overflowLimit=0,checkPivot=0,tightRows=0,rankedCount=0,
				strongLimit=0,backtrackCount=0,mismatchCount=0,downLimit=0,rowBase=0,
				positiveCount=0,negativeCount=0,stride=0,rowOffset=0,colOffset=0,
				fractionalSeen=0,pseudoCostRounds=0,tableRounds=0,reductionPasses=0,
				reducedRows=0,fixedIntegers=0,reoptEnabled=0,droppedColumns=0,fixedInPass=0,
				switchPivot=0,integralCount=0,integralLimit=0;
			// Chooses how bounds are undone on backtrack. With 1, the lower bound and range saved
			// in branchSavedLowerBounds and branchSavedRanges are restored; with 0, the signed
			// shift kept in branchBoundShifts is reversed.
			int restoreMode=0;
			// 1-based tables for exporting the branch stack in chunks of nine; each chunk writes
			// slots starting at 1.
			int[] tableBounds = new int[17];
			int[] tableVars = new int[17];
			// 1-based work arrays for slots 1..20, cleared below and passed to ProbeDualSteps when
			// penalties are probed.
			int[] leavingVariables = new int[21];
			int[] enteringVariables = new int[21];
			int[] probeC = new int[21];
			bool primalFeasible=false,found=false,placed=false,stopBranch=false,branched=false,finished=false;
			// Holds up to integralLimit (64) indices of basic integer variables found integral at
			// the current node; it is 1-based, hence 65 slots.
			int[] integralVars = new int[65];
			double check=0.0,value=0.0,boundMax=0.0,ratio=0.0,range=0.0,firstObjective=0.0,
				scaledGap=0.0,bestTally=0.0,upperBound=0.0,nodeBound=0.0,gapScale=0.0,step=0.0,
				factor=0.0,pivotInterval=0.0,savedGap=0.0,downFraction=0.0,fraction=0.0,
				degradation=0.0,downRatio=0.0,upRatio=0.0,downPenalty=0.0,upPenalty=0.0,
				maxPenalty=0.0,downBound=0.0,upShift=0.0,bestDown=0.0,bestUp=0.0,spread=0.0,
				bestScore=0.0,infeasibility=0.0,minRanked=0.0,offset=0.0,upCost=0.0,downCost=0.0,
				deviation=0.0,smallerPenalty=0.0,largerPenalty=0.0,tieBreak=0.0,downEstimate=0.0,
				upEstimate=0.0,bestEstimate=0.0,shift=0.0,objectiveScale=0.0,savedValue=0.0,
				fractionCutoff=0.0,costDamping=0.0,downPivot=0.0,upPivot=0.0;
			// Scores of the ranked fractional candidates in descending order, 1-based. Slot 0 is
			// set to +infinity, so the insertion loop always stops at index 0 at the latest.
			double[] rankScores = new double[34];
			// degeneracyLimit bounds how many near-zero reduced costs the dual-feasibility test
			// tolerates before the dual simplex is refused.
			branchingCount=0; branchingCountAtLastSolution=0; degeneracyLimit=riskLimit; varIdx=1;
			for(;varIdx<=tableauStride;varIdx++){rowPrices[varIdx]=0.0;}
			if (traceAll)
			{
				Console.WriteLine();
				Console.WriteLine( " %%%% LAUNCH NEWIPSUB %%%% ");
			}
			lateSearch=0;
			// lateThreshold is the pivot count beyond which lateSearch is set: ten below
			// lowerIndex when lowerIndex is positive, otherwise pivotCountLimit.
			if (lowerIndex>0){lateThreshold=lowerIndex-10;}else{lateThreshold=pivotCountLimit;}
			pivotLimit=pivotCountLimit;
			// costDamping starts at 0 because the pseudo-cost pass computes it only while it is
			// below halfUnit.
			restoreMode=1; costDamping=0.0;
			pivotRowSave=1;
			if (solveMode==0 && useAuxColumns==1){pivotRowSave=0;}
			integralLimit=64;
			costScale=negativeTolerance;
			// Highest index used in overflowCandidates; once it is reached, further overflow
			// entries overwrite that last slot.
			overflowLimit=iterationCap-tieCount;
			rankScores[0]=PositiveInfinity;
			basisIndex[1]=0;
			stride=tableauStride;
			// Row 1, column 1: the cell that holds the current LP objective.
			objectiveCell=stride+1;
			// With no incumbent yet, incumbentObjective is −infinity and the cutoff sits at
			// −ObjectiveThreshold. No relaxation is pruned for its objective until a solution
			// raises the cutoff.
			incumbentObjective=-PositiveInfinity;
			objectiveCutoff=-ObjectiveThreshold;
			tightenFirst=0;
			gapScale=-pivotScale;
			pendingCount=0;
			stepTargetIndex=0;
			// Clears the snapshot slot at branchStackCapacity, the depth at which pushing stops.
			branchSavedRanges[branchStackCapacity]=0;
			branchSavedLowerBounds[branchStackCapacity]=0;
			objectiveSlack=0;
			lastPivotIndex=pivotCount;
			varIdx=1;
			for(;varIdx<=structuralCount;varIdx++){orderPriority[varIdx]=0;}
			rescuePivot=0;
			reoptEnabled=useAuxColumns;
			switchPivot=limitPivot+1;
			// First pivot count at which the optimality gap may be loosened. The gap step divides
			// pivotCount by pivotInterval, which starts equal to this value.
			if (hasUpperBounds==1){checkPivot=6000;}else{checkPivot=200000;}
			pivotInterval=checkPivot;
			// Configured gap, restored whenever a new integer solution resets the loosened gap.
			savedGap=optimalityGap;
			ratioValue=0.0;
			swapCount=0;
			shiftCount=0;
			loopCounter=0;
			unusedResetValue=0.0;
			markCount=0;
			scaleFactor=1.0;
			noProgressCount=0;
			zeroPivotCount=0;
			recoveryCount=0;
			largestSkippedA=0.0;
			basisSwapCount=0;
			largestSkippedB=0.0;
			innerLoopCounter=0;
			largestSkippedC=0.0;
			largestSkippedD=0.0;
			sweepCount=0;
			reductionPasses=0;reducedRows=0;fixedIntegers=0;droppedColumns=0;fixedInPass=0;
			// Round counters compared with bestColumn (pseudo-cost pass) and bestRow (node table
			// export); both start at 1.
			pseudoCostRounds=1;tableRounds=1;lpCount=0;
			iter=1;
			for(;iter<=20;iter++){enteringVariables[iter]=0;probeC[iter]=0;leavingVariables[iter]=0;}
			mismatchCount=0;
			// Empty branch stack, no node LP solved yet and no incumbent. upperBound stays
			// +infinity until the first LP sets it.
			branchDepth=0;tableStart=1;maxDepth=0;relaxationCount=0;integerSolutionCount=0;isFixedRun=false;pivotCount=0;prevPivot=0;
			backtrackCount=0;branchCount=0;upperBound=PositiveInfinity;columnTally=0;selectedRow=0;selectedColumn=0;
			// Loads the model. The clearing of leavingRow and enteringRow follows it and covers
			// slots 1..totalVariableCount+1.
			InitializeFromModel();
			varIdx=1;
			for(;varIdx<=totalVariableCount+1;varIdx++){leavingRow[varIdx]=0;enteringRow[varIdx]=0;}
			// Requests that the first optimized tableau be copied into the firstOptimal arrays at
			// the end of the first pass.
			storeFirstOptimalTableau=true; useAuxPath=true;
			// On the dual path, phase is set to 2 before the search starts; the report and trace
			// lines here only print.
			if (useDualPath)
			{
				phase=2;
				if (verbose)
				{
					PrintWrapUpReport();
				}
				if (traceAll)
				{
					Console.WriteLine( "WRAPUP CALLED INSIDE NEWIPSUB");
					Console.WriteLine();
				}
				isRestarted=false;
			}
			// Stops at once when pivotCount lies in the window lowerIndex..stopRow and replayIndex
			// is 0.
			if (pivotCount>=lowerIndex && pivotCount<=stopRow && replayIndex==0)
			{
				return;
			}
			// These settings replace pivotStep, riskThreshold and currentLoopSetting from the
			// second pass on. The next line keeps the incoming values in rowSweep, auxSweep and
			// firstLoopSetting.
			colSweep=200; auxLimit=40;
			laterLoopSetting=0.5;
			rowSweep=pivotStep; auxSweep=riskThreshold;firstLoopSetting=currentLoopSetting;
			if (mainLoopCount<=auxRiskIndex){riskFlag=1;}
			// loopState 1 solves the LP from a reset basis, 2 post-optimizes with the dual
			// simplex, and 3 reoptimizes first and then post-optimizes in the same pass.
			loopState=1; maxLoops=2000000000;pivotCountAtFirstRelaxation=pivotCount; mainLoopCount=1;
			// Each pass handles one node: solve it, evaluate it, then branch, fix or backtrack.
			while(mainLoopCount<=maxLoops)
			{
				// Hard stop once the pass count exceeds mainLoopLimit.
				if (mainLoopCount>mainLoopLimit)
				{
					return;
				}
				backtrackDone=false;
				// Loosens the gap once an incumbent exists and pivotCount passes checkPivot. The
				// gap grows by 2% of the incumbent's magnitude per pivotInterval, at least 0.005
				// per interval. Example: pivotCount 12000, pivotInterval 6000 and incumbent 500
				// give ratio 2 and value 2·0.02·500 = 20, so the gap grows by 20 and checkPivot
				// moves 6000 further.
				if (pivotCount>checkPivot && integerSolutionCount>0)
				{
					ratio=pivotCount/pivotInterval;
					value=ratio*0.02*Math.Abs(incumbentObjective);
					value=Math.Max(value,0.005*ratio);
					optimalityGap+=value;
					// With useGapFloor, the gap never falls below gapFloorBase − gapFloorReduction
					// for an integral objective, or below half of gapFloorBase otherwise.
					if (useGapFloor)
					{
						if (integralObjective==1)
						{
							optimalityGap=Math.Max(gapFloorBase-gapFloorReduction,optimalityGap);
						}
						else
						{
							optimalityGap=Math.Max(gapFloorBase/2.0,optimalityGap);
						}
					}
					if (traceGap || (verbose && useGapFloor))
					{
						Console.WriteLine();
						Console.Write(" *** WITHIN NEWIPSUB: X0GAP= "+optimalityGap);
						Console.Write(  "   IPURE = "+integralObjective);
						Console.WriteLine( "   IPIV = "+pivotCount);
						Console.WriteLine( "   CHECKPIV = "+checkPivot);
					}
					// The cutoff becomes incumbent plus gap. For an integral objective it is
					// rounded away from zero: 37.2 gives 38 and −37.2 gives −38.
					requiredObjective=incumbentObjective+optimalityGap;
					if (integralObjective==1)
					{
						iter=(int)(Math.Abs(requiredObjective)+0.99999);
						if (requiredObjective<0.0){iter=-iter;} requiredObjective=iter;
					}
					objectiveCutoff=requiredObjective;
					checkPivot+=6000;
				}
				riskFlag=0;
				// From the second pass on, the later sweep and loop settings are in force for
				// every solver call.
				if (mainLoopCount>1)
				{
					pivotStep=colSweep;
					riskThreshold=auxLimit;
					currentLoopSetting=laterLoopSetting;
				}
				// Per-pass outcome flags. branched means the node changed bounds and needs another
				// LP solve; finished ends the search.
				finished=false; branched=false; stopBranch=false; placed=false; found=false;
				// Reoptimization is only allowed while reoptEnabled is 1; otherwise the pass
				// restarts from a reset basis.
				if (loopState==3 && reoptEnabled==0)
				{
					loopState=1;
				}
				// After PrepareReoptimization, loopState is set to 2, so the post-optimization
				// branch below runs in this same pass.
				if (loopState==3)
				{
					if (traceSteps)
					{
						Console.WriteLine();
						Console.Write(" TRACE (3a) START LP_REOPT: NFEAS = "+phase);
						Console.WriteLine( "   IPIV = "+pivotCount);
					}
					PrepareReoptimization();
					if (traceSteps)
					{
						Console.WriteLine();
						Console.Write(" TRACE (3b) END LP_REOPT: NFEAS = "+phase);
						Console.WriteLine( "   IPIV = "+pivotCount);
					}
					columnTally=0; selectedRow=0;
					// lastReoptPivot marks where reoptimization last happened. The branching code
					// compares pivotCount with it plus limitIndex to choose the next loopState.
					postOptCount=0;lastReoptPivot=pivotCount;lastPivotIndex=pivotCount;loopState=2;
				}
				if (loopState==1)
				{
					if (mainLoopCount>1)
					{
						// Both branches call ResetToFirstOptimalBasis; only the trace text
						// differs.
						if (hasUpperBounds==0 && targetCount==0)
						{
							if (traceSteps)
							{
								Console.WriteLine();
								Console.WriteLine(
									" TRACE (5a) FOR LOOPSTATE = 1 & LOOP > 1, CALL RESET");
								Console.WriteLine();
							}
							ResetToFirstOptimalBasis();
						}
						else
						{
							if (traceSteps)
							{
								Console.WriteLine();
								Console.WriteLine(
									" TRACE (5b) FOR LOOPSTATE = 1 & LOOP > 1, CALL NEWREMAP");
								Console.WriteLine();
							}
							ResetToFirstOptimalBasis();
						}
					}
					columnTally=0; selectedRow=0;
					// Dual-feasibility test on row 1. The dual simplex is used only if no reduced
					// cost is below −feasTolerance and at most degeneracyLimit reduced costs are
					// within feasTolerance of zero. The test is skipped when dualSteps is already
					// 1 and degeneracyLimit is at least 100. Example: degeneracyLimit 3 with four
					// near-zero costs gives dualSteps 0.
					if (dualSteps!=1 || degeneracyLimit<100)
					{
						dualSteps=1;
						nearZeroCount=0;
						columnCounter=2;
						while (columnCounter <= colLimitPlusOne)
						{
							value=tableauCells[stride+columnCounter];
							if (Math.Abs(value)<feasTolerance){nearZeroCount++;}
							if (value< -feasTolerance){dualSteps=0;break;}
							columnCounter++;
						}
						if (nearZeroCount>degeneracyLimit){dualSteps=0;}
					}
					if (dualSteps==1)
					{
						if (traceSteps || traceRisk)
						{
							Console.WriteLine();
							Console.Write("MIP - FROM SCRATCH - START DUALA: NFEAS = "+phase);
							Console.WriteLine( "   IPIV = "+pivotCount);
						}
						RunDualSimplex();
						if (traceSteps || traceRisk)
						{
							Console.Write("MIP - FROM SCRATCH - END DUALA: NFEAS = "+phase);
							Console.WriteLine( "   IPIV = "+pivotCount);
						}
						// When the solve leaves riskFlag at 1 during the early passes (up to
						// auxRiskIndex), the tableau is rebuilt and riskFlag becomes 2. The
						// post-optimization count and pivot marks then restart from the current
						// pivot. The same pattern follows every solver call below.
						if (riskFlag==1 && mainLoopCount<=auxRiskIndex)
						{
							if (traceSteps || traceRisk)
							{
								Console.WriteLine( " *** CALL (5ab) NEWINVERT2 ***");
							}
							RebuildTableau(); riskFlag=2; postOptCount=0; lastReoptPivot=pivotCount; lastPivotIndex=pivotCount;
						}
					}
					else
					{
						// Primal-feasibility test: each basic value in column 1 of rows
						// 2..rowLimitPlusOne must lie within
						// −boundTolerance..currentRanges+boundTolerance of its basic variable. The
						// first violation stops the scan.
						rowOffset=stride;
						primalFeasible=true;
						iter=2;
						for(;iter<=rowLimitPlusOne;iter++)
						{
							rowOffset+=stride;
							value=tableauCells[rowOffset+1];
							temp=basisIndex[iter];
							if (value < -boundTolerance || value>(currentRanges[temp]+boundTolerance))
							{
								primalFeasible=false;
								break;
							}
						}
						// Primal feasible but not dual feasible: the primal simplex alone finishes
						// the LP.
						if (primalFeasible)
						{
							if (traceSteps || traceRisk)
							{
								Console.WriteLine();
								Console.WriteLine( " TRACE (6) solve by Primal0C");
								Console.WriteLine();
							}
							RunPrimalSimplex();
							if (riskFlag==1 && mainLoopCount<=auxRiskIndex)
							{
								if (traceSteps || traceRisk)
								{
									Console.WriteLine(" *** Trace (7) NEWINVERT2 ***");
								}
								RebuildTableau(); riskFlag=2; postOptCount=0; lastReoptPivot=pivotCount; lastPivotIndex=pivotCount;
							}
						}
						else
						{
							if (traceSteps || traceRisk)
							{
								Console.WriteLine();
								Console.WriteLine( " TRACE (7a) solve by DualB");
								Console.WriteLine();
							}
							// Neither feasible: the clipped-cost dual runs first. The primal
							// simplex follows only when phase is not 0 afterwards and no rebuild
							// happened.
							selectedRow=0;
							RunDualSimplexOnClippedCosts();
							if (riskFlag==1 && mainLoopCount<=auxRiskIndex)
							{
								if (traceSteps || traceRisk)
								{
									Console.WriteLine( " *** Trace (7ab) NEWINVERT2 ***");
								}
								RebuildTableau(); riskFlag=2; postOptCount=0; lastReoptPivot=pivotCount; lastPivotIndex=pivotCount;
							}
							if (phase!=0 && riskFlag!=2)
							{
								if (traceSteps || traceRisk)
								{
									Console.WriteLine();
									Console.WriteLine( " TRACE (7b) solve by Primal0C");
									Console.WriteLine();
								}
								RunPrimalSimplex();
								if (riskFlag==1 && mainLoopCount<=auxRiskIndex)
								{
									if (traceSteps || traceRisk)
									{
										Console.WriteLine( " *** Trace (7bb) NEWINVERT2 ***");
									}
									RebuildTableau(); riskFlag=2; postOptCount=0; lastReoptPivot=pivotCount; lastPivotIndex=pivotCount;
								}
							}
						}
					}
					// A rebuild is also forced in the early passes when objectiveSlack exceeds
					// riskThreshold, even without riskFlag.
					if (riskFlag==0 && objectiveSlack>riskThreshold && mainLoopCount<=auxRiskIndex)
					{
						if (traceSteps || traceRisk)
						{
							Console.WriteLine( " *** Trace (5-7) NEWINVERT2 ***");
						}
						RebuildTableau();
					}
					riskFlag=0;columnTally=0;
				}
				else if (loopState==2)
				{
					pivotDelta=pivotCount;
					// The basis row of the variable last branched on (columnTally) is handed to
					// the post-optimizing dual simplex through selectedRow.
					selectedRow=columnTally;
					if (traceSteps)
					{
						Console.WriteLine();
						Console.WriteLine( "           LOOPSTATE = 2 - TRACE (8)");
						Console.Write("MIP - POST-OPT - START DUALA: NFEAS = "+phase);
						Console.WriteLine( "   IPIV = "+pivotCount);
					}
					RunDualSimplex();
					if (traceSteps)
					{
						Console.Write("MIP - POST-OPT - END DUALA:  NFEAS = "+phase);
						Console.WriteLine( "   IPIV = "+pivotCount);
					}
					columnTally=0; selectedRow=0;selectedColumn=0;
					if (riskFlag==1)
					{
						if (traceSteps)
						{
							Console.WriteLine( " TRACE (9) - POST-OPTIMIZE - CALL NEWINVERT2 ***");
						}
						RebuildTableau(); riskFlag=2; postOptCount=0; lastReoptPivot=pivotCount; lastPivotIndex=pivotCount;
					}
				}
				// Only the first solved LP is stored; if it is infeasible (phase 0), the search
				// ends here.
				if (storeFirstOptimalTableau)
				{
					if (phase==0)
					{
						if (traceSteps)
						{
							Console.WriteLine();
							Console.WriteLine(
								" TRACE (10) DON'T STORE OPTIMIZED INITIAL TABLEAU IN A2 BECAUSES INFEAS");
							Console.WriteLine();
						}
						return;
					}
					if (traceSteps)
					{
						Console.WriteLine();
						Console.WriteLine( " TRACE (11) STORE CURRENT OPTIMIZED LP TABLEAU IN A2 MATRIX");
						Console.WriteLine();
					}
					// Copies rows 1..rowLimitPlusOne and columns 1..colLimitPlusOne, plus the
					// basis, nonbasic column indices and variable states, keeping the first LP
					// optimum for later passes.
					storeFirstOptimalTableau=false; printLimit=colLimitPlusOne; rowOffset=0;
					iter=1;
					for(;iter<=rowLimitPlusOne;iter++)
					{
						rowOffset+=stride;
						firstOptimalBasisRows[iter]=basisIndex[iter];
						varIdx=1;
						for(;varIdx<=colLimitPlusOne;varIdx++)
						{
							firstOptimalTableau[rowOffset+varIdx]=tableauCells[rowOffset+varIdx];
						}
					}
					varIdx=2;
					for(;varIdx<=colLimitPlusOne;varIdx++)
					{
						firstOptimalBasisColumns[varIdx]=columnIndex[varIdx];
					}
					varIdx=1;
					for(;varIdx<=totalVariableCount;varIdx++)
					{
						firstOptimalStates[varIdx]=variableStates[varIdx];
					}
					// Outside the lowerIndex..stopRow window, the search ends after the first LP
					// when lastColumnIndex is below 3 and pivotCount has reached replayIndex.
					if (pivotCount<lowerIndex || pivotCount>stopRow)
					{
						if (lastColumnIndex<3 && pivotCount>=replayIndex)
						{
							return;
						}
					}
				}
				riskFlag=0;
				// pivotLimit (pivotCountLimit) ends the search without the final bound bookkeeping
				// after the loop.
				if (pivotCount>=pivotLimit)
				{
					return;
				}
				// Node evaluation runs only while phase is below 20.
				if (phase<20)
				{
					relaxationObjective=tableauCells[objectiveCell];
					// pivotDelta is the number of pivots spent on this node's LP.
					pivotDelta=pivotCount-prevPivot;
					if (relaxationCount==0)
					{
						pivotCountAtFirstRelaxation=pivotCount;
						if (traceSteps)
						{
							Console.WriteLine();
							Console.WriteLine( " TRACE (15) NUMLP = 0");
							Console.WriteLine();
						}
						// switchPivot is set to the first LP's pivot count plus limitPivot; later
						// nodes compare their own pivot count against it.
						switchPivot=pivotCount+limitPivot;
					}
					else if (pivotDelta>switchPivot && postOptCount==0 && useAuxColumns==1)
					{
						// When a node LP takes more than switchPivot pivots with no
						// post-optimization pending and aux columns in use, reoptimization is
						// switched on or off.
						reoptEnabled=1-reoptEnabled;
						if (phase==20 || phase==30)
						{
							limitPivot=pivotCount-1;
						}
					}
					// checkPivot steps forward by 5000 below 10000 pivots and by 20000 after that,
					// which also moves the gap-loosening point at the top of the loop.
					if (lastColumnIndex>=1 && pivotCount>=checkPivot)
					{
						if (pivotCount<10000){checkPivot+=5000;}else{checkPivot+=20000;}
						pivotDelta=pivotCount-prevPivot;
						iter=0;
						temp=shiftCount+swapCount+zeroPivotCount+loopCounter;
						if (temp>=1){iter=1;}
						if (auxStepIndex>=1)
						{
							temp=recoveryCount+basisSwapCount+innerLoopCounter+sweepCount;
							if (temp>=1){iter=1;}
						}
					}
					// lpCount counts node LPs; exceeding auxPointer raises boundCount to 5.
					// boundCount gates optional work throughout: at most 1 for the pseudo-cost
					// pass, 2 for objective scaling and the node table, 3 for rowPrices, 4 for
					// lateSearch, 6 for the tolRatio sum. A value of 7 or more ends the method
					// right after the loop.
					lpCount+=1; auxPointer=Math.Max(auxPointer,1);
					if (lpCount>auxPointer){boundCount=Math.Max(boundCount,5);}
					if (tableRounds>bestRow && pseudoCostRounds>bestColumn){boundCount=Math.Max(5,boundCount);}
					if (pseudoCostRounds>bestColumn && bestColumn>0){boundCount=Math.Max(boundCount,2);}
					if (boundCount<=4)
					{
						if (pseudoCostRounds<=bestColumn || bestColumn==0)
						{
							lateSearch=0;
							if (pivotCount>lateThreshold)
							{
								lateSearch=1;
							}
						}
					}
					prevPivot=pivotCount;
					// The first LP sets firstObjective, the objective scale and the initial
					// upperBound.
					if (relaxationCount==0)
					{
						pivotCountAtFirstRelaxation=pivotCount;
						if (traceSteps)
						{
							Console.WriteLine();
							Console.WriteLine(
								" TRACE (16): RECORD FIRST LP:  NUMLP = 0, IPIV= "+pivotCount);
							Console.WriteLine();
						}
						firstObjective=relaxationObjective;
						value=Math.Abs(firstObjective);
						// With tightenFirst 1, the cutoff is set below the first objective. For
						// 200 it is min(180, 188) = 180, for 50 it is min(45, 38) = 38, and for
						// −100 it is min(−110, −112) = −112.
						if (tightenFirst==1)
						{
							isFixedRun=true;
							if (firstObjective>=0.0)
							{
								objectiveCutoff=Math.Min(0.9*firstObjective,firstObjective-12.0);
							}
							else
							{
								objectiveCutoff=Math.Min(1.1*firstObjective,firstObjective-12.0);
							}
						}
						// objectiveScale is a power of ten that brings
						// |firstObjective|/objectiveDivisor into about 50..5000. It tries up to
						// four steps and takes one more step if none fits. Example: ratio 120000
						// gives 12000 at 0.1 and 1200 at 0.01, so the scale is 0.01; ratio 0.3
						// gives 3, 30, 300, so the scale is 1000. Ratios at or below 0.001 keep
						// scale 1.
						objectiveScale=1.0;
						ratio=value/objectiveDivisor;
						if (boundCount<=2)
						{
							found=false;
							factor=1.0;
							if (ratio>5000.0)
							{
								iter=1;
								for(;iter<=4;iter++)
								{
									factor/=10.0;
									if (ratio*factor<5000.0)
									{
										objectiveScale=factor;
										found=true;
										break;
									}
								}
								if (!found){objectiveScale=factor/10.0;}
							}
							else if (ratio<50.0 && ratio>0.001)
							{
								iter=1;
								for(;iter<=4;iter++)
								{
									factor*=10.0;
									if (ratio*factor>50.0)
									{
										objectiveScale=factor;
										found=true;
										break;
									}
								}
								if (!found){objectiveScale=factor*10.0;}
							}
						}
						// Dividing by objectiveDivisor lets the scale apply to raw objective
						// values when node bounds are exported.
						objectiveScale/=objectiveDivisor;
						// upperBound starts at the first LP objective. For an integral objective
						// it is rounded down with integerTolerance: 12.7 gives 12 and −12.7 gives
						// −13.
						if (integralObjective==0)
						{
							upperBound=firstObjective;
						}
						else
						{
							intPart=(int)(Math.Abs(firstObjective)+integerTolerance);
							if (firstObjective<0.0)
							{
								intPart = -intPart;
								value = intPart;
								if (Math.Abs(firstObjective - value) > integerTolerance){intPart--;}
							}
							upperBound=intPart;
						}
						if (traceGap)
						{
							Console.WriteLine();
							Console.Write(" *** WITHIN NEWIPSUB: X0XUP= "+upperBound);
							Console.Write(  "   IPURE = "+integralObjective);
							Console.WriteLine( "   IPIV = "+pivotCount);
						}
						// An infeasible first LP ends the search.
						if (phase==0)
						{
							if (traceSteps)
							{
								Console.WriteLine();
								Console.WriteLine( " %%%% NFEAS = 0 - end NEWIPSUB - 1st LP not feasible %%%% ");
							}
							return;
						}
						// phase 1 after the first LP leaves the main loop; phase becomes 2 only
						// when integerSolutionFound is already set.
						if (phase==1)
						{
							if (traceSteps)
							{
								Console.WriteLine();
								Console.WriteLine(" TRACE (19) BRANCH NFEAS == 1, BREAK TO JUMP OUT OF MAIN LOOP");
								Console.WriteLine();
							}
							if (!integerSolutionFound){break;}
							phase=2;
							break;
						}
						// limitIndex is kept at least one third above the first LP's pivot count,
						// using integer division: 90 pivots give 120.
						limitIndex=Math.Max(limitIndex,pivotDelta+pivotDelta/3);
						// tolRatio sums over structural variables with state at most 100. Each
						// value is taken as stored, snapped to 0 or to its range within
						// boundTolerance, and flipped to range minus value for negative states.
						if (boundCount<=6)
						{
							tolRatio=0.0;
							varIdx=1;
							for(;varIdx<=structuralCount;varIdx++)
							{
								if (variableStates[varIdx]<=100)
								{
									basisRow=variablePositions[varIdx];
									value=0.0;
									if (basisRow>0)
									{
										value=tableauCells[basisRow*stride+1];
										if (Math.Abs(value)<boundTolerance){value=0.0;}
										if (Math.Abs(value-currentRanges[varIdx])<boundTolerance){value=currentRanges[varIdx];}
									}
									if (variableStates[varIdx]<0){value=currentRanges[varIdx]-value;}
									tolRatio+=value;
								}
							}
						}
					}
					// Tracing stops once more than 50 pivots have passed since the first
					// relaxation.
					if (relaxationCount>0 && pivotCount-pivotCountAtFirstRelaxation>50)
					{
						traceSteps=false; traceRisk=false;
					}
					relaxationCount+=1;
					// A node is pruned when its relaxation is below the cutoff or its LP is
					// infeasible (phase 0). A pruned bound still raises upperBound, so the final
					// bound covers it.
					if (relaxationObjective<objectiveCutoff || phase==0)
					{
						if (traceSteps)
						{
							Console.WriteLine();
							Console.WriteLine(
								" TRACE (21) NO IMPROVED SOL POSSIBLE SET IFEAS=0 TO BACKTRACK");
							Console.WriteLine();
						}
						canImprove=0;
						if (relaxationObjective<objectiveCutoff)
						{
							upperBound=Math.Max(upperBound,relaxationObjective);
						}
					}
					else
					{
						canImprove=1;
					}
					// Past limitPivot the search stops. upperBound becomes the best of this
					// relaxation, the current upperBound and every open node bound on the stack.
					if (pivotCount>limitPivot)
					{
						bestTally=Math.Max(relaxationObjective,upperBound);
						if (branchDepth<=0)
						{
							break;
						}
						tallyIdx=1;
						for(;tallyIdx<=branchDepth;tallyIdx++)
						{
							bestTally=Math.Max(bestTally,branchNodeBounds[tallyIdx]);
						}
						upperBound=bestTally;
						break;
					}
					// Single-pass loop: continue and break inside it jump straight to the
					// branched/backtrack handling after it.
					pass=1;
					for(;pass<=1;pass++)
					{
						if (canImprove==0)
						{
							if (traceSteps)
							{
								Console.WriteLine();
								Console.WriteLine( " TRACE (21A) GO BACKTRACK FOR IFEAS == 0");
								Console.WriteLine();
							}
							continue;
						}
						rankedCount=0;
						stopBranch=false;
						// With no integer variables, rankedCount stays 0 and the node is taken as
						// an integer solution.
						if (integerCount!=0)
						{
							// No nonbasic columns remain, so the code only checks whether any
							// basic integer variable is fractional. One is enough to stop
							// branching at this node and backtrack.
							if (colLimitPlusOne<2)
							{
								pos=1;
								for(;pos<=integerCount;pos++)
								{
									varIdx=integerVariableList[pos];
									basisRow=variablePositions[varIdx];
									if (basisRow>0)
									{
										rowOffset=basisRow*stride;
										value=tableauCells[rowOffset+1];
										intPart=(int)(value+integerTolerance);
										fraction=value-intPart;
										if (fraction>integerTolerance)
										{
											stopBranch=true;
											break;
										}
									}
								}
							}
							else
							{
								fixedInPass=0;
								// Row reduction runs only when pivotCount is below −100. It
								// applies to a basic row whose variable has a range below halfUnit
								// and whose nonzero coefficients all share one sign. Such a row's
								// value is zeroed, integer columns (state ±2) touching it get a
								// +infinity reduced cost, and other touching columns are removed.
								if (pivotCount< -100)
								{
									reductionPasses+=1;
									rowOffset=stride; tightRows=0; found=false;
									temp=2;
									for(;temp<=rowLimitPlusOne;temp++)
									{
										rowOffset+=stride;
										iter=basisIndex[temp];
										if (currentRanges[iter]<halfUnit)
										{
											tightRows+=1;
											positiveCount=0; negativeCount=0;
											columnCounter=2;
											while (columnCounter <= colLimitPlusOne)
											{
												value=tableauCells[rowOffset+columnCounter];
												if (value< -negativeTolerance)
												{
													if (positiveCount>0){found=true;break;}
													negativeCount+=1;
												}
												else if (value>negativeTolerance)
												{
													if (negativeCount>0){found=true;break;}
													positiveCount+=1;
												}
												columnCounter++;
											}
											if (!found)
											{
												reducedRows+=1;
												if (iter>structuralCount)
												{
													currentRanges[iter]=PositiveInfinity;
												}
												tableauCells[rowOffset+1]=0.0;
												columnCounter=colLimitPlusOne;
												// Columns are visited from the right, so the last
												// column moved into a removed slot has already been
												// checked.
												while (columnCounter >= 2)
												{
													if (Math.Abs(tableauCells[rowOffset+columnCounter])>negativeTolerance)
													{
														varIdx=columnIndex[columnCounter];
														if (Math.Abs(variableStates[varIdx])==2)
														{
															fixedIntegers+=1;
															fixedInPass+=1;
															tableauCells[stride+columnCounter]=PositiveInfinity;
														}
														else
														{
															droppedColumns+=1;
															// Removal copies the last column into the freed one
															// in every row and records the moved variable at its
															// new column as −columnCounter. It also shrinks
															// colLimitPlusOne and gives the removed variable
															// position 0.
															if (columnCounter<colLimitPlusOne)
															{
																colOffset=0;
																rowIdx=1;
																for(;rowIdx<=rowLimitPlusOne;rowIdx++)
																{
																	colOffset+=stride;
																	tableauCells[colOffset+columnCounter]=tableauCells[colOffset+colLimitPlusOne];
																}
																swapVar=columnIndex[colLimitPlusOne];
																variablePositions[swapVar]= -columnCounter;
																columnIndex[columnCounter]=swapVar;
															}
															variablePositions[varIdx]=0;
															colLimitPlusOne-=1;
														}
													}
													else
													{
														tableauCells[rowOffset+columnCounter]=0.0;
													}
													columnCounter--;
												}
											}
										}
									}
								}
								// allowedDegradation is how far the objective can fall before
								// reaching the cutoff, capped at ObjectiveThreshold: relaxation
								// 120 and cutoff 100 allow 20.
								allowedDegradation=relaxationObjective-objectiveCutoff;
								if (allowedDegradation>ObjectiveThreshold){allowedDegradation=ObjectiveThreshold;}
								candidates=0; infeasibleCount=0; checkObjective=true; columnTally=0; bestScore=-PositiveInfinity; chosenVar=0; rankedCount=0;
								minRanked=0.0; overflowCount=0; integralCount=0; skippedCount=0; fractionalSeen=0; finished=false; stopBranch=false;
								pos=1;
								// Basic integer variables are classified by their fractional part.
								// Nonbasic ones whose reduced cost exceeds allowedDegradation are
								// fixed where they sit, since a one-unit move would pass the
								// cutoff.
								for(;pos<=integerCount;pos++)
								{
									varIdx=integerVariableList[pos];
									basisRow=variablePositions[varIdx];
									if (basisRow>0)
									{
										fractionalSeen+=1;
										rowOffset=basisRow*stride;
										value=tableauCells[rowOffset+1];
										// The fractional part comes from truncation after adding
										// integerTolerance: 3.37 gives intPart 3, fraction 0.37
										// and infeasibility min(0.37, 0.63) = 0.37.
										intPart=(int)(value+integerTolerance);
										fraction=value-intPart;
										if (fraction<integerTolerance)
										{
											if (integralCount<integralLimit){integralCount+=1;integralVars[integralCount]=varIdx;}
										}
										else
										{
											infeasibility=Math.Min(fraction,1.0-fraction);
											// Range scaling divides by 1 for variables whose
											// original range is at most 1. Otherwise it divides by
											// the mean of the original and current ranges, each
											// capped at 20: ranges 10 and 4 give 7, so 0.37
											// becomes about 0.053.
											if (scaleInfeasibilityByRange)
											{
												ratio=Math.Min(originalUpperBounds[varIdx]-originalLowerBounds[varIdx],20.0);
												range=Math.Min(currentRanges[varIdx],20.0);
												if (ratio<1.0+integerTolerance)
												{
													ratio=1.0;
												}
												else
												{
													ratio=(ratio+range)/2.0;
												}
												infeasibility/=ratio;
											}
											// The best tieCount candidates are kept in rankScores
											// and branchCandidates by insertion into descending
											// order. Once the list is full, minRanked becomes the
											// score at position tieCount, so weaker candidates go
											// straight to overflow.
											if (infeasibility>minRanked)
											{
												found=false;
												// Example with tieCount 3 and scores 0.4 and 0.3:
												// inserting 0.35 moves 0.3 to slot 3, stops at 0.4
												// and writes 0.35 into slot 2.
												if (rankedCount<tieCount)
												{
													temp=rankedCount;
													rankedCount+=1;
													insertPos=rankedCount;
													iter=temp;
													for(;iter>=0;iter--)
													{
														if (infeasibility>rankScores[iter])
														{
															rankScores[insertPos]=rankScores[iter];
															branchCandidates[insertPos]=branchCandidates[iter];
															insertPos=iter;
														}
														else
														{
															rankScores[insertPos]=infeasibility;
															branchCandidates[insertPos]=varIdx;
															if (rankedCount==tieCount){minRanked=rankScores[tieCount];}
															found=true;
															break;
														}
													}
												}
												else
												{
													// Full list: the current last candidate goes to
													// overflowCandidates before the insertion shifts
													// over it. The scan starts from temp, which still
													// holds rankedCount − 1 from the insertion that
													// filled the list.
													placed=false;
													overflowCount=Math.Min(overflowCount+1,overflowLimit);
													skippedCount+=1;
													overflowCandidates[overflowCount]=branchCandidates[rankedCount];
													insertPos=rankedCount;
													iter=temp;
													for(;iter>=0;iter--)
													{
														if (infeasibility>rankScores[iter])
														{
															rankScores[insertPos]=rankScores[iter];
															branchCandidates[insertPos]=branchCandidates[iter];
															insertPos=iter;
														}
														else
														{
															rankScores[insertPos]=infeasibility;
															branchCandidates[insertPos]=varIdx;
															minRanked=rankScores[tieCount];
															placed=true;
															break;
														}
													}
												}
											}
											else
											{
												overflowCount=Math.Min(overflowCount+1,overflowLimit);
												skippedCount+=1;
												overflowCandidates[overflowCount]=varIdx;
											}
										}
									}
									else if (basisRow<0)
									{
										// The reduced cost in row 1 of the variable's column
										// becomes downRatio. The fixing pushes a stack entry whose
										// node bound is the relaxation minus that cost, the
										// objective after a one-unit move.
										basisRow=Math.Abs(basisRow);
										downRatio=tableauCells[stride+basisRow];
										if (downRatio>allowedDegradation)
										{
											candidates+=1;
											downBound=0.0;
											// Snapshot of the bounds for the entry about to be
											// pushed at branchDepth+1.
											if (currentLowerBounds[varIdx]<0.0)
											{
												rounded=(int)(currentLowerBounds[varIdx]-roundingOffset);
											}
											else
											{
												rounded=(int)(currentLowerBounds[varIdx]+roundingOffset);
											}
											branchSavedLowerBounds[branchDepth+1]=rounded;
											branchSavedRanges[branchDepth+1]=(int)(currentRanges[varIdx]+roundingOffset);
											nodeBound=relaxationObjective-downRatio*(downBound+1.0);
											upperBound=Math.Max(upperBound,nodeBound);
											infeasibleCount+=1; checkObjective=false; rowPrices[varIdx]=1.0; fixedInPass=-1;
											// Fixing sets the range to 0 at the end where the
											// variable now sits. For positive state the lower
											// bound stays; for negative state the lower bound
											// first moves up by the whole range.
											if (variableStates[varIdx]>0)
											{
												boundShift=downBound-currentRanges[varIdx];
											}
											else
											{
												boundShift=currentRanges[varIdx]-downBound;currentLowerBounds[varIdx]+=boundShift;
											}
											rounded=(int)(downBound+integerTolerance); currentRanges[varIdx]=rounded;
											branchDepth+=1; maxDepth=Math.Max(maxDepth,branchDepth);
											// Pushing stops at branchStackCapacity; finished then
											// ends the main loop.
											if (branchDepth>=branchStackCapacity)
											{
												finished=true;
												break;
											}
											// A negative stack entry marks a level with no open
											// sibling; backtracking pops it.
											branchVariables[branchDepth]=-varIdx;branchNodeBounds[branchDepth]=nodeBound;
										}
									}
								}
							}
						}
						if (!stopBranch && !finished)
						{
							// No basic integer variable is fractional, so this node is a new
							// incumbent.
							if (rankedCount==0)
							{
								if (ratioCount==1 && integerSolutionCount==0)
								{
									boundCount=0; bestRow=1;
								}
								// After a solution, the gap-loosening point moves at least 500
								// pivots ahead and the gap returns to savedGap, subject to its
								// floor.
								integerSolutionCount+=1; checkPivot=Math.Max(checkPivot,pivotCount+500);pivotInterval=checkPivot;
								optimalityGap=savedGap;
								if (useGapFloor)
								{
									if (integralObjective==1)
									{
										optimalityGap=Math.Max(gapFloorBase-gapFloorReduction,optimalityGap);
									}
									else
									{
										optimalityGap=Math.Max(gapFloorBase/2.0,optimalityGap);
									}
								}
								if (traceGap || (verbose && useGapFloor))
								{
									Console.WriteLine();
									Console.Write(" *** WITHIN NEWIPSUB (after 5.0): X0GAP= "+optimalityGap);
									Console.WriteLine(  " RETURNS TO PREVIOUS VALUE FOR  IPIV = "+pivotCount);
								}
								savedGap=optimalityGap;
								isFixedRun=true;branchingCountAtLastSolution=branchingCount;
								// For an integral objective, the relaxation is rounded to the
								// nearest integer and the next solution must beat it by the gap
								// plus one, rounded. Example: 41.6 with gap 0.3 gives incumbent 42
								// and requiredObjective 42 + (int)(1.8) = 43.
								if (integralObjective==1)
								{
									iter=(int)(Math.Abs(relaxationObjective)+0.5);
									if (relaxationObjective<0.0){iter=-iter;}relaxationObjective=iter;
									incumbentObjective=relaxationObjective;
									value=optimalityGap+1.0;
									intPart=(int)(value+0.5);
									requiredObjective=iter+intPart;
								}
								else
								{
									incumbentObjective=relaxationObjective;requiredObjective=incumbentObjective+optimalityGap;
								}
								upperBound=incumbentObjective;
								// For continuous objectives the cutoff stays at least
								// 100·boundTolerance above the incumbent; both forms subtract
								// tolPivot from requiredObjective.
								if (integralObjective==0)
								{
									objectiveCutoff=Math.Max(incumbentObjective+100.0*boundTolerance,requiredObjective-tolPivot);
								}
								else
								{
									objectiveCutoff=requiredObjective-tolPivot;
								}
								if (traceGap)
								{
									Console.WriteLine();
									Console.Write(" *** WITHIN NEWIPSUB AFTER (5.1): X0XUP= "+upperBound);
									Console.Write(  "   IPURE = "+integralObjective);
									Console.WriteLine( "   IPIV = "+pivotCount);
									Console.WriteLine( "   X0MEET = "+objectiveCutoff);
								}
								// scaledRequiredObjective is the requirement times gapScale; it is
								// later clipped into scaledGap for the node table.
								if (requiredObjective==-PositiveInfinity+1.0 || integerSolutionCount==0)
								{
									scaledRequiredObjective=gapScale*requiredObjective;
								}
								else
								{
									scaledRequiredObjective=gapScale*requiredObjective/objectiveDivisor;
								}
								// Writes the incumbent for columns 1..baseColumns. The basic value
								// (0 if nonbasic) is snapped to 0 or its range and flipped for
								// negative states. It is shifted by the current lower bound when
								// hasInfeasibility is 1, otherwise by the original one, and
								// rounded for integer states ±2 and ±3.
								varIdx=1;
								for(;varIdx<=baseColumns;varIdx++)
								{
									basisRow=variablePositions[varIdx];
									if (basisRow>0)
									{
										value=tableauCells[basisRow*stride+1];
										if (Math.Abs(value)<boundTolerance){value=0.0;}
										if (Math.Abs(value-currentRanges[varIdx])<boundTolerance){value=currentRanges[varIdx];}
									}
									else
									{
										value=0.0;
									}
									offset=0.0;
									if (variableStates[varIdx]<0){value=currentRanges[varIdx]-value;}
									if (hasInfeasibility==1)
									{
										offset=currentLowerBounds[varIdx];
									}
									else
									{
										offset=originalLowerBounds[varIdx];
									}
									value+=offset;
									if (Math.Abs(variableStates[varIdx])==2 || Math.Abs(variableStates[varIdx])==3)
									{
										// Rounding adds roundingOffset and truncates; negative
										// values are rounded by their magnitude, so truncation
										// toward zero keeps the sign right. A difference larger
										// than roundingErrorTolerance is only printed.
										if (value>smallValueTolerance)
										{
											intPart=(int)(value+roundingOffset);
											check=intPart;
											if (Math.Abs(check-value)>roundingErrorTolerance && traceAll)
											{
												Console.WriteLine();
												Console.WriteLine( " %%%% ROUNDING ERROR %%%%  X = "+value);
												Console.WriteLine( "   XCHECK = "+check);
											}
											value=intPart;
										}
										else
										{
											intPart=(int)(-value+roundingOffset);
											check= -intPart;
											if (Math.Abs(check-value)>roundingErrorTolerance && traceAll)
											{
												Console.WriteLine();
												Console.WriteLine( " %%%% ROUNDING ERROR %%%%  X = "+value);
												Console.WriteLine( "   XCHECK = "+check);
											}
											value= -intPart;
										}
									}
									companionVariable=sideTags[varIdx];
									// A positive sideTags entry names a companion variable. Its
									// value, recovered the same way and rounded by varIdx's state,
									// is added to this variable's value.
									if (companionVariable>0)
									{
										basisRow=variablePositions[companionVariable];
										if (basisRow>0)
										{
											ratio=tableauCells[basisRow*stride+1];
											if (Math.Abs(ratio)<boundTolerance){ratio=0.0;}
											if (Math.Abs(ratio-currentRanges[companionVariable])<boundTolerance){ratio=currentRanges[companionVariable];}
										}
										else
										{
											ratio=0.0;
										}
										if (variableStates[companionVariable]<0){ratio=currentRanges[companionVariable]-ratio;}
										offset=0.0;
										if (hasInfeasibility==1){offset=currentLowerBounds[companionVariable];}
										ratio=offset+ratio;
										if (Math.Abs(variableStates[varIdx])==2 || Math.Abs(variableStates[varIdx])==3)
										{
											if (ratio>smallValueTolerance)
											{
												intPart=(int)(ratio+roundingOffset);
												check=intPart;
												if (Math.Abs(check-ratio)>roundingErrorTolerance && traceAll)
												{
													Console.WriteLine();
													Console.WriteLine(" %%%% ROUNDING ERROR %%%%  XX = "+ratio);
													Console.WriteLine( "   XCHECK = "+check);
												}
												ratio=intPart;
											}
											else
											{
												intPart=(int)(-ratio+roundingOffset);
												check= -intPart;
												if (Math.Abs(check-ratio)>roundingErrorTolerance && traceAll)
												{
													Console.WriteLine();
													Console.WriteLine(" %%%% ROUNDING ERROR %%%%  XX = "+ratio);
													Console.WriteLine( "   XCHECK = "+check);
												}
												ratio= -intPart;
											}
										}
										value+=ratio;
									}
									incumbentValues[varIdx]=value;
									incumbentValuesCopy[varIdx]=value;
								}
								integerSolutionFound=true;hasSolution=true;
								if (traceAll)
								{
									Console.WriteLine();
									Console.WriteLine( " ##### NEW MIP SOLUTION OBTAINED: IPIV = "+pivotCount);
									Console.WriteLine();
								}
								// While boundCount is at most 3 and fewer than five solutions
								// exist, this refreshes bestTally with the relaxation, upperBound
								// and every open node bound. The count of integer structurals
								// stops after 21.
								if (boundCount<=3 && integerSolutionCount<5)
								{
									rowIdx=0;
									varIdx=1;
									for(;varIdx<=structuralCount;varIdx++)
									{
										if (Math.Abs(variableStates[varIdx])==2)
										{
											rowIdx+=1;
											if (rowIdx>20){break;}
										}
									}
									bestTally=Math.Max(relaxationObjective,upperBound);
									if (branchDepth>0)
									{
										tallyIdx=1;
										for(;tallyIdx<=branchDepth;tallyIdx++)
										{
											bestTally=Math.Max(bestTally,branchNodeBounds[tallyIdx]);
										}
									}
								}
								// If the first LP is integral, or requiredObjective reaches
								// firstObjective, no node can do better and the search finishes.
								// In every case the node is left unbranched, so backtracking or
								// exit follows.
								if (relaxationCount==1)
								{
									requiredObjective=incumbentObjective;
									finished=true;
								}
								else if (requiredObjective>=firstObjective)
								{
									finished=true;
								}
								else if (integerSolutionCount!=solutionLimit)
								{
									canImprove=0;
								}
							}
							else if (colLimitPlusOne>=2)
							{
								candidates=0; infeasibleCount=0; checkObjective=true; columnTally=0;
								// Overflow candidates are appended after the ranked ones, so every
								// candidate gets penalties, but only the first strongLimit are
								// scored. strongLimit is colRefIndex raised to at least 4 and then
								// cut to at most rankedCount.
								candidateCount=rankedCount+overflowCount;
								if (overflowCount>0)
								{
									iter=rankedCount+1;
									for(;iter<=candidateCount;iter++)
									{
										branchCandidates[iter]=overflowCandidates[iter-rankedCount];
									}
								}
								strongLimit=colRefIndex; strongLimit=Math.Max(strongLimit,4); strongLimit=Math.Min(strongLimit,rankedCount);
								colTargetIndex = Math.Min(strongLimit,30);
								// fractionCutoff comes from the top candidate's scaled
								// infeasibility: 35% of it, raised toward 0.1/ratio, 0.08/ratio
								// and 0.06/ratio while below them. With ratio 1, 0.4 gives 0.14. A
								// value of 0.1 gives 0.035, then min(0.1, 0.04) = 0.04, then
								// min(0.08, 0.045) = 0.045, then min(0.06, 0.05) = 0.05.
								varIdx=branchCandidates[1];
								basisRow=variablePositions[varIdx];
								rowOffset=basisRow*stride;
								value=tableauCells[rowOffset+1];
								intPart=(int)(value+integerTolerance);
								fraction=value-intPart;
								infeasibility=Math.Min(fraction,1.0-fraction);
								ratio=1.0;
								if (scaleInfeasibilityByRange)
								{
									ratio=Math.Min(originalUpperBounds[varIdx]-originalLowerBounds[varIdx],20.0);
									range=Math.Min(currentRanges[varIdx],20.0);
									if (ratio<1.0+integerTolerance)
									{
										ratio=1.0;
									}
									else
									{
										ratio=(ratio+range)/2.0;
									}
									infeasibility/=ratio;
								}
								fractionCutoff=0.35*infeasibility;
								if (fractionCutoff<0.1/ratio)
								{
									fractionCutoff=Math.Min(0.1/ratio,0.40*infeasibility);
								}
								if (fractionCutoff<0.08/ratio)
								{
									fractionCutoff=Math.Min(0.08/ratio,0.45*infeasibility);
								}
								if (fractionCutoff < 0.06 / ratio)
								{
									fractionCutoff = Math.Min(0.06 / ratio, 0.50 * infeasibility);
								}
								// Outside the lowerIndex..stopRow window, the search stops before
								// penalties are computed once pivotCount reaches replayIndex.
								if (pivotCount<lowerIndex || pivotCount>stopRow)
								{
									if (pivotCount>=replayIndex){return;}
								}
								maxPenalty=0.0;
								bestEstimate=PositiveInfinity; candidate=1;
								for(;candidate<=candidateCount;candidate++)
								{
									varIdx=branchCandidates[candidate];
									// downRatio and upRatio become the smallest ratio of |reduced
									// cost| to row coefficient over eligible columns (range above
									// basisThreshold), taken over negative and positive
									// coefficients respectively. Ties within ratioTieTolerance
									// keep the larger-magnitude coefficient. Example: costs 3 and
									// 5 with coefficients −0.5 and −2 give steps 6 and 2.5, so
									// downRatio is 2.5 and downPivot is −2.
									downRatio=PositiveInfinity;
									upRatio=PositiveInfinity;
									basisRow=variablePositions[varIdx];
									rowOffset=basisRow*stride;
									value=tableauCells[rowOffset+1];
									intPart=(int)(value+integerTolerance);
									fraction=value-intPart;
									upFixed=0;
									downBound=PositiveInfinity;
									// rowPrices keeps each candidate's value in original terms
									// (stored value plus lower bound, flipped for negative states)
									// for the pseudo-cost pass.
									if (boundCount<=3)
									{
										if (variableStates[varIdx]>0)
										{
											rowPrices[varIdx]=value+currentLowerBounds[varIdx];
										}
										else
										{
											rowPrices[varIdx]=currentRanges[varIdx]-value+currentLowerBounds[varIdx];
										}
									}
									downPivot=0.0;upPivot=0.0;placed=false;stopBranch=false;
									// Strictly inside its range the variable gets both ratios; at
									// the lower end it gets only downRatio, at the upper end only
									// upRatio. Coefficients too small to pivot on but beyond
									// dualTolerance are only tallied in swapCount and ratioValue.
									if (value<currentRanges[varIdx]-integerTolerance && value>integerTolerance)
									{
										columnCounter=2;
										while (columnCounter <= colLimitPlusOne)
										{
											swapVar=columnIndex[columnCounter];
											if (currentRanges[swapVar]>basisThreshold)
											{
												ratio=tableauCells[rowOffset+columnCounter];
												if (ratio< -negativeTolerance)
												{
													step=-Math.Abs(tableauCells[stride+columnCounter])/ratio;
													if (step < downRatio + ratioTieTolerance)
													{
														if (step < downRatio - ratioTieTolerance)
														{
															downRatio=step; downPivot=ratio;
														}
														else if (ratio < downPivot)
														{
															downPivot = ratio;
														}
													}
												}
												else if (lastColumnIndex >= 1 && ratio < -dualTolerance)
												{
													ratioValue = Math.Max(Math.Abs(ratio), ratioValue);
													swapCount += 1;
												}
												else if (ratio > negativeTolerance)
												{
													step = Math.Abs(tableauCells[stride + columnCounter]) / ratio;
													if (step < upRatio + ratioTieTolerance)
													{
														if (step < upRatio - ratioTieTolerance)
														{
															upRatio = step; upPivot = ratio;
														}
														else if (ratio > upPivot) { upPivot = ratio; }
													}
												}
												else if (lastColumnIndex >= 1 && ratio > dualTolerance)
												{
													ratioValue = Math.Max(ratio, ratioValue); swapCount += 1;
												}
											}
											columnCounter++;
										}
									}
									else if (value<currentRanges[varIdx]-integerTolerance)
									{
										columnCounter=2;
										while (columnCounter <= colLimitPlusOne)
										{
											swapVar=columnIndex[columnCounter];
											if (currentRanges[swapVar]>basisThreshold)
											{
												ratio=tableauCells[rowOffset+columnCounter];
												if (ratio< -negativeTolerance)
												{
													step=-Math.Abs(tableauCells[stride+columnCounter])/ratio;
													if (step < downRatio + ratioTieTolerance)
													{
														if (step < downRatio - ratioTieTolerance)
														{
															downRatio=step; downPivot=ratio;
														}
														else if (ratio < downPivot)
														{
															downPivot = ratio;
														}
													}
												}
												else if (lastColumnIndex >= 1 && ratio < -dualTolerance)
												{
													ratioValue = Math.Max(Math.Abs(ratio), ratioValue);
													swapCount += 1;
												}
											}
											columnCounter++;
										}
									}
									else if (value>integerTolerance)
									{
										columnCounter=2;
										while (columnCounter <= colLimitPlusOne)
										{
											swapVar=columnIndex[columnCounter];
											if (currentRanges[swapVar]>basisThreshold)
											{
												ratio=tableauCells[rowOffset+columnCounter];
												if (ratio>negativeTolerance)
												{
													step=Math.Abs(tableauCells[stride+columnCounter])/ratio;
													if (step < upRatio + ratioTieTolerance)
													{
														if (step < upRatio - ratioTieTolerance)
														{
															upRatio=step; upPivot=ratio;
														}
														else if (ratio > upPivot)
														{
															upPivot=ratio;
														}
													}
												}
												else if (lastColumnIndex >= 1 && ratio > dualTolerance)
												{
													ratioValue = Math.Max(ratio, ratioValue); swapCount += 1;
												}
											}
											columnCounter++;
										}
									}
									upShift=0.0;
									// For a fractional value, downPenalty prices raising the
									// stored value to intPart+1 (distance 1 − fraction) and
									// upPenalty prices lowering it to intPart (distance fraction).
									if (fraction>integerTolerance)
									{
										// isContinuous probes that side by temporarily shifting
										// column 1 and the range down by intPart+1 and calling
										// SolveBounded. The step limit follows candidate rank: 20
										// up to stallCount, scanLimit up to pivotRiskIndex, else
										// 3. The cell and range are restored afterwards.
										if (isContinuous)
										{
											rowBase=rowOffset;
											savedValue=tableauCells[rowBase+1];
											shift=intPart+1;
											tableauCells[rowBase+1]=savedValue-shift;
											savedRange=currentRanges[varIdx];
											downLimit=(int)(savedRange-shift+integerTolerance);
											currentRanges[varIdx]=downLimit;
											selectedRow=basisRow;
											selectedColumn= -10;
											if (candidate<=stallCount)
											{
												probeStepLimit=20;
											}
											else
											{
												if (candidate <= pivotRiskIndex)
												{
													probeStepLimit = scanLimit;
												}
												else if (candidate>pivotRiskIndex)
												{
													probeStepLimit = 3;
												}
											}
											SolveBounded();
											// A probe with no remaining violation scores
											// objectiveValue − ObjectiveThreshold, so it sorts
											// below every infeasible probe under branchingRule 0.
											// If downLimit is at most 20 and more than 3 below
											// intPart, the estimate is downLimit plus the capped
											// gap to intPart. Otherwise it is a weighted sum
											// offset by 100.
											value=probeIntegerInfeasibility+probeBoundViolation;
											if (value < boundTolerance)
											{
												downEstimate = -ObjectiveThreshold + objectiveValue;
											}
											else if (value<50.0)
											{
												if (downLimit<=20 && downLimit+3<intPart)
												{
													pos=Math.Min(intPart-downLimit,20);
													downEstimate=downLimit+pos;
												}
												else
												{
													downEstimate=100.0+integerInfeasibilityWeight*probeIntegerInfeasibility+boundViolationWeight*probeBoundViolation+degradationWeight*objectiveValue;
												}
											}
											else
											{
												downEstimate=100.0+integerInfeasibilityWeight*probeIntegerInfeasibility+boundViolationWeight*probeBoundViolation+degradationWeight*objectiveValue;
											}
											selectedRow=0;selectedColumn=0;
											tableauCells[rowBase+1]=savedValue;
											rounded=(int)(savedRange+integerTolerance);currentRanges[varIdx]=rounded;downPenalty=objectiveValue;
										}
										else
										{
											// Without probing, downPenalty = downRatio·(1 −
											// fraction), or +infinity past
											// infinitePenaltyThreshold: downRatio 4 and fraction
											// 0.3 give 2.8.
											downFraction=1.0-fraction;
											if (downRatio>infinitePenaltyThreshold)
											{
												downPenalty=PositiveInfinity;
											}
											else
											{
												downPenalty=downRatio*downFraction;
											}
										}
										// With auxStepIndex set and stallCount 0, the same shift
										// is probed through ProbeDualSteps, and a result off
										// previousObjective by more than boundTolerance counts as
										// a mismatch. The fifth mismatch zeroes ratioTieTolerance
										// and records rescuePivot; beyond 20 mismatches the search
										// ends once pivotCount passes rescuePivot.
										if (auxStepIndex>=1 && stallCount==0)
										{
											rowBase=rowOffset;
											savedValue=tableauCells[rowBase+1];
											shift=intPart+1;
											tableauCells[rowBase+1]=savedValue-shift;
											savedRange=currentRanges[varIdx];
											rounded=(int)(savedRange-shift+integerTolerance);currentRanges[varIdx]=rounded;
											selectedRow = basisRow;ProbeDualSteps(leavingVariables,enteringVariables);
											if (pivotCount== -100){auxStepIndex=0;}
											selectedRow=0;selectedColumn=0;
											tableauCells[rowBase+1]=savedValue;
											rounded=(int)(savedRange+integerTolerance);currentRanges[varIdx]=rounded;
											if (probeObjectiveDrops[completedIterations]<previousObjective-boundTolerance || probeObjectiveDrops[completedIterations]>previousObjective+boundTolerance)
											{
												iter=1;mismatchCount+=1;
												if (mismatchCount==5){ratioTieTolerance=0.0;rescuePivot=pivotCount;}
												if (mismatchCount>20 && pivotCount>rescuePivot){return;}
											}
										}
										downPenalties[varIdx]=downPenalty;
										// If raising the value is too costly, downBound = intPart
										// caps the range and the node counts a fixing. Otherwise,
										// if a step of unitStep + (1 − fraction) would exceed the
										// allowance, the range is capped at the largest affordable
										// value. Example: allowed 10, downRatio 4 and fraction 0.7
										// give (int)(2.5 − 0.3) = 2 extra steps, downBound
										// intPart+3 and degradation 1.2 + 3·4 = 13.2.
										if (downPenalty>allowedDegradation)
										{
											infeasibleCount+=1;checkObjective=false;upFixed=1;downBound=intPart;degradation=downPenalty;
										}
										else if (downRatio*(unitStep+downFraction)>allowedDegradation)
										{
											downSteps=(int)(allowedDegradation/downRatio-downFraction+stepRoundingTolerance);
											downBound=intPart+1+downSteps;
											degradation=downPenalty+(downSteps+1)*downRatio;
										}
									}
									else
									{
										// For an integral value the same cap uses whole steps:
										// allowed 10 and downRatio 3 give 3 steps, downBound
										// intPart+3 and degradation 12.
										fraction=0.0;downFraction=0.0;value=intPart;
										if (downRatio>infinitePenaltyThreshold)
										{
											downBound=intPart;degradation=downRatio;
										}
										else if (downRatio*(unitStep+1.0)>allowedDegradation)
										{
											downSteps=(int)(allowedDegradation/downRatio+stepRoundingTolerance);
											downBound=downSteps+intPart;
											degradation=downRatio*(downSteps+1);
										}
										downPenalties[varIdx]=downRatio;
									}
									// Single pass, so continue can skip the rest of both sides on
									// a stop.
									innerPass=1;
									for(;innerPass<=1;innerPass++)
									{
										// The cap applies only if it actually tightens the range.
										// The pre-change bounds are saved for the new stack level
										// before anything moves.
										if (downBound<currentRanges[varIdx]+smallValueTolerance)
										{
											candidates+=1;
											if (restoreMode==1)
											{
												if (currentLowerBounds[varIdx]<0.0)
												{
													rounded=(int)(currentLowerBounds[varIdx]-integerTolerance);
												}
												else
												{
													rounded=(int)(currentLowerBounds[varIdx]+integerTolerance);
												}
												branchSavedLowerBounds[branchDepth+1]=rounded;
												branchSavedRanges[branchDepth+1]=(int)(currentRanges[varIdx]+integerTolerance);
											}
											if (upFixed==1)
											{
												columnTally=variablePositions[varIdx];
											}
											// For positive state only the shift is recorded. For
											// negative state the lower bound rises by the removed
											// amount. In both cases the range then becomes
											// downBound.
											if (variableStates[varIdx]>0)
											{
												rounded=(int)(currentRanges[varIdx]-downBound+integerTolerance);boundShift= -rounded;
												if (boundCount<=0 || lateSearch==1)
												{
													iter=(int)(currentLowerBounds[varIdx]+downBound);
												}
											}
											else
											{
												rounded=(int)(currentRanges[varIdx]-downBound+integerTolerance);boundShift=rounded;
												currentLowerBounds[varIdx]+=boundShift;
												if (boundCount<=0 || lateSearch>=1)
												{
													iter=(int)currentLowerBounds[varIdx];
												}
											}
											currentRanges[varIdx]=downBound;
											// The stack entry's node bound is the relaxation minus
											// the degradation of the excluded part, or −infinity
											// when that degradation is beyond
											// infinitePenaltyThreshold.
											if (degradation>infinitePenaltyThreshold)
											{
												nodeBound= -PositiveInfinity;
											}
											else
											{
												nodeBound=relaxationObjective-degradation;
												upperBound=Math.Max(upperBound,nodeBound);
											}
											branchDepth+=1;maxDepth=Math.Max(maxDepth,branchDepth);
											if (branchDepth>=branchStackCapacity)
											{
												finished=true;
												continue;
											}
											iter = 2; branchVariables[branchDepth] = -varIdx;
											branchNodeBounds[branchDepth] = nodeBound;
											if (restoreMode == 0)
											{
												if (boundShift > smallValueTolerance)
												{
													rounded = (int)(boundShift + integerTolerance);
													branchBoundShifts[branchDepth] = rounded;
												}
												else
												{
													rounded = (int)(Math.Abs(boundShift) + integerTolerance);
													branchBoundShifts[branchDepth] = -rounded;
												}
											}
											branchLowerBounds[branchDepth] = (int)currentLowerBounds[varIdx];
											branchUpperBounds[branchDepth] = (int)(currentLowerBounds[varIdx] + currentRanges[varIdx]);
											// Above auxIndex, a weightRow value outside the new
											// bounds resets boundCount, tableRounds (to −100) and
											// tableStart and stops branching. continue then leaves
											// the single-pass loop, skipping the other side.
											if (branchDepth < auxIndex)
											{
												if (currentLowerBounds[varIdx] > weightRow[varIdx] ||
													currentLowerBounds[varIdx] + currentRanges[varIdx] < weightRow[varIdx])
												{
													iter = 2;
													boundCount = 0;
													tableRounds = -100;
													tableStart = 1;
													stopBranch = true;
													continue;
												}
											}
										}
										// Other side: lowering the stored value to intPart, priced
										// by upPenalty.
										downBound = PositiveInfinity;
										if (fraction > integerTolerance)
										{
											// The probe for this side temporarily sets the range
											// to intPart.
											if (isContinuous)
											{
												savedRange = currentRanges[varIdx];
												currentRanges[varIdx] = intPart;
												selectedRow = basisRow;
												selectedColumn = -20;
												if (candidate <= stallCount)
												{
													probeStepLimit = 20;
												}
												else
												{
													if (candidate <= pivotRiskIndex)
													{
														probeStepLimit = scanLimit;
													}
													else if (candidate > pivotRiskIndex)
													{
														probeStepLimit = 3;
													}
												}
												SolveBounded();
												value = probeIntegerInfeasibility + probeBoundViolation;
												if (value < boundTolerance)
												{
													upEstimate = -ObjectiveThreshold + objectiveValue;
												}
												else if (value < 50.0)
												{
													if (intPart<=20 && intPart + 3 < downLimit)
													{
														pos=Math.Min(downLimit-intPart,20);
														upEstimate = intPart + pos;
													}
													else
													{
														upEstimate = 100.0+integerInfeasibilityWeight*probeIntegerInfeasibility+boundViolationWeight*probeBoundViolation+degradationWeight*objectiveValue;
													}
												}
												else
												{
													upEstimate = 100.0+integerInfeasibilityWeight*probeIntegerInfeasibility+boundViolationWeight*probeBoundViolation+degradationWeight*objectiveValue;
												}
												rounded = (int)(savedRange + integerTolerance);
												currentRanges[varIdx] = rounded;
												selectedRow = 0;
												selectedColumn = 0;
												upPenalty = objectiveValue;
											}
											else if (upRatio>infinitePenaltyThreshold)
											{
												upPenalty = PositiveInfinity;
											}
											else
											{
												upPenalty=upRatio*fraction;
											}
											if (auxStepIndex >= 1 && stallCount == 0)
											{
												savedRange = currentRanges[varIdx];currentRanges[varIdx] = intPart;
												selectedRow = basisRow;ProbeDualSteps(leavingVariables,enteringVariables);rounded = (int)(savedRange + integerTolerance);
												currentRanges[varIdx] = rounded;selectedRow = 0;selectedColumn = 0;
												if (probeObjectiveDrops[completedIterations]<previousObjective-boundTolerance || probeObjectiveDrops[completedIterations]>previousObjective+boundTolerance)
												{
													iter=1; mismatchCount+=1;
													if (mismatchCount==5){ratioTieTolerance=0.0;rescuePivot=pivotCount;}
													if (mismatchCount>20 && pivotCount>rescuePivot)
													{return;}
												}
											}
											upPenalties[varIdx]=upPenalty;
											// If lowering is also too costly while raising was
											// already ruled out, both sides exceed the allowance
											// and branching stops, so the node is backtracked.
											// Otherwise the lower end will be raised to intPart+1.
											if (upPenalty>allowedDegradation)
											{
												nodeBound=relaxationObjective-upPenalty;
												upperBound=Math.Max(upperBound,nodeBound);
												if (upFixed==1)
												{
													if (auxStepIndex==4){return;}
													stopBranch=true;
												}
												else
												{
													upFixed=1;
													infeasibleCount+=1;
													checkObjective=false ;
													upShift=intPart+1;degradation=upPenalty;
													if (auxStepIndex==4){return;}
												}
											}
											else if (upRatio*(unitStep+fraction)>allowedDegradation)
											{
												upSteps=(int)(allowedDegradation/upRatio-fraction+stepRoundingTolerance);
												upShift=intPart-upSteps;
												degradation=upPenalty+(upSteps+1)*upRatio;
											}
										}
										else
										{
											// For an integral value, upShift = intPart − steps, so
											// the stored value can drop by at most the affordable
											// steps.
											if (upRatio>infinitePenaltyThreshold)
											{
												upShift=intPart;degradation=upRatio;
											}
											else if (upRatio*(unitStep+1.0)>allowedDegradation)
											{
												candidates+=1;
												upSteps=(int)(allowedDegradation/upRatio+stepRoundingTolerance);
												upShift=intPart-upSteps;
												degradation=upRatio*(upSteps+1);
											}
											upPenalties[varIdx]=upRatio;
										}
									}
									if (stopBranch || finished){break;}
									// Applying upShift: for positive state the lower bound rises
									// and the range shrinks; for negative state only the range
									// shrinks. Column 1 drops by upShift so the basic value stays
									// measured from the new lower end.
									if (upShift>halfUnit)
									{
										candidates+=1;
										if (restoreMode==1)
										{
											if (currentLowerBounds[varIdx]<0.0)
											{
												rounded=(int)(currentLowerBounds[varIdx]-integerTolerance);
											}
											else
											{
												rounded=(int)(currentLowerBounds[varIdx]+integerTolerance);
											}
											branchSavedLowerBounds[branchDepth+1]=rounded;
											branchSavedRanges[branchDepth+1]=(int)(currentRanges[varIdx]+integerTolerance);
										}
										if (upFixed==1)
										{
											columnTally=variablePositions[varIdx];
										}
										if (variableStates[varIdx]>0)
										{
											boundShift=upShift;
											currentLowerBounds[varIdx]+=upShift;
											rounded=(int)(currentRanges[varIdx]-upShift+integerTolerance);currentRanges[varIdx]=rounded;
											if (boundCount<=0 || lateSearch==1)
											{
												iter=(int)currentLowerBounds[varIdx];
											}
										}
										else
										{
											boundShift= -upShift;
											rounded=(int)(currentRanges[varIdx]-upShift+integerTolerance);currentRanges[varIdx]=rounded;
											if (boundCount<=0 || lateSearch==1)
											{
												iter=(int)(currentLowerBounds[varIdx]+currentRanges[varIdx]);
											}
										}
										tableauCells[rowOffset+1]=tableauCells[rowOffset+1]-upShift;
										if (degradation>infinitePenaltyThreshold)
										{
											nodeBound= -PositiveInfinity;
										}
										else
										{
											nodeBound=relaxationObjective-degradation;
											upperBound=Math.Max(upperBound,nodeBound);
										}
										// Only branches that were not forced fixings count toward
										// branchingCount.
										if (upFixed==0){branchingCount+=1;}
										branchDepth+=1;maxDepth=Math.Max(maxDepth,branchDepth);
										if (branchDepth>=branchStackCapacity)
										{
											finished=true;
											break;
										}
										iter=3;branchVariables[branchDepth]= -varIdx;
										if (restoreMode==0)
										{
											if (boundShift>smallValueTolerance)
											{
												rounded=(int)(boundShift+integerTolerance);
											}
											else
											{
												rounded=(int)(Math.Abs(boundShift)+integerTolerance);rounded= -rounded;
											}
											branchBoundShifts[branchDepth]=rounded;
										}
										branchNodeBounds[branchDepth]=nodeBound;
										branchLowerBounds[branchDepth]=(int)currentLowerBounds[varIdx];branchUpperBounds[branchDepth]=(int)(currentLowerBounds[varIdx]+currentRanges[varIdx]);
										if (branchDepth<auxIndex)
										{
											if (currentLowerBounds[varIdx]>weightRow[varIdx] ||
												currentLowerBounds[varIdx]+currentRanges[varIdx]<weightRow[varIdx])
											{
												iter=3;boundCount=0;tableRounds= -100;tableStart=1;stopBranch=true;
												break;
											}
										}
									}
									// Candidates are scored only while no fixing has happened at
									// this node; any fixing leads to a new LP solve instead of a
									// branch.
									if (infeasibleCount<= 0)
									{
										degradation=Math.Min(downPenalty,upPenalty);maxPenalty=Math.Max(maxPenalty,degradation);
										// With auxFlagB, a candidate whose scaled infeasibility is
										// below fractionCutoff ends scoring by lowering
										// strongLimit to its own position.
										if (candidate <= strongLimit)
										{
											if (auxFlagB)
											{
												infeasibility=Math.Min(fraction,1.0-fraction);
												if (scaleInfeasibilityByRange)
												{
													ratio=Math.Min(originalUpperBounds[varIdx]-originalLowerBounds[varIdx],20.0);
													range=Math.Min(currentRanges[varIdx],20.0);
													if (ratio<1.0+integerTolerance)
													{
														ratio=1.0;
													}
													else
													{
														ratio=(ratio+range)/2.0;
													}
													infeasibility/=ratio;
												}
												if (infeasibility < fractionCutoff) { strongLimit = candidate; continue; }
											}
											if (relaxationCount < 20)
											{
												// During the first 20 relaxations, costScale grows
												// to at least 0.5% of the largest smaller-penalty
												// seen.
												costScale = Math.Max(costScale, maxPenalty * 0.005);
											}
											largerPenalty = Math.Max(upPenalty, downPenalty);
											tieBreak = largerPenalty / Math.Pow(2.0, 10.0);
											smallerPenalty = Math.Min(upPenalty, downPenalty);
											spread = largerPenalty - smallerPenalty;
											// branchingRule 0 picks the smallest probe estimate
											// and records the preferred side in the sign of
											// chosenVar. Other rules maximize a score built from
											// the larger and smaller penalty plus a tie-break of
											// the larger one / 1024. Example, rule 1: penalties 8
											// and 2 give 1.3·8 − 2 + 8/1024 ≈ 8.408.
											if (branchingRule == 0)
											{
												ratio = Math.Min(upEstimate, downEstimate);
												if (ratio <= bestEstimate)
												{
													bestEstimate = ratio; chosenVar = varIdx;bestDown = downPenalty;bestUp = upPenalty;
													if (upEstimate < downEstimate) { chosenVar = -chosenVar; }
												}
											}
											else
											{
												if (branchingRule == 1) { ratio = 1.3 * largerPenalty - smallerPenalty; }
												if (branchingRule == 2) { ratio = largerPenalty - 0.01 * smallerPenalty; }
												if (branchingRule == 3) { ratio = largerPenalty*spread; }
												if (branchingRule == 4) { ratio = largerPenalty*(smallerPenalty+1.0); }
												if (branchingRule == 5) { ratio = (largerPenalty+smallerPenalty)*spread; }
												if (branchingRule == 6) { ratio = Math.Pow(largerPenalty+smallerPenalty,1.5)*spread; }
												if (branchingRule == 7) { ratio = Math.Pow(smallerPenalty,0.3)*(smallerPenalty+largerPenalty);}
												if (branchingRule == 8) { ratio = Math.Pow(smallerPenalty,0.5)*(smallerPenalty+largerPenalty);}
												ratio+=tieBreak;
												if (ratio > bestScore)
												{
													bestScore = ratio;chosenVar = varIdx;bestDown = downPenalty;bestUp = upPenalty;
												}
											}
										}
									}
								}
								if (!stopBranch && !finished)
								{
									// Pseudo-cost pass over the first cutCount candidates while
									// boundCount is at most 1 and rounds remain.
									if (boundCount<=1 && pseudoCostRounds<=bestColumn)
									{
										candidateLimit = Math.Min(candidateCount, cutCount);
										pseudoCostRounds+=1;
										// Damping is computed once. The largest penalty per unit
										// fraction (fractions floored at 0.15) selects 0.01 from
										// 10^6, 0.1 from 10^5, and 1 otherwise.
										if (costDamping < halfUnit)
										{
											costDamping = 1.0;largerPenalty = 1.0;candidate = 1;
											for(;candidate<=candidateLimit;candidate++)
											{
												varIdx = branchCandidates[candidate];
												if (variablePositions[varIdx] == 0) { continue; }
												upCost = upPenalties[varIdx];downCost = downPenalties[varIdx];
												// Adding 100000 keeps the truncation right for
												// negative values: rowPrices −2.3 becomes 99997.7,
												// so fraction is 0.7.
												value = rowPrices[varIdx] + 100000.0;
												intPart = (int)(value+integerTolerance);
												fraction = value - intPart;
												if (fraction <= integerTolerance) { continue; }
												downFraction = 1.0 - fraction;
												fraction = Math.Max(fraction, 0.15);
												downFraction = Math.Max(downFraction, 0.15);
												if (upCost<ObjectiveThreshold)
												{
													upRatio = upCost/fraction;
													largerPenalty = Math.Max(largerPenalty, upRatio);
												}
												if (downCost < ObjectiveThreshold)
												{
													downRatio = downCost / downFraction;
													largerPenalty = Math.Max(largerPenalty, downRatio);
												}
											}
											if (largerPenalty >= 1000000.0) { costDamping = 0.01;}
											else if (largerPenalty >= 100000.0) { costDamping = 0.1; }
										}
										candidate = 1;
										// For each candidate, damped costs and cost-per-fraction
										// ratios are capped at 99999.98, with 99999.99 standing
										// for costs at or above ObjectiveThreshold or removed
										// variables. For negative states the two penalties swap
										// roles.
										for (; candidate <= candidateLimit; candidate++)
										{
											varIdx = branchCandidates[candidate];
											factor = Math.Min(currentLowerBounds[varIdx]+currentRanges[varIdx],99999.99);
											ratio = Math.Min(originalUpperBounds[varIdx],99999.99);
											step = 1.0;
											if (variablePositions[varIdx] == 0)
											{
												upCost = 99999.99;downCost = 99999.99;
												rowPrices[varIdx] = factor;fraction = 0.0;
											}
											else if (variableStates[varIdx] > 0)
											{
												upCost = upPenalties[varIdx]*costDamping;downCost = downPenalties[varIdx]*costDamping;
												value = rowPrices[varIdx] + 100000.0;
												intPart = (int)(value + integerTolerance);fraction = value - intPart;
												if (fraction > integerTolerance)
												{
													if (upCost < ObjectiveThreshold)
													{
														upRatio = Math.Min(99999.98, upCost/fraction);
													}
													else { upRatio = 99999.99; }
													if (downCost < ObjectiveThreshold)
													{
														downRatio = Math.Min(99999.98, downCost/(1.0-fraction));
													}
													else { downRatio = 99999.99; }
												}
											}
											else
											{
												downCost = costDamping*upPenalties[varIdx];upCost = costDamping*downPenalties[varIdx];
												value = rowPrices[varIdx] + 100000.0;
												intPart = (int)(value + integerTolerance);fraction = value - intPart;
												if (fraction > integerTolerance)
												{
													if (downCost < ObjectiveThreshold)
													{
														downRatio = Math.Min(99999.98, downCost/fraction);
													}
													else { downRatio = 99999.99; }
													if (upCost < ObjectiveThreshold)
													{
														upRatio = Math.Min(99999.98,upCost/(1.0-fraction));
													}
													else { upRatio = 99999.99; }
												}
											}
											if (upCost < ObjectiveThreshold) { upCost = Math.Min(99999.98, upCost*step); }
											else { upCost = 99999.99; }
											if (downCost < ObjectiveThreshold) { downCost = Math.Min(99999.98, downCost*step); }
											else { downCost = 99999.99; }
										}
									}
									// A fixing at this node needs a new LP. It reoptimizes
									// (loopState 3) when more than limitIndex pivots have passed
									// since the last reoptimization or post-optimizations exceed
									// columnSearchPos; otherwise it post-optimizes (loopState 2).
									if (infeasibleCount>0)
									{
										if (pivotCount>lastReoptPivot+limitIndex)
										{
											loopState=3;
										}
										else
										{
											postOptCount+=1;
											if (postOptCount>columnSearchPos)
											{
												loopState=3;
											}
											else
											{
												loopState=2;
											}
										}
										branched=true;
									}
									else
									{
										// Branch on chosenVar; its basis row becomes columnTally
										// for the next post-optimization.
										branchCount+=1; varIdx=Math.Abs(chosenVar); columnTally=variablePositions[varIdx];
										if (restoreMode==1)
										{
											if (currentLowerBounds[varIdx]<0.0)
											{
												rounded=(int)(currentLowerBounds[varIdx]-integerTolerance);
											}
											else
											{
												rounded=(int)(currentLowerBounds[varIdx]+integerTolerance);
											}
											branchSavedLowerBounds[branchDepth+1]=rounded;
											branchSavedRanges[branchDepth+1]=(int)(currentRanges[varIdx]+integerTolerance);
										}
										selectedColumn= 0; rowOffset=columnTally*stride; value=tableauCells[rowOffset+1];intPart=(int)(value+integerTolerance);
										// The cheaper side is taken: rule 0 uses the sign of
										// chosenVar, and other rules raise the value when bestUp ≥
										// bestDown. The stack entry keeps the relaxation minus the
										// other side's penalty (at least maxPenalty) as the bound
										// of the sibling left for backtracking.
										if (branchingRule==0)
										{
											if (chosenVar<0){direction= -1;}else{direction=1;}
											chosenVar=Math.Abs(chosenVar);
										}
										else if (bestUp>=bestDown)
										{
											direction=1;
										}
										else
										{
											direction= -1;
										}
										// A positive direction raises the lower end to intPart+1,
										// using the same mechanics as upShift above; otherwise the
										// range is capped at intPart.
										if (direction>0)
										{
											upShift=intPart+1;degradation=Math.Max(bestUp,maxPenalty);
											if (variableStates[varIdx]>0)
											{
												boundShift=upShift;
												currentLowerBounds[varIdx]+=upShift; rounded=(int)(currentRanges[varIdx]-upShift+integerTolerance);
												currentRanges[varIdx]=rounded;
												if (boundCount<=1 || lateSearch==1)
												{
													iter=(int)currentLowerBounds[varIdx];
												}
											}
											else
											{
												boundShift= -upShift;
												rounded=(int)(currentRanges[varIdx]-upShift+integerTolerance);currentRanges[varIdx]=rounded;
												if (boundCount<=1 || lateSearch==1)
												{
													iter=(int)(currentLowerBounds[varIdx]+currentRanges[varIdx]);
												}
											}
											tableauCells[rowOffset+1]=tableauCells[rowOffset+1]-upShift;
										}
										else
										{
											downBound=intPart;degradation=Math.Max(bestDown,maxPenalty);
											if (variableStates[varIdx]>0)
											{
												boundShift=downBound-currentRanges[varIdx];
												if (boundCount<=1 || lateSearch==1)
												{
													iter=(int)(currentLowerBounds[varIdx]+downBound);
												}
											}
											else
											{
												boundShift=currentRanges[varIdx]-downBound;currentLowerBounds[varIdx]+=boundShift;
												if (boundCount<=1 || lateSearch==1)
												{
													iter=(int)currentLowerBounds[varIdx];
												}
											}
											rounded=(int)(downBound+integerTolerance);currentRanges[varIdx]=rounded;
										}
										if (upFixed==0){branchingCount+=1;}
										branchDepth+=1;maxDepth=Math.Max(maxDepth,branchDepth);
										if (branchDepth>=branchStackCapacity)
										{
											finished=true;
										}
										else
										{
											// A positive entry marks a level whose sibling is
											// still open.
											branchVariables[branchDepth]=varIdx;
											if (restoreMode==0)
											{
												if (boundShift>smallValueTolerance)
												{
													rounded=(int)(boundShift+integerTolerance);
												}
												else
												{
													rounded=(int)(Math.Abs(boundShift)+integerTolerance);
													rounded= -rounded;
												}
												branchBoundShifts[branchDepth]=rounded;
											}
											branchNodeBounds[branchDepth]=relaxationObjective-degradation;
											branchLowerBounds[branchDepth]=(int)currentLowerBounds[varIdx];branchUpperBounds[branchDepth]=(int)(currentLowerBounds[varIdx]+currentRanges[varIdx]);
											// On a weightRow violation, auxIndex drops to this
											// depth. If the node bound is also below
											// referenceObjective or the cutoff, continue leaves
											// the loop without marking the node branched, so the
											// backtrack code below runs.
											if (branchDepth<auxIndex)
											{
												if (currentLowerBounds[varIdx]>weightRow[varIdx] ||
													currentLowerBounds[varIdx]+currentRanges[varIdx]<weightRow[varIdx])
												{
													auxIndex=branchDepth;ratio=branchNodeBounds[branchDepth];
													if (ratio<referenceObjective || ratio<objectiveCutoff)
													{
														boundCount=0;tableRounds= -100;tableStart=1;continue;
													}
												}
											}
											// After a branch, the next LP is solved from a reset
											// basis when many pivots have passed since the last
											// reoptimization or post-optimizations have piled up;
											// otherwise it is post-optimized.
											if (pivotCount>lastReoptPivot+limitIndex)
											{
												loopState=1;
											}
											else
											{
												postOptCount+=1;
												if (postOptCount>columnSearchPos)
												{
													loopState=1;
												}
												else
												{
													loopState=2;
												}
											}
											branched=true;
										}
									}
								}
							}
						}
					}
					if (!branched)
					{
						// finished (full stack or no better solution possible) ends the main loop.
						if (finished){break;}
						// Node table export: stack entries go out in chunks of nine. Node bounds
						// below ObjectiveThreshold are scaled by objectiveScale and clipped to
						// ±9999.99, using 9999.98 for finite values past the clip and 9999.99 for
						// values past ObjectiveThreshold. The first chunk's slot 1 holds the
						// scaled first objective, clipped to −9999.99..99999.99, and scaledGap.
						if (boundCount<=2 && tableRounds<=bestRow)
						{
							tableRounds+=1;
							if (ratioCount==1)
							{
								// ratioCount 1 resets the export counters.
								bestRow=0;boundCount=0;tableRounds=1;
							}
							chunkSize=9;scaledGap=Math.Max(scaledRequiredObjective,-99999.99);scaledGap=Math.Min(scaledGap,99999.99);
							chunkStart=tableStart;
							if (chunkStart==1)
							{
								value=firstObjective*objectiveScale;
								if (value< -9999.99)
								{
									if (value < -ObjectiveThreshold)
									{
										value = -9999.99;
									}
									else
									{
										value = -9999.98;
									}
								}
								if (value > 99999.99)
								{
									if (value>ObjectiveThreshold)
									{
										value=99999.99;
									}
									else
									{
										value=99999.98;
									}
								}
								rowWeights[1]=value;
								tableVars[1]=0;
								tableBounds[1]=(int)scaledGap;
								columnCounter=1;
								chunkEnd=Math.Min(branchDepth,chunkSize-1);
								valueEnd=chunkEnd+1;
							}
							else
							{
								chunkEnd=Math.Min(tableStart+chunkSize-1,branchDepth);
								valueEnd=chunkEnd;
								columnCounter=0;
							}
							pass=1;
							for(;pass<=999999;pass++)
							{
								if (branchDepth>0 || chunkStart>1)
								{
									pos=chunkStart;
									for(;pos<=chunkEnd;pos++)
									{
										columnCounter+=1;
										entry=branchVariables[pos];
										tableVars[columnCounter]=Math.Abs(entry);
										tableBounds[columnCounter]=branchUpperBounds[pos];
										bool useLower;
										if (restoreMode==0)
										{
											useLower=branchBoundShifts[pos]>=0;
										}
										else
										{
											// In restoreMode 1 the exported bound is the lower
											// bound. It stays the upper bound when the entry is
											// empty or the lower bound has not risen above its
											// saved value.
											useLower=!(restoreMode==1 && (entry==0 || currentLowerBounds[Math.Abs(entry)]<branchSavedLowerBounds[pos]+0.5));
										}
										if (useLower)
										{
											tableBounds[columnCounter]=branchLowerBounds[pos];
										}
									}
								}
								candidateLimit=8+9*(columnCounter-1);iter=0;temp=valueEnd-1;
								count=valueEnd+1-chunkStart;weightPos=0;
								if (chunkStart==1){weightPos=1;}
								rowIdx=chunkStart;
								for(;rowIdx<=valueEnd;rowIdx++)
								{
									value=branchNodeBounds[rowIdx];
									if (Math.Abs(value)<ObjectiveThreshold){value*=objectiveScale;}
									if (value< -9999.99)
									{
										if (value<-ObjectiveThreshold)
										{
											value= -9999.99;
										}
										else
										{
											value= -9999.98;
										}
									}
									if (value>9999.99)
									{
										if (value>ObjectiveThreshold)
										{
											value=9999.99;
										}
										else
										{
											value=9999.98;
										}
									}
									weightPos+=1;
									rowWeights[weightPos]=value;
								}
								// The chunk loop ends once the chunk reaches the current stack
								// depth.
								if (chunkEnd >= branchDepth){break;}
								chunkStart=chunkEnd+1;
								valueEnd=Math.Min(branchDepth,chunkEnd+chunkSize);
								chunkEnd=valueEnd;
								columnCounter=0;
							}
						}
						// A tableRounds of −100 set by a reset becomes −99 after one increment in
						// the export, which ends the method here.
						if (tableRounds==-99){return;}
						// An empty stack or reaching the solution limit ends the search.
						if (branchDepth==0 || integerSolutionCount==solutionLimit){break;}
						count=branchDepth;
						insertPos=1;
						// Pops from the top. Entries that are negative or whose bound is below the
						// cutoff are undone and removed. The first positive entry whose bound
						// reaches the cutoff stays and has its sibling opened below.
						for(;insertPos<=count;insertPos++)
						{
							varIdx=branchVariables[branchDepth];
							if (restoreMode==0)
							{
								boundShift=branchBoundShifts[branchDepth];
							}
							if (varIdx>0 && branchNodeBounds[branchDepth]>=objectiveCutoff)
							{
								break;
							}
							// Reaching auxIndex resets the counters and stops popping.
							if (branchDepth==auxIndex)
							{
								iter=1;
								boundCount=0;tableRounds= -100;tableStart=1;
								break;
							}
							varIdx=Math.Abs(varIdx);
							if (restoreMode==0)
							{
								if (boundShift>0.0)
								{
									rounded=(int)(currentRanges[varIdx]+boundShift+integerTolerance);currentRanges[varIdx]=rounded;currentLowerBounds[varIdx]-=boundShift;
								}
								else
								{
									rounded=(int)(currentRanges[varIdx]-boundShift+integerTolerance);currentRanges[varIdx]=rounded;
								}
							}
							else if (restoreMode==1)
							{
								// restoreMode 1 restores the bounds saved when this level was
								// pushed.
								currentLowerBounds[varIdx]=branchSavedLowerBounds[branchDepth];currentRanges[varIdx]=branchSavedRanges[branchDepth];
							}
							branchDepth-=1;
							// Emptying the stack ends the search.
							if (branchDepth==0){backtrackDone=true;break;}
						}
						if (backtrackDone)
						{
							break;
						}
						if (restoreMode == 0)
						{
							// restoreMode 0 reverses the recorded shift, applies the opposite side
							// and stores the shift that undoes it.
							if (boundShift>0.0)
							{
								branchBoundShifts[branchDepth] = (int)(-(currentRanges[varIdx]+1.0));
								rounded=(int)(boundShift-1.0+integerTolerance);currentRanges[varIdx]=rounded;
								currentLowerBounds[varIdx]-=boundShift;
							}
							else
							{
								branchBoundShifts[branchDepth] = (int)(currentRanges[varIdx] + 1.0);
								currentLowerBounds[varIdx] += currentRanges[varIdx]+1.0;
								rounded=(int)(-(boundShift+1.0)+integerTolerance);currentRanges[varIdx]=rounded;
							}
						}
						else if (restoreMode == 1)
						{
							// Opening the sibling in restoreMode 1. If the branch raised the lower
							// bound, the new side runs from the saved lower bound to the current
							// lower bound − 1: saved 0..10 with lower 4 becomes 0..3. Otherwise
							// the branch capped the range at k, and the new side starts at saved
							// lower + k + 1: range 3 becomes lower 4 with range 6.
							if (currentLowerBounds[varIdx] > branchSavedLowerBounds[branchDepth]+0.5)
							{
								rounded = (int)(currentLowerBounds[varIdx] - branchSavedLowerBounds[branchDepth] - 1.0 + integerTolerance);
								currentRanges[varIdx] = rounded;
								currentLowerBounds[varIdx] = branchSavedLowerBounds[branchDepth];
							}
							else
							{
								rounded = (int)(currentRanges[varIdx] + 1.0 + integerTolerance);
								currentLowerBounds[varIdx] = branchSavedLowerBounds[branchDepth] + rounded;
								currentRanges[varIdx] = branchSavedRanges[branchDepth] - rounded;
							}
						}
						// The opened sibling has no further sibling, so it is marked negative with
						// bound −infinity and is popped next time.
						branchVariables[branchDepth] = -varIdx;
						branchNodeBounds[branchDepth] = -PositiveInfinity;
						branchLowerBounds[branchDepth] = (int)currentLowerBounds[varIdx];
						branchUpperBounds[branchDepth] = (int)(currentLowerBounds[varIdx] + currentRanges[varIdx]);
						// The next export starts at this depth.
						tableStart = branchDepth;
						backtrackCount += 1;
						// Leaving the level recorded in auxIndex resets it to pivotCountLimit.
						// Above it, an incumbent below referenceObjective − tolPivot ends the
						// search with the same counter reset.
						if (branchDepth == auxIndex)
						{
							auxIndex = pivotCountLimit;
						}
						else if (branchDepth < auxIndex && incumbentObjective < referenceObjective - tolPivot)
						{
							iter = 2;
							boundCount = 0;
							tableRounds = -100;
							tableStart = 1;
							break;
						}
						// Changed bounds need a new LP; the next pass reoptimizes, or resets when
						// reoptEnabled is 0.
						loopState = 3;
					}
				}
				mainLoopCount+=1;
			}
			if (traceSteps)
			{
				Console.WriteLine();
				Console.WriteLine( "      %%%% end NEWIPSUB solution completed %%%% ");
			}
			// boundCount 7 or more ends without the final bound bookkeeping.
			if (boundCount >= 7){return;}
			if (boundCount<=6)
			{
				if (lastColumnIndex>=1 || lastColumnIndex<0)
				{
					temp=shiftCount+swapCount+zeroPivotCount+loopCounter;
					if (auxStepIndex>=1 && stallCount==0){temp=recoveryCount+basisSwapCount+innerLoopCounter+sweepCount;}
				}
			}
			// phase reports 2 when an incumbent exists and 0 otherwise; phase 3 below marks a
			// remaining gap.
			if (integerSolutionCount>0){phase=2;}else{phase=0;}
			// When only one LP was solved, phase stays as set.
			if (relaxationCount==1){return;}
			// boundMax is the best objective any unexplored node could reach. It starts at
			// upperBound, is held no higher than firstObjective for continuous objectives, and is
			// bestTally at the solution limit.
			boundMax=upperBound;
			if (boundMax>firstObjective && integralObjective==0){boundMax=firstObjective;}
			if (integerSolutionCount==solutionLimit){boundMax=bestTally;}
			if (integralObjective==1)
			{
				// For an integral objective, boundMax is truncated with tolPivot/2 and shifted by
				// −1 for negatives: 41.3 gives 41, and −41.3 gives (int)(−42.3…) = −42.
				if (boundMax<0.0){intPart=(int)(boundMax-1.0+tolPivot/2.0);}else{intPart=(int)(boundMax+tolPivot/2.0);}
				boundMax=intPart;
			}
			// Gap in divisor units: boundMax 45, incumbent 42 and divisor 1 give 3. phase becomes
			// 3 when the gap exceeds 100·boundTolerance.
			deviation=(boundMax-incumbentObjective)/objectiveDivisor;
			if (traceGap)
			{
				Console.Write(" *** WITHIN NEWIPSUB AFTER (11.0): X0DEV= "+deviation);
				Console.Write(  "   IPURE = "+integralObjective);
				Console.WriteLine( "   IPIV = "+pivotCount);
				Console.WriteLine( "   BNDMAX = "+boundMax);
			}
			if (deviation>boundTolerance*100.0){phase=3;}ratio=optimalityGap/objectiveDivisor;
			if (boundCount<=6)
			{
				if (lastColumnIndex>=3 || auxStepIndex>=2 || boundCount<=0){temp=maxDepth+1;}
			}
		}
	}
}
