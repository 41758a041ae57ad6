using System;
using System.Collections.Generic;

namespace Optimization
{

/// <summary>
/// A statistics collector that collects solution statistic counters.
/// </summary>
internal class SolutionStatistics
{
  private System.Collections.Generic.Dictionary<int, HashBucket> buckets = null;
  private int totalSize = 0;
  private int bucketCount = -1;
  private int averageSize = -1;
  private int minSize = int.MaxValue;
  private int maxSize = int.MinValue;
  private int largestKey;
  private double lowerQuartile;
  private double upperQuartile;
  private double[] bucketSizes = null;
  private SearchEngine engine;
  private double[] minValues = null;
  private double[] maxValues = null;
  internal long[] StepTimings = null;
  internal int[] AlgorithmSolutionCounts = null;
  internal int[] AlgorithmReferenceSetCounts = null;
  internal int[] AlgorithmNewBestCounts = null;
  internal int[] ModifierSolutionCounts = null;
  internal int[] ModifierReferenceSetCounts = null;
  internal int[] ModifierNewBestCounts = null;
  internal int NonlinearRepairSuccesses = 0;
  internal int NonlinearRepairFailures = 0;
  internal int RoundingRepairSuccesses = 0;
  internal int ShiftCount = 0;
  internal int ShiftHits = 0;
  internal int SwapCount = 0;
  internal int SwapHits = 0;
  internal int RestartCount = 0;
  internal int RestartHits = 0;
  internal int RoundingMapperFailures = 0;
  internal int RoundingRepairFailures = 0;
  internal int PickOrSelectionRepairSuccesses = 0;
  internal int RejectHits = 0;
  internal int ResourceMappingRepairSuccesses = 0;
  internal int ResourceMappingRepairFailures = 0;
  internal int TabuRepairSuccesses = 0;
  internal int TabuRepairFailures = 0;
  internal int FeasibleBoundChecks = 0;
  internal int InfeasibleBoundChecks = 0;
  internal int CrossedBoundCount = 0;
  internal int DuplicateCount = 0;
  internal int StoredSolutionCount = 0;

  internal SolutionStatistics()
  {
  }

  internal virtual void ComputeBucketStatistics(Dictionary<int, HashBucket> theHashMap, SearchEngine theDef)
  {
    totalSize = 0;
    bucketCount = -1;
    averageSize = -1;
    minSize = int.MaxValue;
    maxSize = int.MinValue;
    lowerQuartile = 0;
    upperQuartile = 0;
    largestKey = 0;
    bucketSizes = null;
    minValues = null;
    maxValues = null;
    buckets = theHashMap;
    engine = theDef;

    int size;
    Dictionary<int, HashBucket>.KeyCollection keys = buckets.Keys;
    bucketCount = keys.Count;
    if (bucketCount == 0)
    {
      return;
    }
    bucketSizes = new double[bucketCount];
    int index = 0;
    foreach (int key in keys)
    {
      size = (buckets[key]).GetSolutions().Count;
      minSize = Math.Min(minSize, size);
      if (size > maxSize)
      {
        maxSize = size;
        largestKey = key;
      }
      bucketSizes[index++] = size;
      totalSize += size;
    }
    averageSize = totalSize / bucketCount;

    lowerQuartile = Statistics.Percentile(bucketSizes, .25);

    upperQuartile = Statistics.Percentile(bucketSizes, .75);

    int numVars = engine.GetVariableCount();
    minValues = new double[numVars];
    maxValues = new double[numVars];
    for (int j = 0; j < numVars; j++)
    {
      minValues[j] = double.MaxValue;
      maxValues[j] = double.MinValue;
    }
    foreach (Solution sol in (buckets[largestKey]).GetSolutions())
    {
      for (int j = 0; j < numVars; j++)
      {
        minValues[j] = Math.Min(sol.getVariableValue(j), minValues[j]);
        maxValues[j] = Math.Max(sol.getVariableValue(j), maxValues[j]);
      }
    }
  }

  public virtual int GetTotalSize()
  {
    return totalSize;
  }

  public virtual int GetBucketCount()
  {
    return bucketCount;
  }

  public virtual int GetAverageBucketSize()
  {
    return averageSize;
  }

  public virtual int GetMinBucketSize()
  {
    return minSize;
  }

