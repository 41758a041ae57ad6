/*
 * Records where a solution came from: an algorithm code, an optional modifier code, the iteration
 * that produced it, its reference-set position, the iterations along its path and the iterations
 * of the reference-set members when it was created. AlgorithmName and ModifierName turn codes into
 * labels, and Describe joins everything into one comma-separated trace. Search algorithms also
 * read the two codes back to index per-algorithm and per-modifier statistics arrays.
 */
using System;
using System.Collections.Generic;

namespace Optimization
{
    /// <summary>
    /// Records which search procedure(s) produced the solution. Internal use.
    /// </summary>
    // Algorithms that created this solution
    internal class SolutionInfo
    {
        /// <summary>
        /// Algorithm codes run from 1 to 67. The algorithm field defaults to 0, which AlgorithmName
        /// reports as UNKNOWN.
        /// </summary>
        public const int High = 1;
        public const int MidOriginalBounds = 2;
        public const int MidModifiedBounds = 3;
        public const int Low = 4;
        public const int Zero = 5;
        public const int Populate = 6;
        public const int CenterOfGravity = 7;
        public const int HighLowPerVariable = 8;
        internal const int Enumeration = 9;
        /// <summary>
        /// Codes 10 to 13 are combination variants and 15 to 20 boundary variants; their
        /// AlgorithmName labels give the ratio and parameters used.
        /// </summary>
        public const int CombinationOneHalfB3D1 = 10;
        public const int CombinationOneHalfB3Dminus1 = 11;
        public const int CombinationOneHalfB3Dminus2 = 12;
        public const int CombinationTwoOneB3Dminus2 = 13;
        public const int Crossover = 14;
        public const int BoundaryOneHalf = 15;
        internal const int BoundaryTwoOne = 16;
        public const int BoundaryBoundsOneHalf = 17;
        internal const int BoundaryBoundsTwoOne = 18;
        internal const int BoundaryConsOneHalf = 19;
        public const int BoundaryConsTwoOne = 20;
        public const int GradientAnalysis = 21;
        public const int VariableSwap = 22;
        public const int Regression = 23;
        public const int OptFolioStarting = 24;
        internal const int SelectNVariables = 25;
        internal const int RoundedValues = 26;
        internal const int UserSuggested = 27;
        public const int DiscreteMove = 28;
        internal const int PortfolioRound = 29;
        /// <summary>
        /// Codes 30 to 33 are the design-of-experiments family, labelled DOE and DOE Rule 1 to 3.
        /// </summary>
        internal const int Doe = 30;
        internal const int DoeRuleOne = 31;
        internal const int DoeRuleTwo = 32;
        internal const int DoeRuleThree = 33;
        internal const int SavedSolution = 34;
        internal const int CrossEntropy = 35;
        internal const int ExtremePoints = 36;
        /// <summary>
        /// Codes 37 to 43 are crossover and mutation variants.
        /// </summary>
        public const int ArithmeticCrossover = 37;
        internal const int UniformCrossover = 38;
        internal const int InvertBinaryMutate = 39;
        internal const int RandomDesignMutate = 40;
        public const int CentralLimitMutate = 41;
        public const int NormalMutate = 42;
        public const int UniformMutate = 43;
        /// <summary>
        /// Codes 44 to 46 are SPSA steps, labelled Gradient 1, Gradient 2 and Next Location.
        /// </summary>
        public const int SpsaGradientOne = 44;
        public const int SpsaGradientTwo = 45;
        public const int SpsaNextLocation = 46;
        public const int Pso = 47;
        internal const int NelderAndMead = 48;
        /// <summary>
        /// Numbering jumps from 48 to 50. No constant uses 49, so AlgorithmName returns UNKNOWN for
        /// it.
        /// </summary>
        internal const int LpGenerated = 50;
        public const int BiSearch = 51;
        public const int ElectroMagnetism = 52;
        internal const int DoeLinear = 53;
        internal const int DoeNonlinear = 54;
        internal const int DoeGradient = 55;
        internal const int Midpoint = 56;
        /// <summary>
        /// Codes 57 to 65 form the binary family: CM3 to CM7 and four populate variants.
        /// </summary>
        internal const int BinaryCm3 = 57;
        internal const int BinaryCm4 = 58;
        internal const int BinaryCm5 = 59;
        internal const int BinaryCm6 = 60;
        internal const int BinaryCm7 = 61;
        internal const int BinaryPopulateRandom = 62;
        internal const int BinaryPopulateHComplement = 63;
        internal const int BinaryPopulateSubsetComplement = 64;
        internal const int BinaryPopulateSingle = 65;
        internal const int Krig = 66;
        public const int KrigForHeatmap = 67;
        /// <summary>
        /// Modifier codes start at 1001, so they never collide with algorithm codes; subtracting
        /// 1000 yields statistics indexes 1 to 21.
        /// </summary>
        internal const int NToOne = 1001;
        internal const int OneToN = 1002;
        internal const int OneTwoNMinusOne = 1003;
        internal const int RandomOrder = 1004;
        internal const int Scramble = 1005;
        internal const int Invert = 1006;
        internal const int CrossoverOrder = 1007;
        internal const int CenterOfGravityOrder = 1008;
        internal const int SwapOrder = 1009;
        /// <summary>
        /// Codes 1010 to 1013 are the four vote rules that SetVoteRule picks from.
        /// </summary>
        internal const int VoteLeftToRightPosition = 1010;
        internal const int VoteNextUnassigned = 1011;
        internal const int VoteLeftToRightUnassigned = 1012;
        internal const int VoteNextPosition = 1013;
        /// <summary>
        /// Codes 1014 to 1018 are GA order crossover and mutation variants; 1019 to 1021 are
        /// labelled PMX, CYCLE and POSITION.
        /// </summary>
        internal const int GaCrossOrderOne = 1014;
        internal const int GaMutateReverse = 1015;
        internal const int GaMutateMove = 1016;
        internal const int GaMutateSwap = 1017;
        internal const int GaCrossOrderTwo = 1018;
        internal const int Pmx = 1019;
        internal const int Cycle = 1020;
        internal const int Position = 1021;

