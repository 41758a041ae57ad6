/*
 * Turns each project's sampled data into portfolio-level sample values and summary statistics for
 * portfolio objectives and requirements. Prepare must run before any computation. It derives
 * observations from periods, checks that the project variables agree on their sample counts, scans
 * the objective and all requirements for portfolio measures, and fixes maxObservations and
 * maxPeriods. After that, ComputeStatistic or ComputeObservationsOnMeasure fill the shared
 * portfolioValues buffer using one of three measures: a weighted sum, a rate of return found by
 * bisection, or a payback period. Each measure weights a project's samples by that project's value
 * in the given solution, and the buffer is then summarised or copied.
 */
using System.Collections;
using System.Collections.Generic;
using com.qualavan.optquest;

namespace Optimization
{
	
	using MultiObjective = com.qualavan.optquest.COptQuestMultiObjective;
	using DiscountRateVariable = com.qualavan.optquest.COptQuestDiscountRateVariable;
	using Objective = com.qualavan.optquest.COptQuestObjective;
	using com.qualavan.optquest;
	using PortfolioObjective = com.qualavan.optquest.COptQuestPortfolioObjective;
	using PortfolioRequirement = com.qualavan.optquest.COptQuestPortfolioRequirement;
	using Requirement = com.qualavan.optquest.COptQuestRequirement;
	using OrRequirement = com.qualavan.optquest.COptQuestOrRequirement;
	using ProjectVariable = com.qualavan.optquest.COptQuestProjectVariable;
	using Variable = com.qualavan.optquest.COptQuestVariable;
	using COptQuestException = com.qualavan.optquest.COptQuestException;