  public virtual int GetMaxBucketSize()
  {
    return maxSize;
  }

  public virtual double GetLowerQuartile()
  {
    return lowerQuartile;
  }

  public virtual double GetUpperQuartile()
  {
    return upperQuartile;
  }

  public virtual int GetLargestBucketKey()
  {
    return largestKey;
  }

  public virtual int GetVariableCount()
  {
    return engine.GetVariableCount();
  }

  public virtual double[] GetMinValues()
  {
    return minValues;
  }

  public virtual double[] GetMaxValues()
  {
    return maxValues;
  }

  public virtual long[] GetStepTimings()
  {
    return StepTimings;
  }

  public virtual int[] GetAlgorithmSolutionCounts()
  {
    return AlgorithmSolutionCounts;
  }

  public virtual int[] GetAlgorithmReferenceSetCounts()
  {
    return AlgorithmReferenceSetCounts;
  }

  public virtual int[] GetAlgorithmNewBestCounts()
  {
    return AlgorithmNewBestCounts;
  }

  public virtual int[] GetModifierSolutionCounts()
  {
    return ModifierSolutionCounts;
  }

  public virtual int[] GetModifierReferenceSetCounts()
  {
    return ModifierReferenceSetCounts;
  }

  public virtual int[] GetModifierNewBestCounts()
  {
    return ModifierNewBestCounts;
  }

  internal virtual void AllocateCounterArrays()
  {
    if (StepTimings == null)
    {
      StepTimings = new long[68];
    }
    if (AlgorithmSolutionCounts == null)
    {
      AlgorithmSolutionCounts = new int[68];
    }
    if (AlgorithmReferenceSetCounts == null)
    {
      AlgorithmReferenceSetCounts = new int[68];
    }
    if (AlgorithmNewBestCounts == null)
    {
      AlgorithmNewBestCounts = new int[68];
    }
    if (ModifierSolutionCounts == null)
    {
      ModifierSolutionCounts = new int[22];
    }
    if (ModifierReferenceSetCounts == null)
    {
      ModifierReferenceSetCounts = new int[22];
    }
    if (ModifierNewBestCounts == null)
    {
      ModifierNewBestCounts = new int[22];
    }
  }

  public virtual int GetNonlinearRepairSuccesses()
  {
    return NonlinearRepairSuccesses;
  }

  public virtual int GetNonlinearRepairFailures()
  {
    return NonlinearRepairFailures;
  }

  public virtual int GetRoundingRepairSuccesses()
  {
    return RoundingRepairSuccesses;
  }

  public virtual int GetShiftCount()
  {
    return ShiftCount;
  }

  public virtual int GetShiftHits()
  {
    return ShiftHits;
  }

  public virtual int GetSwapCount()
  {
    return SwapCount;
  }

  public virtual int GetSwapHits()
  {
    return SwapHits;
  }

  public virtual int GetRestartCount()
  {
    return RestartCount;
  }

  public virtual int GetRestartHits()
  {
    return RestartHits;
  }

  public virtual int GetRoundingMapperFailures()
  {
    return RoundingMapperFailures;
  }

  public virtual int GetRoundingRepairFailures()
  {
    return RoundingRepairFailures;
  }

  public virtual int GetResourceMappingRepairSuccesses()
  {
    return ResourceMappingRepairSuccesses;
  }

  public virtual int GetResourceMappingRepairFailures()
  {
    return ResourceMappingRepairFailures;
  }

  public virtual int GetPickOrSelectionRepairSuccesses()
  {
    return PickOrSelectionRepairSuccesses;
  }

  public virtual int GetRejectHits()
  {
    return RejectHits;
  }

  public virtual int GetTabuRepairSuccesses()
  {
    return TabuRepairSuccesses;
  }

  public virtual int GetTabuRepairFailures()
  {
    return TabuRepairFailures;
  }

  public virtual int GetFeasibleBoundChecks()
  {
    return FeasibleBoundChecks;
  }

  public virtual int GetInfeasibleBoundChecks()
  {
    return InfeasibleBoundChecks;
  }

  public virtual int GetCrossedBoundCount()
  {
    return CrossedBoundCount;
  }

  public virtual int GetDuplicateCount()
  {
    return DuplicateCount;
  }

  public virtual int GetStoredSolutionCount()
  {
    return StoredSolutionCount;
  }
}
}
