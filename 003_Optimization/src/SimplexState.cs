using System;
using com.qualavan.optquest;

namespace Optimization
{
    /// <summary>
    /// CSearchParameters is a data structure that contains the parameter information, 
    /// necessary for the search.
    /// </summary>
    internal class SimplexState : GeneratorOwnerState
    {
        /// <summary>
        /// Arrays hold n + 1 entries, the vertices of a simplex over the n real variables.
        /// </summary>
        internal SimplexState(SearchEngine def)
            : base()
        {
            Variables = def.GetVariablesByType(VariableClassifier.RealVariables); // user controlled variables
            Simplex = new Solution[Variables.Count + 1];
            VertexValues = new double[Variables.Count + 1];
            SumSolution = new Solution(def);

            // A null CurrentSolution makes the first Generate call skip scoring and start seeding.
            CurrentSolution = null;
            State = StateStart;
            HighIndex = 0;
            LowIndex = 0;
            NextHighIndex = 0;
            SavedObjective = 0;
            // The first increment in SeedNextVertex makes this 0, the unmoved base vertex.
            PerturbIndex = -1;
            ShrinkIndex = -1;
            IterationCount = 0;
        }
        /// <summary> When this flag is true, the objective function is included
        /// in the search evaluation.
        /// </summary>
        internal bool IncludeObjective = true;
        /// <summary> When this flag is true, the requirement error is included
        /// in the search evaluation.
        /// </summary>
        internal bool HasRequirements;

        /// <summary>
        /// Factors passed to MoveThroughCentroid: -1 reflects the highest vertex through the
        /// centroid, 2 expands past the reflected point, and 0.5 contracts halfway towards the
        /// centroid.
        /// </summary>
        internal double ReflectionFactor = -1.0;

        internal double ContractionFactor = 0.5;

        internal double ExpansionFactor = 2.0;

        /// <summary>
        /// Keeps the denominator of the spread test above 0.
        /// </summary>
        internal double TinyValue = 1e-10;

        /// <summary>
        /// Relative spread of the vertex scores below which the search ends.
        /// </summary>
        internal double Tolerance = 1e-05;

        /// <summary>
        /// Cap on IterationCount, checked in every sort phase.
        /// </summary>
        internal int MaxIterations = 500;

        /// <summary>
        /// The last evaluated solution
        /// </summary>
        internal Solution CurrentSolution;
        /// <summary>
        /// The solution that new solutions are built from
        /// </summary>
        public Solution BaseSolution;
        /// <summary>
        /// The evaluated result of the last solution
        /// </summary>
        internal double Objective;
        /// <summary>
        /// Number of solutions generated so far
        /// </summary>
        internal int IterationCount;
        /// <summary>
        /// The vertices of the simplex.
        /// </summary>
        internal Solution[] Simplex;
        /// <summary>
        /// Array of objective values corresponding to each vertex
        /// of the simplex.
        /// </summary>
        internal double[] VertexValues;
        /// <summary>
        /// Holds the sum of the vertices for each variable.
        /// </summary>
        internal Solution SumSolution;
        /// <summary>
        /// Value of the highest vertex saved before a contraction.
        /// </summary>
        internal double SavedObjective;
        /// <summary> The vertex that is being seeded. </summary>
        internal int PerturbIndex = -1;
        /// <summary> The vertex that is being shrunk. </summary>
        internal int ShrinkIndex = -1;
        /// <summary> Index of the vertex with the highest value. </summary>
        internal int HighIndex;
        /// <summary> Index of the vertex with the lowest value. </summary>
        internal int LowIndex;
        /// <summary> Index of the vertex with the second highest value. </summary>
        internal int NextHighIndex;

        /// <summary> Search phase identifier. Initial phase. </summary>
        internal const int StateStart = 0;
        /// <summary> Seed the vertices of the simplex. </summary>
        internal const int StateSeedVertices = 1;
        /// <summary> Find the best and worst vertices. </summary>
        internal const int StateSort = 2;
        /// <summary> The search has finished. </summary>
        internal const int StateDone = 3;
        /// <summary>
        /// Reflecting the highest vertex through the centroid phase.
        /// </summary>
        internal const int StateReflect = 4;
        /// <summary>
        /// Expanding the reflected vertex through the centroid phase.
        /// </summary>
        internal const int StateExpand = 5;
        /// <summary>
        /// Contracting the highest vertex towards the centroid phase.
        /// </summary>
        internal const int StateContract = 6;
        /// <summary>
        /// Shrink all vertices towards the best point.
        /// </summary>
        internal const int StateShrink = 7;
        /// <summary> The current search phase </summary>
        internal int State;
        /// <summary>
        /// List of the user controlled variables 
        /// </summary>
        internal System.Collections.Generic.IList<com.qualavan.optquest.COptQuestVariable> Variables;

        internal virtual int GetIterationCount()
        {
            return IterationCount;
        }
    }
}