	internal class ObjectiveEvaluator
	{
		 /// <summary>
		 /// Source of the variables, the objective, the requirements and the discount rate
		 /// variable. Prepare also writes UseRandomStart back into it.
		 /// </summary>
		 private SearchEngine definition;
private int variableCount;
/// <summary>
/// Holds one value per observation sample. Each measure computation overwrites it, and it is
/// reallocated only when its length differs from maxObservations.
/// </summary>
private double[] portfolioValues;


/// <summary>
/// Scratch buffer holding the per-period totals for a single observation, with length maxPeriods.
/// </summary>
private double[] periodValues;
private bool factorsComputed;
private bool hasPortfolioMeasure;
private bool hasPeriodicMeasure;
private IList<Variable> projectVariables; // All ProjectVariables and DiscountRate Variable

/// <summary>
/// Prepare sets this to the larger of the observation and period sample counts. It stays -1 until
/// Prepare runs.
/// </summary>
private int maxObservations = -1; // Maximum number of observations
private int maxPeriods = -1; // Maximum number of periods

internal ObjectiveEvaluator(SearchEngine def)
{
	definition = def;
	// The list is fetched once here. Prepare and every measure computation iterate over it.
	projectVariables = definition.GetVariablesByType(VariableClassifier.ProjectVariables);
}

internal virtual void Prepare() // also validates the Portfolio Measures
{
	int numPSamples = -1; // Projection samples
	int numOSamples = -1; // Observation samples
	int numPer;
	int j;
	int nSamples = 0; // Local observation or projection sample size
	int nPer = 0; // Local projection samples size
	PortfolioRequirement pr;

	// Runs first so that observations derived from periods exist before their lengths are counted
	// below.
	ComputeFactors(); // factors projections

	variableCount = projectVariables.Count;

	// Get the number of observations and periods and validate the observations and projections
	foreach (ProjectVariable v in projectVariables)
	{
		// Reset for each variable. A variable without observations counts as 0 samples, so a
		// variable with none next to one with 50 throws.
		nSamples = 0;
		nPer = 0;
		if (v.GetObservations() != null)
		{
			nSamples = v.GetObservations().Length;
		}
		// The first variable sets the reference count, and every later variable must match it.
		if (numOSamples < 0)
		{
			numOSamples = nSamples;
		}
		else if (numOSamples != nSamples)
		{
			throw new COptQuestException(-13100);
		}

		numPer = v.GetNumberOfPeriods();
		if (numPer > 0)
		{
			if (numPer > maxPeriods)
			{
				maxPeriods = numPer;
			}
			// Periods are numbered from 1. One sample count is shared by every non-null period of
			// every variable, so periods with 100 and 99 samples throw.
			for (j = 1; j <= numPer; j++)
			{
				if (v.GetPeriodObservations(j) != null)
				{
					nPer = v.GetPeriodObservations(j).Length;
					if (numPSamples < 0)
					{
						numPSamples = nPer;
					}
					else if (numPSamples != nPer)
					{
						throw new COptQuestException(-13100);
					}
				}
			}
		}
		// Once both observation and period samples have been seen, each remaining variable must
		// have its observations built from its periods.
		if (numOSamples > 0 && numPSamples > 0)
		{
			if (!v.AreObservationsFromPeriods())
			{
				throw new COptQuestException(-13105);
			}
		}
	}

	// Validate the objective
	ValidateObjective(definition.GetObjective());

	int rsize = definition.GetRequirements().Count;
	// A standalone portfolio requirement with measure or statistic 0 is rejected. Measures 2 and 3
	// (rate of return and payback) need period data.
	for (j = 0; j < rsize; j++)
	{
		if (definition.GetRequirements()[j] is PortfolioRequirement)
		{
			hasPortfolioMeasure = true; // Portfolio requirement
				pr = (PortfolioRequirement) definition.GetRequirements()[j];
				if (pr.GetPortfolioMeasure() == 0)
				{
					throw new COptQuestException(-13103);
				}
				if (pr.GetPortfolioStatistic() == 0)
				{
					throw new COptQuestException(-13102);
				}
				if (pr.GetPortfolioMeasure() == 2 || pr.GetPortfolioMeasure() == 3)
				{
					hasPeriodicMeasure = true;
				}
		}
	}

	// Check the OrRequirements
	foreach (OrRequirement or in definition.GetOrRequirements())
	{
		// Applies the same checks to the members of each OrRequirement.
		rsize = or.GetNumberOfRequirements();
		for (j = 0; j < rsize; j++)
		{
			if (or.GetRequirementAt(j) is PortfolioRequirement)
			{
				hasPortfolioMeasure = true;
					pr = (PortfolioRequirement) or.GetRequirementAt(j);
					if (pr.GetPortfolioMeasure() == 0)
					{
						throw new COptQuestException(-13103);
					}
					if (pr.GetPortfolioStatistic() == 0)
					{
						throw new COptQuestException(-13102);
					}
					if (pr.GetPortfolioMeasure() == 2 || pr.GetPortfolioMeasure() == 3)
					{
						hasPeriodicMeasure = true;
					}
			}
		}
	}

	// A portfolio measure needs at least one project variable to aggregate.
	if (hasPortfolioMeasure && variableCount == 0)
	{
		throw new COptQuestException(-13104);
	}

	// A periodic measure needs period samples.
	if (hasPeriodicMeasure && numPSamples <= 0)
	{
		throw new COptQuestException(-13101);
	}

	// Assigned on every call, so random start is turned off again when no portfolio measure is
	// present.
	definition.UseRandomStart = hasPortfolioMeasure;
	// For example, 200 observation samples and no periods (-1) give 200.
	maxObservations = System.Math.Max(numOSamples, numPSamples);

}

/// <summary>
/// Applies the same measure and statistic checks as for requirements. It recurses into
/// multi-objectives at any depth, so a nested portfolio objective also sets the flags.
/// </summary>
private void ValidateObjective(Objective obj)
{
	if (obj is PortfolioObjective)
	{
			PortfolioObjective pobj = (PortfolioObjective) obj;
			if (pobj.GetPortfolioMeasure() == 0)
			{
				throw new COptQuestException(-13103);
			}
			if (pobj.GetPortfolioStatistic() == 0)
			{
				throw new COptQuestException(-13102);
			}
			hasPortfolioMeasure = true; // has portfolio measure
			if (pobj.GetPortfolioMeasure() == 2 || pobj.GetPortfolioMeasure() == 3)
			{
				hasPeriodicMeasure = true; // possibly periodic, flag
			}
	}
	if (obj is MultiObjective)
	{
		MultiObjective mo = (MultiObjective) obj;
		for (int i = 0; i < mo.GetObjectiveCount(); i++)
		{
			ValidateObjective(mo.GetObjectiveAt(i));
		}
	}
}

/// <summary>
/// Stores the chosen statistic on the solution for each portfolio requirement, whether standalone
/// or inside an OrRequirement. Every requirement triggers a full recomputation of portfolioValues.
/// </summary>
internal virtual void ComputePortfolioRequirementValues(Solution sol)
{
	double val;
	PortfolioRequirement pr;
	int numReq = definition.GetRequirements().Count;
	for (int i = 0; i < numReq; i++)
	{
		if (definition.GetRequirements()[i] is PortfolioRequirement)
		{
			pr = (PortfolioRequirement) definition.GetRequirements()[i];
			val = ComputeStatistic(sol, pr.GetPortfolioMeasure(), pr.GetPortfolioStatistic(), pr.GetPortfolioStatisticValue());
			sol.setRequirementValue(pr, val);
		}
	}
	// Check the OrRequirements
	foreach (OrRequirement or in definition.GetOrRequirements())
	{
		numReq = or.GetNumberOfRequirements();
		for (int i = 0; i < numReq; i++)
		{
			if (or.GetRequirementAt(i) is PortfolioRequirement)
			{
				pr = (PortfolioRequirement) or.GetRequirementAt(i);
				val = ComputeStatistic(sol, pr.GetPortfolioMeasure(), pr.GetPortfolioStatistic(), pr.GetPortfolioStatisticValue());
				sol.setRequirementValue(pr, val);
			}
		}
	}
}

/// <summary>
/// A measure other than 1, 2 or 3 recomputes nothing, so the copy reflects whatever was last
/// computed.
/// </summary>
internal virtual double[] ComputeObservationsOnMeasure(Solution sol, int measure)
{
	switch (measure)
	{
		case 1:
			ComputeAdditive(sol);
			break;
		case 2:
			ComputeRateOfReturn(sol);
			break;
		case 3:
			ComputePaybackPeriod(sol);
			break;
	}
	// Returns a copy, so the caller keeps these values while later computations reuse the buffer.
	double[] observations = new double[portfolioValues.Length];
	for (int i = 0; i < portfolioValues.Length; i++)
	{
		observations[i] = portfolioValues[i];
	}
	return observations;
}

/// <summary>
/// Validates the codes, fills portfolioValues with the chosen measure, then reduces it to one
/// number. For statistic 3 (percentile), statisticValue must lie in [0, 1], for example 0.9.
/// </summary>
internal virtual double ComputeStatistic(Solution sol, int measure, int statistic, double statisticValue)
{
	double val;
	if (measure < 1 || measure > 3)
	{
		throw new COptQuestException(-13103);
	}
	if (statistic < 1 || statistic > 13)
	{
		throw new COptQuestException(-13102);
	}
	if (statistic == 3)
	{
		if (statisticValue < 0.0 || statisticValue > 1.0)
		{
			throw new COptQuestException(-13102);
		}
	}
	switch (measure)
	{
		case 1:
			ComputeAdditive(sol);
			break;
		case 2:
			ComputeRateOfReturn(sol);
			break;
		case 3:
			ComputePaybackPeriod(sol);
			break;
	}
	val = 0.0;
	// Statistics 5, 7 and 9 use statisticValue as the target. Statistic 10 also uses the direction
	// of the top-level objective. Statistics 11 to 13 use the sample mean as the target.
	switch (statistic)
	{
		case 1:
			val = Statistics.Mean(portfolioValues);
			break;
		case 2:
			val = Statistics.Median(portfolioValues);
			break;
		case 3:
			val = Statistics.Percentile(portfolioValues, statisticValue);
			break;
		case 4:
			val = Statistics.StandardDeviation(portfolioValues);
			break;
		case 5:
			val = Statistics.LowerSemideviation(portfolioValues, statisticValue);
			break;
		case 6:
			val = Statistics.Variance(portfolioValues);
			break;
		case 7:
			val = Statistics.LowerSemivariance(portfolioValues, statisticValue);
			break;
		case 8:
			val = Statistics.CoefficientOfVariation(portfolioValues);
			break;
		case 9:
			val = Statistics.LowerSemideviationRatio(portfolioValues, statisticValue);
			break;
		case 10:
			// The direction comes from the top-level objective even when a requirement is being
			// evaluated.
			val = Statistics.FractionMeetingTarget(portfolioValues, statisticValue, definition.GetObjective().IsMaximize());
			break;
		case 11:
			val = Statistics.LowerPartialDeviation(portfolioValues, Statistics.Mean(portfolioValues));
			break;
		case 12:
			val = Statistics.LowerPartialVariance(portfolioValues, Statistics.Mean(portfolioValues));
			break;
		case 13:
			val = Statistics.LowerPartialDeviationRatio(portfolioValues, Statistics.Mean(portfolioValues));
			break;
		// This case cannot be reached, because the statistic range is checked above.
		default:
			throw new COptQuestException(-13102);
	}
	return val;

}

// Compute Portfolio Values

private void ComputeAdditive(Solution sol)
{
	// Each observation i is the sum, over the project variables, of the solution value times
	// observation i. For example, values 0.5 and 1.0 with observations 10 and -4 give 5 - 4 = 1.
	if (portfolioValues == null || portfolioValues.Length != maxObservations)
	{
		portfolioValues = new double[maxObservations];
	}
	for (int i = 0; i < maxObservations; i++)
	{
		portfolioValues[i] = 0.0;
		foreach (ProjectVariable v in projectVariables)
		{
			portfolioValues[i] += (sol.getVariableValue(v) * v.GetObservationAt(i));
		}
	}
}

// Portfolio computation of the rate at which the discounted period values reach zero
private void ComputeRateOfReturn(Solution sol)
{
	if (portfolioValues == null || portfolioValues.Length != maxObservations)
	{
		portfolioValues = new double[maxObservations];
	}
	if (periodValues == null || periodValues.Length != maxPeriods)
	{
		periodValues = new double[maxPeriods];
	}
	int i;
	double rate;
	double lrate;
	double mid;
	double value;
	double tValue;
	int j;
	// For each observation, builds the period totals across variables. Periods beyond a variable's
	// own count get nothing from it.
	for (i = 0; i < maxObservations; i++)
	{
		for (j = 0; j < maxPeriods; j++)
		{
			periodValues[j] = 0.0;
		}
		foreach (ProjectVariable v in projectVariables)
		{
			int np = v.GetNumberOfPeriods();
			for (j = 0; j < np; j++)
			{
				if (v.GetPeriodObservations(j + 1) != null)
				{
					periodValues[j] += (v.GetPeriodObservationAt(j + 1, i) * sol.getVariableValue(v));
				}
			}
		}

		// Bisection on [0, 10] for the rate r at which the sum of v_j/(1+r)^(j+1) reaches zero. A
		// positive NPV raises the lower bound. For example, periods -100 and 110 converge to r =
		// 0.1. An NPV that stays positive across the range ends near 10, and one that never turns
		// positive ends at 0.
		rate = 10.0;
		lrate = 0.0;
		do // Bisection search
		{
			mid = (rate + lrate) / 2.0;
			value = 0.0;
			for (j = 0; j < maxPeriods; j++)
			{
				tValue = periodValues[j];
				value += (tValue / System.Math.Pow(1.0 + mid, j + 1));
			}
			if (value > 0.0)
			{
				lrate = mid;
			}
			else
			{
				rate = mid;
			}
		} while (!SearchEngine.IsNear(lrate, rate));
		// The lower bracket is kept as the rate for this observation.
		portfolioValues[i] = lrate;
	}
}

private void ComputePaybackPeriod (Solution sol)
{
		if (portfolioValues == null || portfolioValues.Length != maxObservations)
		{
			portfolioValues = new double[maxObservations];
		}
		if (periodValues == null || periodValues.Length != maxPeriods)
		{
			periodValues = new double[maxPeriods];
		}

		// For each observation, finds the first period in which the cumulative discounted value
		// turns positive.
		for (int i = 0; i < maxObservations; i++)
		{
			int j;
			// Compute the values for this observation
			for (j = 0; j < maxPeriods; j++)
			{
				periodValues[j] = 0.0;
			}
			foreach (ProjectVariable v in projectVariables)
			{
				int np = v.GetNumberOfPeriods();
				for (j = 0; j < np; j++)
				{
					if (v.GetPeriodObservations(j + 1) != null)
					{
						periodValues[j] += (v.GetPeriodObservationAt(j + 1, i) * sol.getVariableValue(v));
					}
				}
			}

			//  Now determine the sign change
			double value;
			double pvalue;
			double periodValue;
			double tPeriodNPV;
				// The default of maxPeriods + 1 marks an observation that is never paid back.
				portfolioValues[i] = maxPeriods + 1;
				value = 0.0;
				pvalue = 0.0;
				for (j = 0; j < maxPeriods; j++)
				{
					periodValue = periodValues[j];
					tPeriodNPV = periodValues[j];
					// Period values are discounted in one of three ways: not at all (no discount
					// variable or a zero rate), by one current rate, or by a separate rate for
					// each observation.
					if (definition.DiscountRateVariable == null || definition.DiscountRateVariable.IsZeroRate())
					{
						tPeriodNPV = periodValues[j];
					}
					else
					{
						if (definition.DiscountRateVariable.IsSingleRate())
						{
							tPeriodNPV = DiscountByRate(definition.DiscountRateVariable.GetCurrentValue(), j, periodValues[j]);
						}
						else
						{
							tPeriodNPV = DiscountByObservation(definition.DiscountRateVariable, j, i, periodValues[j]);
						}
					}
					value += (tPeriodNPV);
					// With cumulative values -100, -30 and then 30 at j = 2, the result is 2 +
					// |-30/60| = 2.5. A positive value already at j = 0 gives 0.
					if (value > 0.0)
					{
						if (j == 0) // IN CASE THERE IS A MISTAKE WITH PERIOD 1
						{
							portfolioValues[i] = 0.0;
							break;
						}
						portfolioValues[i] = j;
						if (tPeriodNPV > 0.0)
						{
							portfolioValues[i] += (System.Math.Abs(pvalue / tPeriodNPV));
						}
						break;
					}
					pvalue = value;
				}
		}
}

/// <summary>
/// Divides by (1 + rate) once for each zero-based period index, so period 0 is left unchanged. At
/// rate 0.1, period 2 turns 121 into 100.
/// </summary>
private double DiscountByRate(double dRate, int iper, double periodNPV)
{
	double tPeriodNPV = periodNPV;
	for (int iprd = iper; iprd > 0; iprd--)
	{
		tPeriodNPV /= (1.0 + dRate);
	}
	return tPeriodNPV;
}

/// <summary>
/// Uses the discount variable's rate for period iper+1 and observation iobs. If that period has no
/// data or its rate is near zero, the value is returned unchanged.
/// </summary>
private double DiscountByObservation(DiscountRateVariable discountRate, int iper, int iobs, double periodNPV)
{
	double tPeriodNPV = periodNPV;
	if (discountRate.GetPeriodObservations(iper + 1) == null)
	{
		return tPeriodNPV;
	}
	double pObs = discountRate.GetPeriodObservationAt(iper + 1, iobs);
	if (SearchEngine.IsNear(pObs, 0.0))
	{
		return tPeriodNPV;
	}
	for (int iprd = iper; iprd > 0; iprd--)
	{
		tPeriodNPV /= (1.0 + pObs);
	}
	return tPeriodNPV;
}

// Make sure that any factored parameters are appropriately computed.

	 private void ComputeFactors()
	 {
		 
	  // Returns immediately once factorsComputed is set.
	  if (factorsComputed)
	  {
		  return;
	  }
	  // Rebuilds each project variable's observations from its periods, using the discount rate
	  // variable.
	  foreach (Variable v in projectVariables)
	  {
		  ((ProjectVariable) v).ComputeObservationsFromPeriods(definition.DiscountRateVariable);
	  }
	 }

	}

}