        /// <summary>
        /// Stays null unless a constructor was given reference-set data; Describe then leaves its
        /// last field empty.
        /// </summary>
        private int[] refSetIterations;
        /// <summary>
        /// Which iteration generated this one
        /// </summary>
        private int iteration;
        /// <summary>
        /// Iterations appended by AddPathIteration. The array starts with room for two and grows as
        /// needed; only entries up to pathIndex are valid.
        /// </summary>
        private int[] pathIterations = new int[2];
        /// <summary>
        /// Index of the last valid entry in pathIterations; -1 means the path is empty.
        /// </summary>
        private int pathIndex = -1;
        /// <summary>
        /// Reference-set position; -1 means not set. Statistics count a solution as entering the
        /// reference set when this is 0 or more.
        /// </summary>
        internal int position = -1;
		/// <summary>
		/// Defaults to 0 when a constructor does not set it.
		/// </summary>
		private int algorithm;
		/// <summary>
		/// -1 means no modifier: ModifierName returns an empty string for it, and statistics skip
		/// it.
		/// </summary>
		private int partialAlgorithm = -1;
        /// <summary>
        /// Leaves every field at its default: algorithm 0, modifier -1, position -1 and an empty
        /// path.
        /// </summary>
        protected internal SolutionInfo() {}

        /// <summary>
        /// Create a solution from a specific algorithm
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        public SolutionInfo(int algorithm)
        {
            this.algorithm = algorithm;
        }

        /// <summary>
        /// Create a solution for a specific algorithm
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        /// <param name="pAlgorithm"> Code representing the partial-algorithm to use </param>
        internal SolutionInfo(int algorithm, int pAlgorithm)
        {
            this.algorithm = algorithm;
            partialAlgorithm = pAlgorithm;
        }

        /// <summary>
        /// Create a solution for a specific algorithm
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        /// <param name="pAlgorithm"> Code representing the partial-algorithm to use </param>
        /// <param name="iteration"> The iteration number for the resulting solution </param>
        internal SolutionInfo(int algorithm, int pAlgorithm, int iteration)
        {
            this.algorithm = algorithm;
            partialAlgorithm = pAlgorithm;
            this.iteration = iteration;
        }

        /// <summary>
        /// Create a solution
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        /// <param name="iteration"> The iteration number for the resulting solution </param>
        /// <param name="refSet"> Scatter search RefSet </param>
        internal SolutionInfo(int algorithm, int iteration, SolutionManager refSet)
        {
            // A null refSet leaves refSetIterations null rather than an empty array.
            this.algorithm = algorithm;
            this.iteration = iteration;
            if (refSet != null)
            {
                LoadRefSetIterations(refSet);
            }
        }

