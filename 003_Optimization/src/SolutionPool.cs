/*
 * Keeps a named collection of solutions, indexed two ways: a list for ordering, and hash buckets
 * keyed by each solution's stored hash for duplicate search. The best solution is tracked as
 * solutions arrive by comparing raw objectives. The list is sorted only when GetNthBest needs it
 * and something was added since the last sort. Remove updates the list and bucket but not
 * bestSolution; that field changes only through a later Add or UpdateBest.
 */
using System;
using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
    internal class SolutionPool {
        private SearchEngine definition;
        private string managerName;
        private List<Solution> solutions;
        private Solution bestSolution; // Best Solution found so far
        internal bool isSorted;
        private Dictionary<int, HashBucket> hashBuckets = new Dictionary<int, HashBucket>();

        internal SolutionPool (SearchEngine def, string mgrName)
        {
            managerName = mgrName;
            definition = def;
            solutions = new List<Solution>();
        }

        /// <summary>
        /// Files sol under the hash value it already holds, so that hash must be current before the
        /// call. A later Remove needs the same value to find the bucket.
        /// </summary>
        internal virtual void Add (Solution sol)
        {
            solutions.Add(sol);

            // Add to the hash map
            HashBucket tempItem;
            int hashValue = sol.getHashValue();
            if (hashBuckets.TryGetValue(hashValue, out tempItem))
            {
                // Found an item with the same hash value
                tempItem.AddSolution(sol);
            }
            else
            {
                tempItem = new HashBucket(hashValue);
                tempItem.AddSolution(sol);
                hashBuckets[hashValue] = tempItem;
            }

            isSorted = false; // Need to sort after adding
            CheckBest(sol);
        }

        internal virtual Solution GetBest ()
        {
            return bestSolution;
        }

        internal virtual int CountSolutions ()
        {
            return solutions.Count;
        }

        internal virtual void Remove (Solution sol)
        {
            // An emptied bucket stays in the dictionary, and a removed best stays reachable
            // through GetBest and FindByIteration until UpdateBest runs.
            solutions.Remove(sol);

            // Remove from the hash map
            HashBucket tempItem;
            if (hashBuckets.TryGetValue(sol.getHashValue(), out tempItem))
            {
                // Found an item with the same hash value
                tempItem.GetSolutions().Remove(sol);
            }
        }

        internal virtual Solution GetAt (int index)
        {
            // Any index past the end returns null instead of throwing.
            if (index > (solutions.Count - 1))
            {
                return null;
            }
            else
            {
                return solutions[index];
            }
        }

        /// <summary>
        /// Scans the list in insertion order and returns the first solution with that iteration,
        /// then falls back to bestSolution.
        /// </summary>
        internal virtual Solution FindByIteration (int iteration)
        {
            foreach (Solution sol in solutions)
            {
                if (sol.getIteration() == iteration)
                {
                    return sol;
                }
            }

            if ((bestSolution != null) && (bestSolution.getIteration() == iteration))
            {
                return bestSolution;
            }

            return null;
        }

        /// <summary>
        /// The rank is 1-based and follows Solution's own comparison through List.Sort: 1 maps to
        /// index 0, and 0 or a rank above the count returns null.
        /// </summary>
        internal virtual Solution GetNthBest (int nthBest)
        {
            if (!isSorted)
            {
                solutions.Sort();
                isSorted = true;
            }

            if ((nthBest > 0) && (nthBest <= solutions.Count))
            {
                return solutions[nthBest - 1];
            }
            else
            {
                return null;
            }
        }

        internal virtual void UpdateBest ()
        {
            // Uses the sort order rather than CheckBest's objective test; an empty pool sets the
            // best to null.
            bestSolution = GetNthBest(1);
        }

        internal virtual bool ContainsDuplicate (Solution newSol, double precision)
        {
            return (FindDuplicate(newSol, precision) != null);
        }

        internal virtual Solution FindDuplicate (Solution newSol, double precision)
        {
            // The hash is recomputed before the early exit. The search returns null when
            // bDUPLICATESALLOWED is false or the pool is empty; otherwise only solutions in the
            // matching bucket are compared, within precision.
            newSol.calculateHashValue();
            if ((!definition.SearchParameters.bDUPLICATESALLOWED) || (solutions.Count == 0))
            {
                return null;
            }

            HashBucket tempMapObject;
            int hashValue = newSol.getHashValue();
            if (hashBuckets.TryGetValue(hashValue, out tempMapObject))
            {
                foreach (Solution sol in tempMapObject.GetSolutions())
                {
                    if (newSol.isEqual(sol, precision))
                    {
                        return sol;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The first solution always becomes best. Afterwards only a strictly better raw objective,
        /// lower when minimizing and higher otherwise, replaces it, so on a tie the earlier
        /// solution is kept.
        /// </summary>
        private void CheckBest (Solution s)
        {
            if (bestSolution == null)
            {
                bestSolution = s;
            }
            else
            {
                if (definition.GetObjective().IsMinimize())
                {
                    if (s.getObjectiveValue() < bestSolution.getObjectiveValue())
                    {
                        bestSolution = s;
                    }
                }
                else
                {
                    if (s.getObjectiveValue() > bestSolution.getObjectiveValue())
                    {
                        bestSolution = s;
                    }
                }
            }
        }

        internal virtual string GetManagerName ()
        {
            return managerName;
        }

        internal virtual void InvalidateSort ()
        {
            isSorted = false;
        }

        internal virtual void ComputeBucketStatistics ()
        {
            definition.SolutionStatistics.ComputeBucketStatistics(hashBuckets, definition);
        }
    }
}
