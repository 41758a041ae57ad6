namespace com.qualavan.optquest
{
    /// <summary>
    /// Chooses the solutions that COptQuestSolutionSet.LoadSolutionSet keeps.
    /// </summary>
    public interface ISolutionFilter
    {
        bool IncludeInSet(COptQuestSolution solution);
    }
}