        /// <summary>
        /// Create a solution
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        /// <param name="iteration"> The iteration number for the resulting solution </param>
        /// <param name="refSetSolutions"> Solutions in scatter search RefSet </param>
        public SolutionInfo(int algorithm, int iteration, IList<Solution> refSetSolutions)
        {
            // refSetSolutions must not be null. An empty list gives a zero-length array, so
            // Describe writes nothing in the last field.
            this.algorithm = algorithm;
            this.iteration = iteration;
            refSetIterations = new int[refSetSolutions.Count];
            for (int i = 0; i < refSetSolutions.Count; i++)
            {
                refSetIterations[i] = refSetSolutions[i].getIteration();
            }
        }

        /// <summary>
        /// Set the algorithm needed to regenerate this solution
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        public virtual void SetAlgorithm(int algorithm)
        {
            this.algorithm = algorithm;
        }

        /// <summary>
        /// Set the partial algorithm needed to regenerate this solution
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        internal virtual void SetPartialAlgorithm(int algorithm)
        {
            partialAlgorithm = algorithm;
        }

        /// <summary>
        /// Updates the partial algorithm variable to combine and compute which one was used.
        /// </summary>
        internal virtual void SetVoteRule(bool bLeftToRight, bool bPosition)
        {
            // Exactly one of the four tests is true for any pair of flags, so this always
            // overwrites partialAlgorithm. Left-to-right with position gives 1010, left-to-right
            // without position 1012, next with position 1013, and next without position 1011.
            if (bLeftToRight & bPosition)
            {
                partialAlgorithm = VoteLeftToRightPosition;
            }
            if (bLeftToRight && !bPosition)
            {
                partialAlgorithm = VoteLeftToRightUnassigned;
            }
            if (!bLeftToRight & bPosition)
            {
                partialAlgorithm = VoteNextPosition;
            }
            if (!bLeftToRight && !bPosition)
            {
                partialAlgorithm = VoteNextUnassigned;
            }
        }

        /// <summary>
        /// Gets the algorithm needed to regenerate this solution.  will return 0 if this is not a regeneratable call.
        /// </summary>
        /// <returns> Code representing the algorithm to use </returns>
        public virtual int GetAlgorithm ()
        {
            return algorithm;
        }

        /// <summary>
        /// Gets the partial algorithm needed to regenerate this solution
        /// </summary>
        /// <returns> Code representing the partial algorithm to use </returns>
        internal virtual int GetPartialAlgorithm ()
        {
            return partialAlgorithm;
        }

