using System;
using System.Collections.Generic;
using System.Linq;
using Optimization;

namespace com.qualavan.optquest
{
    /// <summary>
    /// The weight of a project in a portfolio, with the project's observed returns (one per sample)
    /// or its returns per period (periods numbered from 1, one array of samples each).
    /// </summary>
    public class COptQuestProjectVariable : COptQuestContinuousVariable
    {
        private double[] observations;
        private SortedDictionary<int, double[]> periodObservations = new SortedDictionary<int, double[]>();
        private bool observationsFromPeriods;

        public COptQuestProjectVariable(string name, double lowerBound, double upperBound) : base(name, lowerBound, upperBound)
        {
        }

        public virtual double[] GetObservations()
        {
            return observations;
        }

        public virtual int GetNumberOfObservations()
        {
            return observations == null ? 0 : observations.Length;
        }

        public virtual double GetObservationAt(int index)
        {
            return observations[index];
        }

        public virtual int GetNumberOfPeriods()
        {
            return periodObservations.Count == 0 ? 0 : periodObservations.Keys.Max();
        }

        public virtual double[] GetPeriodObservations(int period)
        {
            double[] values;
            return periodObservations.TryGetValue(period, out values) ? values : null;
        }

        public virtual double GetPeriodObservationAt(int period, int index)
        {
            return periodObservations[period][index];
        }

        // true when the observations were computed from the period observations
        internal virtual bool AreObservationsFromPeriods()
        {
            return observationsFromPeriods;
        }

        /// <summary> The observations as the net present values of the period observations (period 1 is not discounted). </summary>
        internal virtual void ComputeObservationsFromPeriods(COptQuestDiscountRateVariable discountRate)
        {
            if (periodObservations.Count == 0)
            {
                return;
            }
            int count = 0;
            foreach (double[] values in periodObservations.Values)
            {
                count = Math.Max(count, values.Length);
            }
            double[] npv = new double[count];
            foreach (KeyValuePair<int, double[]> period in periodObservations)
            {
                for (int i = 0; i < period.Value.Length; i++)
                {
                    double value = period.Value[i];
                    double rate = discountRate == null || discountRate.IsZeroRate() ? 0 : discountRate.RateAt(period.Key, i);
                    npv[i] += value / Math.Pow(1.0 + rate, period.Key - 1);
                }
            }
            observations = npv;
            observationsFromPeriods = true;
        }

        public virtual double GetMean()
        {
            return Statistics.Mean(observations);
        }

        public virtual double GetMedian()
        {
            return Statistics.Median(observations);
        }

        public virtual double GetPercentile(double percent)
        {
            return Statistics.Percentile(observations, percent);
        }

        public virtual double GetStandardDeviation()
        {
            return Statistics.StandardDeviation(observations);
        }

        public virtual double GetVariance()
        {
            return Statistics.Variance(observations);
        }

        public virtual double GetCoefficientOfVariation()
        {
            return Statistics.CoefficientOfVariation(observations);
        }

        public virtual double GetLowerSemideviation(double target)
        {
            return Statistics.LowerSemideviation(observations, target);
        }

        public virtual double GetLowerSemivariance(double target)
        {
            return Statistics.LowerSemivariance(observations, target);
        }

        public virtual double GetLowerSemideviationRatio(double target)
        {
            return Statistics.LowerSemideviationRatio(observations, target);
        }

        public virtual double GetLowerPartialDeviation(double target)
        {
            return Statistics.LowerPartialDeviation(observations, target);
        }

        public virtual double GetLowerPartialVariance(double target)
        {
            return Statistics.LowerPartialVariance(observations, target);
        }

        public virtual double GetLowerPartialDeviationRatio(double target)
        {
            return Statistics.LowerPartialDeviationRatio(observations, target);
        }

        public virtual double GetFractionMeetingTarget(double target, bool maximize)
        {
            return Statistics.FractionMeetingTarget(observations, target, maximize);
        }
    }
}
