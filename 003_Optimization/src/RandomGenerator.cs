namespace Optimization
{
    /// <summary>
    /// This class is the basis for the mathematical calculations to create
    /// pseudo-random numbers.  
    /// <p>
    /// The PRNG used is SplitMix64, with non-uniform distributions
    /// built on top of it.
    /// </p>
    /// </summary>
    internal class RandomGenerator
    {
        /// <summary>
        /// 1 while gaussianSpare holds the unused second value of the last polar draw. Reset and
        /// SetSeed clear it so a new stream never returns a value from the old one.
        /// </summary>
        private int gaussianSpareState;

        private double gaussianSpare;

        /// <summary>
        /// The whole generator state; the same seed always gives the same sequence.
        /// </summary>
        private long seedState;

        /// <summary>
        /// Starts from seed 0.
        /// </summary>
        internal RandomGenerator()
        {
            Reset();
        }

        internal RandomGenerator(int seed)
        {
            SetSeed(seed);
        }

        internal virtual void Reset()
        {
            seedState = 0L;
            gaussianSpareState = 0;
        }

        internal virtual void SetSeed(long seed)
        {
            seedState = seed;
            gaussianSpareState = 0;
        }

        #region Standard API

        /// <summary>
        /// Returns an int built from a double between LowerBound and UpperBound.
        /// </summary>
        /// <param name="LowerBound"> the LowerBound bound of the values to be returned. Inclusively </param>
        /// <param name="UpperBound"> the UpperBound bound of the values to be returned. Exclusively </param>
        /// <returns> a Random int within a range as defined in the parameters
        ///         of the function call. </returns>
        internal virtual int NextInt(int LowerBound, int UpperBound)
        {
            // Floor rather than a cast so negative ranges round down. NextInt(-3, 0) gives -3, -2
            // or -1, where truncation would turn -0.5 into 0. The upper end stays exclusive.
            return (int)System.Math.Floor(NextDoubleInRange(LowerBound, UpperBound));

        }


        /// <summary>
        /// Returns a double value in the range from 0.0 (inclusively) to 1.0 (exclusively)
        /// 
        /// </summary>
        public virtual double NextDouble()
        {
            //Grab the next value
            return NextRaw();
        }

        /// <summary>
        /// Returns a double value in the range from LowerBound (inclusively) to UpperBound (exclusively)
        /// 
        /// </summary>
        /// <param name="LowerBound"> the LowerBound bound of the values to be returned. Inclusively </param>
        /// <param name="UpperBound"> the UpperBound bound of the values to be returned. Exclusively </param>
        /// <returns> a double within a range as defined in the parameters
        ///         of the function call.
        /// </returns>
        public virtual double NextDoubleInRange(double LowerBound, double UpperBound)
        {
            // Empty or reversed ranges are not rejected; equal bounds always return LowerBound.
            return NextDouble() * (UpperBound - LowerBound) + LowerBound;
        }

        /// <summary>
        /// Retreives a standard normally distributed double
        /// </summary>
        /// <returns> a double with mean 0 and standard deviation 1 </returns>
        internal virtual double NextGaussian()
        {
            // Values are made in pairs: one is returned and the other cached for the next call.
            if (gaussianSpareState == 0)
            {
                //Polar method from Knuth - an efficient method for generating normal
                //random numbers
                double U1, U2, sqrVal, fac;
                do
                {
                    // Points outside the unit circle are redrawn, as is the origin, where Log
                    // would give minus infinity.
                    U1 = 2 * NextRaw() - 1;
                    U2 = 2 * NextRaw() - 1;
                    sqrVal = U1 * U1 + U2 * U2;
                } while (sqrVal >= 1 || sqrVal == 0);

                fac = System.Math.Sqrt(-2 * System.Math.Log(sqrVal) / sqrVal);
                gaussianSpare = U1 * fac;
                gaussianSpareState = 1;
                return U2 * fac;
            }
            else
            {
                gaussianSpareState = 0;
                return gaussianSpare;
            }
        }

        /// <summary>
        /// Retreives a normally distributed double given a mean and a standard deviation (sigma)
        /// </summary>
        /// <param name="mu"> the mean </param>
        /// <param name="sigma"> the sigma </param>
        /// <returns> a doubled that was normally distributed </returns>
        internal virtual double NextNormal(double mu, double sigma)
        {
            int i;
            double z = 0;
            // The sum of 12 uniforms has mean 6 and variance 12 x 1/12 = 1, so z - 6 is roughly
            // standard normal, limited to -6 to 6 standard deviations. No cached spare is
            // involved.
            for (i = 1; i <= 12; i++)
            {
                z += NextDouble();
            }
            return mu + sigma * (z - 6d);
        }

        /// <summary>
        /// Retreives an int value between a given range
        /// </summary>
        /// <param name="min"> smallest range </param>
        /// <param name="max"> largest range </param>
        /// <returns> an int that falls within the min/max parameters </returns>
        internal virtual int NextUniformInt(int min, int max)
        {
            // Both ends are inclusive: min 1 and max 4 give each value with chance 0.25. If
            // rounding leaves the running total just short of 1, the draw falls through to max.
            double prob = 1.0d / ((double)max - min + 1.0d);
            double seed = NextDouble();
            double cumProb = prob;
            for (int i = min; i <= max; i++)
            {
                if (seed < cumProb)
                {
                    return i;
                }
                cumProb += prob;
            }
            return max;
        }

        /// <summary>
        /// Return true if the r.v. falls in the range of the probability (0-1)
        /// </summary>
        /// <returns> whether a r.v. falls in the range of the probability (0-1) </returns>
        public virtual bool NextChance(double trueProbability)
        {
            if (NextDouble() < trueProbability)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Simple method to return either 0 or 1
        /// </summary>
        /// <returns> either 0 OR 1 </returns>
        public virtual int NextBit()
        {
            if (NextDouble() < 0.5)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Simple method to return either true or false
        /// </summary>
        /// <returns> either true OR false </returns>
        public virtual bool NextBoolean()
        {
            if (NextDouble() < 0.5)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects an index that corresponds to the probabilitiy range from
        /// 0 to rangeCount.  Range count and the rangeProb should have the same,
        /// length, because the ith RangeProb is the associated probability
        /// under the ith index.
        /// <p>For example index @ 0 under rangeProb has 0.9 (90%) probability.
        /// That would imply and it would return 0 if reached, about 90%
        /// of the time.
        /// </p> </summary>
        /// <param name="rangeProb"> the probabilities to set targets </param>
        /// <param name="rangeCount"> #of of the probabilities associated for the ranges </param>
        /// <returns> index value based off their probability </returns>
        internal virtual int PickIndex(double[] rangeProb, int rangeCount)
        {
            double[] rangeLow = new double[rangeCount];
            double[] rangeHigh = new double[rangeCount];
            return NextWeightedIndexWithRanges(rangeProb, rangeCount, rangeLow, rangeHigh);
        }

        /// <summary>
        /// Computes the index of the target range.  Selection is based upon the given probabilities, range bounds array, and the
        /// range count.
        /// Note: Both arrays, rangeLow and rangeHigh are filled.  So if further function calls
        /// are made they do not have to be created again.
        /// </summary>
        /// <param name="rangeProb"> the probabilities to set targets </param>
        /// <param name="rangeCount"> #of of the probabilities associated for the ranges </param>
        /// <param name="rangeLow"> array that will be filled that has lower bounds associated with the probabilities </param>
        /// <param name="rangeHigh"> array that will be filled that has upper bounds associated with the probabilities </param>
        /// <returns> index value based off their probability </returns>
        internal virtual int NextWeightedIndexWithRanges(double[] rangeProb, int rangeCount, double[] rangeLow, double[] rangeHigh)
        {
            int i;

            double locBase = 0.0;
            for (i = 0; i < rangeCount; i++)
            {
                rangeLow[i] = locBase;
                rangeHigh[i] = locBase + rangeProb[i];
                locBase = rangeHigh[i];
            }

            int targetRange = -1;
            double randNum = NextDouble();
            for (i = 0; i < rangeCount; i++)
            {
                // The 1e-05 slack lets a draw just past the last cumulative total still land in
                // the last range. If the probabilities add up to clearly less than 1, a draw past
                // them falls back to the most likely index, the first one on ties.
                if (randNum < rangeHigh[i] + 1e-05)
                {
                    targetRange = i;
                    break;
                }
            }

            //Otherwise pick the one with the highest probability
            if (targetRange == -1)
            {
                targetRange = 0;
                double higherprob = rangeProb[0];
                for (i = 0; i < (rangeCount); i++)
                {
                    if (higherprob < rangeProb[i])
                    {
                        targetRange = i;
                        higherprob = rangeProb[i];
                    }
                }
            }
            return targetRange;
        }

        /// <summary>
        /// Method randomly selects an item that corresponds to a probability
        /// set based upon the weights that are given, associated with the
        /// indices.  For example weights[0] keeps the weight associated with
        /// index 0, weights[2] keeps the weight associated with index 2, etc.  
        /// </summary>
        /// <param name="weights"> an array that must contained pre-defined, non-negative
        /// weights </param>
        /// <param name="numWeights"> #of associated weights in array weights </param>
        /// <returns> the selected index </returns>
        internal virtual int NextProportionalIndex(double[] weights, int numWeights)
        {
            /* Get the sum of the available weights */
            double totalWeight = 0.0;
            // Weights need not sum to 1. With weights 1 and 3, draws in [0, 1] give 0 and draws in
            // (1, 4) give 1. All-zero weights give 0, and numWeights 0 gives -1.
            for (int i = 0; i < numWeights; i++)
            {
                totalWeight += weights[i];
            }

            /* Pick a random number between zero and the total weight */
            double seed = NextDoubleInRange(0.0, totalWeight);

            /* Decrement to zero, if at the proper value we've found our match */
            for (int i = 0; i < numWeights; i++)
            {
                seed -= weights[i];
                if (seed <= 0)
                {
                    return i;
                }
            }
            // Reached only when rounding leaves a small positive remainder after the last weight.
            return (numWeights - 1);
        }

        /// <summary>
        /// Compute the next Random value (from 0. - 1.)
        /// </summary>
        /// <returns> computed the next Random value </returns>
        private double NextRaw()
        {
            // Advances the state by a fixed odd increment and mixes it, so the output depends on
            // the state alone and SetSeed fully restarts the sequence. unchecked lets the addition
            // and products wrap modulo 2^64.
            seedState += unchecked((long)0x9E3779B97F4A7C15UL);
            ulong @out = unchecked((ulong)seedState);
            @out = unchecked((@out ^ (@out >> 30)) * 0xBF58476D1CE4E5B9UL);
            @out = unchecked((@out ^ (@out >> 27)) * 0x94D049BB133111EBUL);
            @out = (@out ^ (@out >> 31));

            // The top 53 bits scaled by 2^-53 give a double in [0, 1) on an even grid. The largest
            // value is 1 - 2^-53, so 1 is never returned.
            return (@out >> 11) * (1.0 / (1L << 53));
        }
        #endregion
    }
}
