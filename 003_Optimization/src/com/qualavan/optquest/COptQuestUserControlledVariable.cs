using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// A variable whose value the user's evaluation sets; with replications its solution value is a statistic of the replication values.
    /// </summary>
    public class COptQuestUserControlledVariable : COptQuestVariable
    {
        private Statistic statistic = new Statistic();

        public COptQuestUserControlledVariable(string name) : base(name, 0, 0)
        {
        }

        public virtual void SetReplicationStatistic(int statistic, double statisticValue)
        {
            this.statistic = new Statistic(statistic, statisticValue);
        }

        public virtual int GetReplicationStatistic()
        {
            return statistic.GetStatistic();
        }

        internal virtual Statistic getStatistic()
        {
            return statistic;
        }
    }
}
