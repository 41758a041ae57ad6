using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// One objective value: the weighted sum of its objectives' terms (see COptQuestSingleObjective.WeightedTerm).
    /// </summary>
    public class COptQuestWeightedMultiObjective : COptQuestMultiObjective
    {
        public COptQuestWeightedMultiObjective(string name) : base(name)
        {
        }

        public virtual void AddObjective(COptQuestSingleObjective objective, double coefficient)
        {
            objective.weighted = true;
            objective.weight = coefficient;
            AddObjective(objective);
        }

        /// <summary> Adds an objective that counts with its shortfall from the goal. </summary>
        public virtual void AddObjective(COptQuestSingleObjective objective, double coefficient, double goal)
        {
            objective.goal = goal;
            AddObjective(objective, coefficient);
        }

        /// <summary> Adds an objective whose value is scaled to [0, 1] over [minObjective, maxObjective]. </summary>
        public virtual void AddObjective(COptQuestSingleObjective objective, double coefficient, double minObjective, double maxObjective)
        {
            objective.SetRange(minObjective, maxObjective);
            AddObjective(objective, coefficient);
        }

        internal override void computeValue(Solution sol)
        {
            double value = 0.0;
            foreach (COptQuestSingleObjective objective in objectives)
            {
                value += objective.WeightedTerm(sol.getObjectiveValue(objective), IsMinimize());
            }
            sol.setObjectiveValue(this, value);
        }

        internal override string TypeName()
        {
            return "Weighted";
        }
    }
}
