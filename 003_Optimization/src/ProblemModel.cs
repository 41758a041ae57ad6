using System.Collections;
using System.Collections.Generic;

namespace Optimization
{

	using COptQuestConstraint = com.qualavan.optquest.COptQuestConstraint;
	using COptQuestRequirement = com.qualavan.optquest.COptQuestRequirement;
	using COptQuestStringConstraint = com.qualavan.optquest.COptQuestStringConstraint;
	using COptQuestUserControlledVariable = com.qualavan.optquest.COptQuestUserControlledVariable;

	/// <summary>
	/// This class holds various optimization/tcl elements before everything is
	/// validated. This is to ensure that there are no dependencies between
	/// many element creation methods. This allows users to add objectives
	/// and constraints and variables in any order they want. Only upon
	/// the call to buildOptimizeDef, do we build an internal optimization
	/// structure with decisions about the names and all those kind of stuff.
	/// Also, during this time, repetetive name checking will be done to
	/// find any potential name clashes, etc.
	/// </summary>
	internal class ProblemModel
	{
		/// <summary>
		/// An objective </summary>
		private com.qualavan.optquest.COptQuestObjective currentObjective;

		/// <summary>
		/// All the decision variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> decisionVariables = new List<com.qualavan.optquest.COptQuestVariable>();
		/// <summary>
		/// All the variables </summary>
		private IList<com.qualavan.optquest.COptQuestVariable> allVariables = new List<com.qualavan.optquest.COptQuestVariable>();

		/// <summary>
		/// All the constraints </summary>
		private IList<com.qualavan.optquest.COptQuestConstraint> constraints = new List<com.qualavan.optquest.COptQuestConstraint>();
		/// <summary>
		/// All the constraints in string </summary>
		private IList<com.qualavan.optquest.COptQuestStringConstraint> stringConstraints = new List<com.qualavan.optquest.COptQuestStringConstraint>();
		/// <summary>
		/// All the requirements </summary>
		private IList<com.qualavan.optquest.COptQuestRequirement> requirements = new List<com.qualavan.optquest.COptQuestRequirement>();

		/// <summary>
		/// constructor </summary>
		internal ProblemModel()
		{
		}

		/// <summary>
		/// Adds the specified variable to the optimization. All the dependencies
		/// of the variables are taken care off during build phase. </summary>
		/// <param name="variable"> Variable to be added. </param>
		internal virtual void AddVariable(com.qualavan.optquest.COptQuestVariable variable)
		{
			// Every variable goes into allVariables. Only those not user controlled also go into
			// decisionVariables, which is therefore a subset in the same order.
			allVariables.Add(variable);
			if (!(variable is COptQuestUserControlledVariable))
			{
				decisionVariables.Add(variable);
			}
		}

		/// <summary>
		/// Get all variables </summary>
		/// <returns> list of variables </returns>
		internal virtual IList<com.qualavan.optquest.COptQuestVariable> GetAllVariables()
		{
			// Returns the live list, not a copy. Changes made through it show up here.
			return allVariables;
		}

		/// <summary>
		/// Get all decision  variables </summary>
		/// <returns> list of decision variables </returns>
		internal virtual IList<com.qualavan.optquest.COptQuestVariable> GetDecisionVariables()
		{
			return decisionVariables;
		}

		/// <summary>
		/// Adds the specified constraint to the optimization. All the dependencies
		/// of the constraints are taken care off during build phase. </summary>
		/// <param name="constraint"> Constraint to be added. </param>
		internal virtual void AddConstraint(COptQuestConstraint constraint)
		{
			// Neither null nor duplicates are checked, and insertion order is kept.
			constraints.Add(constraint);
		}

		/// <summary>
		/// Get all constraints </summary>
		/// <returns> list of constraints </returns>
		internal virtual IList<com.qualavan.optquest.COptQuestConstraint> GetConstraints()
		{
			// Live list; callers see later additions.
			return constraints;
		}

		/// <summary>
		/// Adds the specified constraint to the optimization. All the dependencies
		/// of the constraints are taken care off during build phase. </summary>
		/// <param name="stringConstraint"> Constraint to be added. </param>
		internal virtual void AddStringConstraint(COptQuestStringConstraint stringConstraint)
		{
			// Stores a new constraint carrying only the name and equation. Later changes to the
			// caller's object are not seen here.
			stringConstraints.Add(new COptQuestStringConstraint(stringConstraint.GetName(), stringConstraint.GetEquation()));
		}

		/// <summary>
		/// Get all constraints in string </summary>
		/// <returns> list of constraints </returns>
		internal virtual IList<com.qualavan.optquest.COptQuestStringConstraint> GetStringConstraints()
		{
			// Live list of the copies made by AddStringConstraint.
			return stringConstraints;
		}

		/// <summary>
		/// Adds the specified requirement to the optimization. All the dependencies
		/// of the requirements are taken care off during build phase. </summary>
		/// <param name="req"> Requirement to be added. </param>
		internal virtual void AddRequirement(COptQuestRequirement req)
		{
			// Neither null nor duplicates are checked, and insertion order is kept.
			requirements.Add(req);
		}

		/// <summary>
		/// Get all requirements </summary>
		/// <returns> list of requirements </returns>
		internal virtual IList<com.qualavan.optquest.COptQuestRequirement> GetRequirements()
		{
			return requirements;
		}

		/// <summary>
		/// Sets the specified objective as the objective to be used in
		/// the optimization.  Objective dependencies are taken care off during
		/// the build phase. </summary>
		/// <param name="objective"> Objective to be set. </param>
		internal virtual void SetObjective(com.qualavan.optquest.COptQuestObjective objective)
		{
			// Replaces any earlier objective, since only one is held. It is null until set.
			currentObjective = objective;
		}

		/// <summary>
		/// Gets the objective set using SetObjective(). </summary>
		/// <returns> The objective that was set using SetObjective. </returns>
		internal virtual com.qualavan.optquest.COptQuestObjective GetObjective()
		{
			return currentObjective;
		}
	}
}