        /// <summary>
        /// Convert an algorithm code to a readable version
        /// </summary>
        /// <param name="algorithm"> Code representing the algorithm to use </param>
        /// <returns> What the code means </returns>
        internal static string AlgorithmName (int algorithm)
        {
            string val;
            // Codes without a case, including 0, 49 and every modifier code, fall through to
            // UNKNOWN.
            switch (algorithm)
            {
                case High:
                    val = "High";
                    break;
                case MidOriginalBounds: // When bounds have been changed
                    val = "Mid Original Bounds";
                    break;
                case MidModifiedBounds:
                    val = "Mid Modified Bounds";
                    break;
                case Low:
                    val = "Low";
                    break;
                case Zero:
                    val = "Zero";
                    break;
                case Populate:
                    val = "Populate";
                    break;
                case CenterOfGravity:
                    val = "Center of Gravity";
                    break;
                case HighLowPerVariable:
                    val = "High/Low Per Variable";
                    break;
                case Enumeration:
                    val = "Enumeration";
                    break;
                case CombinationOneHalfB3D1:
                    val = "Comb 1/2 b=3 d=1";
                    break;
                case CombinationOneHalfB3Dminus1:
                    val = "Comb 1/2 b=3 d=-1";
                    break;
                case CombinationOneHalfB3Dminus2:
                    val = "Comb 1/2 b=3 d=-2";
                    break;
                case CombinationTwoOneB3Dminus2:
                    val = "Comb 2/1 b=3 d=-2";
                    break;
                case Crossover:
                    val = "Crossover";
                    break;
                case BoundaryOneHalf:
                    val = "Boundary 1/2";
                    break;
                case BoundaryTwoOne:
                    val = "Boundary 2/1";
                    break;
                case BoundaryBoundsOneHalf:
                    val = "Boundary Bounds 1/2";
                    break;
                case BoundaryBoundsTwoOne:
                    val = "Boundary Bounds 2/1";
                    break;
                case BoundaryConsOneHalf:
                    val = "Boundary Cons 1/2";
                    break;
                case BoundaryConsTwoOne:
                    val = "Boundary Cons 2/1";
                    break;
                case GradientAnalysis:
                    val = "Gradient Analysis";
                    break;
                case VariableSwap:
                    val = "Variable Swap";
                    break;
                case Regression:
                    val = "Regression";
                    break;
                case OptFolioStarting:
                    val = "OptFolio Starting";
                    break;
                case SelectNVariables:
                    val = "Select N Variables";
                    break;
                case RoundedValues:
                    val = "Rounded Values";
                    break;
                case UserSuggested:
                    val = "User Suggested";
                    break;
                case DiscreteMove:
                    val = "Discrete Move";
                    break;
                case PortfolioRound:
                    val = "Portfolio Round";
                    break;
                case Doe:
                    val = "DOE";
                    break;
                case DoeRuleOne:
                    val = "DOE Rule 1";
                    break;
                case DoeRuleTwo:
                    val = "DOE Rule 2";
                    break;
                case DoeRuleThree:
                    val = "DOE Rule 3";
                    break;
                case SavedSolution:
                    val = "Saved Solution";
                    break;
                case CrossEntropy:
                    val = "Cross Entropy";
                    break;
                case ExtremePoints:
                    val = "Extreme Points";
                    break;
                case ArithmeticCrossover:
                    val = "Arithmetic Crossover";
                    break;
                case UniformCrossover:
                    val = "Uniform Crossover";
                    break;
                case InvertBinaryMutate:
                    val = "Invert Binary Mutate";
                    break;
                case RandomDesignMutate:
                    val = "Random Design Mutate";
                    break;
                case CentralLimitMutate:
                    val = "Central/Limit Mutate";
                    break;
                case NormalMutate:
                    val = "Normal Mutate";
                    break;
                case UniformMutate:
                    val = "Uniform Mutate";
                    break;
                case SpsaGradientOne:
                    val = "SPSA Gradient 1";
                    break;
                case SpsaGradientTwo:
                    val = "SPSA Gradient 2";
                    break;
                case SpsaNextLocation:
                    val = "SPSA Next Location";
                    break;
                case Pso:
                    val = "PSO";
                    break;
                case NelderAndMead:
                    val = "Nelder And Mead";
                    break;
                case LpGenerated:
                    val = "LP Generated";
                    break;
                case BiSearch:
                    val = "Bi-Search";
                    break;
                case ElectroMagnetism:
                    val = "Electro-Magnetism";
                    break;
                case DoeLinear:
                    val = "DOE Linear";
                    break;
                case DoeNonlinear:
                    val = "DOE Nonlinear";
                    break;
                case DoeGradient:
                    val = "DOE Gradient";
                    break;
                case Midpoint:
                    val = "Midpoint";
                    break;
                case BinaryCm3:
                    val = "Binary CM3";
                    break;
                case BinaryCm4:
                    val = "Binary CM4";
                    break;
                case BinaryCm5:
                    val = "Binary CM5";
                    break;
                case BinaryCm6:
                    val = "Binary CM6";
                    break;
                case BinaryCm7:
                    val = "Binary CM7";
                    break;
                case BinaryPopulateRandom:
                    val = "Binary Populate Random";
                    break;
                case BinaryPopulateHComplement:
                    val = "Binary Populate h Complement";
                    break;
                case BinaryPopulateSubsetComplement:
                    val = "Binary Populate Subset Complement";
                    break;
                case BinaryPopulateSingle:
                    val = "Binary Populate Single";
                    break;
                case Krig:
                    val = "Krig";
                    break;
                case KrigForHeatmap:
                    val = "Krig for Heatmap";
                    break;
                default:
                    val = "UNKNOWN";
                    break;
            }
            return val;
        }

