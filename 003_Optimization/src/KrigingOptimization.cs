/*
 * Runs an inner OptQuest optimization whose objective is the Kriging surrogate instead of a real
 * evaluation. SetModel copies the user model's variables, constraints, string constraints and
 * requirements, and adds a user-controlled objective with the same direction. CreateObjective then
 * builds the surrogate from the stored solutions using the current error estimate. After that,
 * Evaluate fills each candidate's objective from the surrogate.
 */
using com.qualavan.optquest;
using System.Collections.Generic;

namespace Optimization
{
	internal class KrigingOptimization : COptQuestOptimization
	{
		private KrigingObjective krigObjective;
		private IList<Solution> solutions;
		private com.qualavan.optquest.COptQuestUserControlledObjective userObjective;
		private ProblemModel model;
		private double errorEstimate = 0.1;

		internal KrigingOptimization(COptQuestSearchParameters searchParams, int optQuestLicense) : base(searchParams)
		{
			SetLicenseID(optQuestLicense);

			// Zero or negative limits leave the base class's iteration and time limits unchanged.
			if (searchParams.KRIG_MAX_ITER > 0)
			{
				SetMaximumIterations(searchParams.KRIG_MAX_ITER);
			}
			if (searchParams.KRIG_MAX_TIME > 0)
			{
				SetMaximumTime(searchParams.KRIG_MAX_TIME);
			}
		}

		internal virtual void SetModel(ProblemModel modelData, System.Collections.Generic.IList<Solution> useSolutions)
		{
			model = modelData;
			this.solutions = useSolutions;
			foreach (COptQuestVariable v in modelData.GetAllVariables())
			{
				AddVariable(v);
			}
			foreach (COptQuestConstraint c in modelData.GetConstraints())
			{
				AddConstraint(c);
			}
			foreach (COptQuestStringConstraint scon in modelData.GetStringConstraints())
			{
				// String constraints are added as new objects built from their name and equation,
				// while other constraints and requirements are added as given.
				COptQuestStringConstraint newCon = new COptQuestStringConstraint(scon.GetName(), scon.GetEquation());

				AddConstraint(newCon);
			}
			foreach (COptQuestRequirement requirement in modelData.GetRequirements())
			{
				AddRequirement(requirement);
			}

			userObjective = new COptQuestUserControlledObjective();
			if (modelData.GetObjective().IsMinimize())
			{
				userObjective.SetMinimize();
			}
			else
			{
				userObjective.SetMaximize();
			}
			AddObjective(userObjective);
		}

		internal virtual void CreateObjective()
		{
			// Must follow SetModel, and must run again after SetErrorEstimate, because the error
			// estimate is read only here when the surrogate is built.
			krigObjective = new KrigingObjective(model.GetDecisionVariables(), userObjective, this.solutions, errorEstimate);
		}

		/// <summary>
		/// Writes only the surrogate's predicted value; the error-returning overload is not used.
		/// </summary>
		public override void Evaluate(COptQuestSolution optQuestSolution)
		{
			krigObjective.PredictObjective(optQuestSolution.GetRawSolution());
		}

		public virtual void SetErrorEstimate(double errorEstimate)
		{
			this.errorEstimate = errorEstimate;
		}
	}
}
