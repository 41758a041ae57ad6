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
  internal int[] StepCountsA = null;
  internal int[] StepCountsB = null;
  internal int[] StepCountsC = null;
  internal int[] SlotCountsA = null;
  internal int[] SlotCountsB = null;
  internal int[] SlotCountsC = null;
  internal int bjl = 0;
  internal int bjm = 0;
  internal int bjn = 0;
  internal int ShiftCount = 0;
  internal int ShiftHits = 0;
  internal int SwapCount = 0;
  internal int SwapHits = 0;
  internal int RestartCount = 0;
  internal int RestartHits = 0;
  internal int bju = 0;
  internal int ExpansionHits = 0;
  internal int bjw = 0;
  internal int RejectHits = 0;
  internal int BoundaryCount = 0;
  internal int BoundaryHits = 0;
  internal int SampleCount = 0;
  internal int bkb = 0;
  internal int bkc = 0;
  internal int bkd = 0;
  internal int bke = 0;
  internal int bkf = 0;
  internal int FinalizeCount = 0;

  internal SolutionStatistics()
  {
  }

  internal virtual void bkh(Dictionary<int, HashBucket> theHashMap, SearchEngine theDef)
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

  public virtual int[] GetStepCountsA()
  {
    return StepCountsA;
  }

  public virtual int[] GetStepCountsB()
  {
    return StepCountsB;
  }

  public virtual int[] GetStepCountsC()
  {
    return StepCountsC;
  }

  public virtual int[] GetSlotCountsA()
  {
    return SlotCountsA;
  }

  public virtual int[] GetSlotCountsB()
  {
    return SlotCountsB;
  }

  public virtual int[] GetSlotCountsC()
  {
    return SlotCountsC;
  }

  internal virtual void bla()
  {
    if (StepTimings == null)
    {
      StepTimings = new long[68];
    }
    if (StepCountsA == null)
    {
      StepCountsA = new int[68];
    }
    if (StepCountsB == null)
    {
      StepCountsB = new int[68];
    }
    if (StepCountsC == null)
    {
      StepCountsC = new int[68];
    }
    if (SlotCountsA == null)
    {
      SlotCountsA = new int[22];
    }
    if (SlotCountsB == null)
    {
      SlotCountsB = new int[22];
    }
    if (SlotCountsC == null)
    {
      SlotCountsC = new int[22];
    }
  }

  public virtual int GetProbeCount()
  {
    return bjl;
  }

  public virtual int GetProbeHits()
  {
    return bjm;
  }

  public virtual int GetProbeMisses()
  {
    return bjn;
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

  public virtual int GetExpansionCount()
  {
    return bju;
  }

  public virtual int GetExpansionHits()
  {
    return ExpansionHits;
  }

  public virtual int GetBoundaryCount()
  {
    return BoundaryCount;
  }

  public virtual int GetBoundaryHits()
  {
    return BoundaryHits;
  }

  public virtual int GetRejectCount()
  {
    return bjw;
  }

  public virtual int GetRejectHits()
  {
    return RejectHits;
  }

  public virtual int GetSampleCount()
  {
    return SampleCount;
  }

  public virtual int GetSampleHits()
  {
    return bkb;
  }

  public virtual int GetScanCount()
  {
    return bkc;
  }

  public virtual int GetScanHits()
  {
    return bkd;
  }

  public virtual int GetMergeCount()
  {
    return bke;
  }

  public virtual int GetMergeHits()
  {
    return bkf;
  }

  public virtual int GetFinalizeCount()
  {
    return FinalizeCount;
  }
}
}