        /// <summary>
        /// Convert a partial algorithm code to a readable version
        /// </summary>
        /// <param name="algorithm"> Code representing the partial algorithm used </param>
        /// <returns> What the code means </returns>
        internal static string ModifierName (int algorithm)
        {
            // Every label starts with "/" so it can be appended directly after an algorithm name.
            // Unknown codes, including -1, give the empty string, so Describe adds nothing.
            string pAlg = "";
            switch (algorithm)
            {
                case NToOne:
                    pAlg = "/N..1";
                    break;
                case OneToN:
                    pAlg = "/1..N";
                    break;
                case OneTwoNMinusOne:
                    pAlg = "/1/N.2/N-1...";
                    break;
                case RandomOrder:
                    pAlg = "/Random";
                    break;
                case Scramble:
                    pAlg = "/Scramble";
                    break;
                case Invert:
                    pAlg = "/Invert";
                    break;
                case CrossoverOrder:
                    pAlg = "/Crossover";
                    break;
                case CenterOfGravityOrder:
                    pAlg = "/CenterOfGrav";
                    break;
                case SwapOrder:
                    pAlg = "/Swap";
                    break;
                case VoteLeftToRightPosition:
                    pAlg = "/Vote LtR/Pos";
                    break;
                case VoteNextUnassigned:
                    pAlg = "/Vote Nxt/Una";
                    break;
                case VoteLeftToRightUnassigned:
                    pAlg = "/Vote LtR/Una";
                    break;
                case VoteNextPosition:
                    pAlg = "/Vote Next/Pos";
                    break;
                case GaCrossOrderOne:
                    pAlg = "/GA Cross Order1";
                    break;
                case GaMutateReverse:
                    pAlg = "/GA Mutate Rev";
                    break;
                case GaMutateMove:
                    pAlg = "/GA Mutate Move";
                    break;
                case GaMutateSwap:
                    pAlg = "/GA Mutate Swap";
                    break;
                case GaCrossOrderTwo:
                    pAlg = "/GA Cross Order2";
                    break;
                case Pmx:
                    pAlg = "/PMX";
                    break;
                case Cycle:
                    pAlg = "/CYCLE";
                    break;
                case Position:
                    pAlg = "/POSITION";
                    break;
            }
            return pAlg;
        }

        /// <summary>
        /// Print the full source description
        /// </summary>
        /// <returns> Readable trace of exactly how this solution was generated. Includes algorithm, iteration number, and type used if relevant. </returns>
        internal virtual string Describe()
        {
            // Always yields five comma-separated fields: name plus modifier, iteration, position,
            // path and reference-set iterations. Example: Center of Gravity with no modifier,
            // iteration 12, position 3, path 4 and 9, and reference set 2 and 5 give "Center of
            // Gravity,12,3,S4/S9,S2/S5". A bare High solution gives "High,0,-1,,".
            string pathInfo = AlgorithmName(algorithm);
            pathInfo += ModifierName(partialAlgorithm);
            pathInfo += "," + iteration;
            pathInfo += "," + position + ",";
            for (int i = 0; i <= pathIndex; i++)
            {
                if (i > 0)
                {
                    pathInfo += "/";
                }
                pathInfo += "S" + pathIterations[i];
            }
            pathInfo += ",";

            if (refSetIterations != null)
            {
                for (int i = 0; i < refSetIterations.Length; i++)
                {
                    if (i > 0)
                    {
                        pathInfo += "/";
                    }
                    pathInfo += "S" + refSetIterations[i];
                }
            }

            return (pathInfo);
        }

        /// <summary>
        /// Add another iteration to the parent list </summary>
        /// <param name="iteration"> The iteration number to record </param>
        public virtual void AddPathIteration(int iteration)
        {
            // When pathIndex reaches the array length, a new array of pathIndex + 2 slots receives
            // the earlier entries. Example: the third call sets pathIndex to 2, allocates 4 slots,
            // copies entries 0 and 1, and stores the new value at index 2.
            pathIndex++;
            if (pathIndex >= pathIterations.Length)
            {
                int[] c = new int[pathIndex + 2];
                for (int i = 0; i < pathIndex; i++)
                {
                    c[i] = pathIterations[i];
                }
                pathIterations = c;
            }
            pathIterations[pathIndex] = iteration;
        }

        internal virtual void SetPosition(int pos)
        {
            position = pos;
        }

        /// <summary>
        /// Sets up the iteration map for this solution given the current ref set
        /// </summary>
        /// <param name="refSet"> Scatter search RefSet </param>
        private void LoadRefSetIterations(SolutionManager refSet)
        {
            // Takes a snapshot of the members' iterations at construction; later reference-set
            // changes do not alter it.
            refSetIterations = new int[refSet.GetCount()];
            for (int i = 0; i < refSet.GetCount(); i++)
            {
                refSetIterations[i] = refSet.GetSolutionAt(i).getIteration();
            }
        }
    }
}
