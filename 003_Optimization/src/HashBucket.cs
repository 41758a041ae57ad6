using System.Collections.Generic;

namespace Optimization
{
/// <summary>
/// Groups the solutions that share a hash value.
/// </summary>
internal class HashBucket
{
  private int hashValue;
  private List<Solution> solutions;

  internal HashBucket(int hashValue)
  {
    this.hashValue = hashValue;
    solutions = new List<Solution>();
  }

  internal virtual int GetHashValue()
  {
    return hashValue;
  }

  internal virtual List<Solution> GetSolutions()
  {
    return solutions;
  }

  internal virtual void AddSolution(Solution theSolution)
  {
    solutions.Add(theSolution);
  }
}
}
