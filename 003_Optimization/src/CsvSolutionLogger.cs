/*
 * Writes one comma-separated row per evaluated solution of the search engine to a text file, with
 * header lines written just before the first row. The constructor opens the file and writes a
 * version line at once. The first WriteSolution call writes the header through WriteHeader and
 * then its own row; every later call writes only a row. WriteHeader and WriteSolution walk the
 * objectives, requirements, constraints and variables in the same order with the same filters, so
 * each name lines up with its value. Rows are built under a lock on the instance, so concurrent
 * callers write whole rows.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using com.qualavan.optquest;

using System.Runtime.CompilerServices;
using System.Timers;
using System.Globalization;

namespace Optimization
{
	internal class CsvSolutionLogger
	{

		private SearchEngine engine = null;
		private string solutionFilePath = null;
		private TextFileHandler file = null;
		/// <summary>
		/// Number of objective cells used to pad the type line: 1 for the overall objective, plus
		/// one per component when the objective is a COptQuestMultiObjective, so three components
		/// give 4.
		/// </summary>
		internal int HeaderColumnOffset = 1;

		/// <summary>
		/// Read and cleared only inside the lock in WriteSolution, so the header is written once,
		/// ahead of the first row.
		/// </summary>
		private bool headerPending = true;

		internal CsvSolutionLogger(SearchEngine definition, string filePath)
		{
			engine = definition;
			solutionFilePath = filePath;
			file = new TextFileHandler(solutionFilePath, TextFileHandler.ModeWrite);

			StringBuilder optQuestVersion = new StringBuilder();

			// The version line is written before any header, which waits for the first solution to
			// arrive.
			optQuestVersion.Append("#Version ").Append(COptQuestOptimization.GetVersion()).Append("\n");

			// A multi-objective run writes one extra value per component objective after the
			// overall objective, so the pad count grows to match.
			if (engine.GetObjective() is COptQuestMultiObjective)
			{
				COptQuestMultiObjective multiObjective = (COptQuestMultiObjective)engine.GetObjective();
				HeaderColumnOffset = HeaderColumnOffset + multiObjective.objectives.Count;
			}

			file.Write(optQuestVersion.ToString());
		}

		internal virtual void Close()
		{
			file.Close();
		}

		/// <summary>
		/// Builds one row in WriteHeader's column order: flags, iteration, feasibility, objective
		/// values, requirement values, constraint left-hand sides, user-controlled variables, other
		/// variables, then optional diagnostics. For example, a rejected, feasible solution from
		/// iteration 7 that is also the elite best, with a single objective of 3.5, starts as
		/// "R*,7,,3.5,".
		/// </summary>
		internal virtual void WriteSolution(Solution sol)
		{
			// The lock also makes the pending-header check and the header write happen once even
			// with several callers.
			lock (this)
			{
				if (headerPending)
				{
					WriteHeader();
				}

				if (file == null)
				{
					return;
				}
				StringBuilder buffer = new StringBuilder();

				// The flags cell collects R for rejected, P for on the frontier of a frontier
				// objective, and * for the elite best; any combination can appear, and an empty
				// cell means none.
				if (sol.isRejected())
				{
					buffer.Append("R");
				}
				if (engine.GetObjective() is COptQuestFrontierMultiObjective && ((COptQuestFrontierMultiObjective)engine.GetObjective()).IsOnFrontier(sol))
				{
					buffer.Append("P");
				}
				// The elite best is matched by iteration number, not by reference.
				if (engine.GetEliteBest() != null && sol.getIteration() == engine.GetEliteBest().getIteration())
				{
					buffer.Append("*");
				}
				buffer.Append(",");
				buffer.Append(Convert.ToString(sol.getIteration())).Append(",");
				// Feasible rows leave this column empty and infeasible ones write infeas; if the
				// feasibility check throws a COptQuestException the column is left empty too.
				try
				{
					if (sol.isFeasible())
					{
						buffer.Append(",");
					}
					else
					{
						buffer.Append("infeas,");
					}
				}
				catch (COptQuestException)
				{
					buffer.Append(",");
				}
				double decisionVariableSum;

				// For a multi-objective run the overall value comes first and each component's
				// value follows in list order, matching the names in WriteHeader.
				if (engine.GetObjective() is COptQuestMultiObjective)
				{
					buffer.Append(Convert.ToString(sol.getObjectiveValue(), CultureInfo.InvariantCulture)).Append(",");
					using (List<COptQuestSingleObjective>.Enumerator definitionEnumerator = ((COptQuestMultiObjective)engine.GetObjective()).objectives.GetEnumerator())
					{
						com.qualavan.optquest.COptQuestSingleObjective objective;
						while (definitionEnumerator.MoveNext())
						{
							objective = definitionEnumerator.Current;
							buffer.Append(Convert.ToString(sol.getObjectiveValue(objective), CultureInfo.InvariantCulture)).Append(",");
						}
					}
				}
				else

				{
					buffer.Append(Convert.ToString(sol.getObjectiveValue(), CultureInfo.InvariantCulture)).Append(",");
				}

				// Requirement values and then constraint left-hand-side values follow, each in the
				// engine's list order.
				using (IEnumerator<COptQuestRequirement> definitionEnumerator = engine.GetRequirements().GetEnumerator())
				{
					COptQuestRequirement requirement;
					while (definitionEnumerator.MoveNext())
					{
						requirement = definitionEnumerator.Current;
						buffer.Append(Convert.ToString(sol.getRequirementValue(requirement), CultureInfo.InvariantCulture)).Append(",");
					}
				}
				using (IEnumerator<COptQuestConstraint> definitionEnumerator = engine.GetConstraints().GetEnumerator())
				{
					COptQuestConstraint constraint;
					while (definitionEnumerator.MoveNext())
					{
						constraint = definitionEnumerator.Current;
						buffer.Append(Convert.ToString(constraint.getLHSValue(sol), CultureInfo.InvariantCulture)).Append(",");
					}
				}
				// User-controlled variables get their own pass so they form a block ahead of all
				// other variables, the same split WriteHeader uses.
				using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
				{
					COptQuestVariable theVariable;
					while (defEenum.MoveNext())
					{
						theVariable = defEenum.Current;
						if (theVariable is COptQuestUserControlledVariable)
						{
							buffer.Append(Convert.ToString(sol.getVariableValue(theVariable), CultureInfo.InvariantCulture)).Append(",");
						}
					}
				}
				// Only the values written in the next pass are summed; user-controlled and
				// or-constraint variables are left out of both.
				decisionVariableSum = 0.0;
				using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
				{
					COptQuestVariable theVariable;
					while (defEenum.MoveNext())
					{
						theVariable = defEenum.Current;
						if (theVariable is COptQuestUserControlledVariable || theVariable is OrConstraintVariable)
						{
							continue;
						}

						buffer.Append(Convert.ToString(sol.getVariableValue(theVariable), CultureInfo.InvariantCulture)).Append(",");
						decisionVariableSum += sol.getVariableValue(theVariable);
					}
				}

				// Diagnostic cells are written only when diagnostics are shown, the same condition
				// that adds the trailing header names.
				if (SearchEngine.DiagnosticsHidden == false)
				{
					// The penalized objective has a cell only when there is at least one
					// requirement.
					if (engine.GetRequirements().Count > 0)
					{
						buffer.Append(Convert.ToString(sol.getPenalizedObjectiveValue(), CultureInfo.InvariantCulture)).Append(",");
					}

					if (sol.getSolutionInfo() != null)
					{
						buffer.Append(sol.getSolutionInfo().Describe());
					}

					if (engine.GetObjective() is COptQuestFrontierMultiObjective)
					{
						buffer.Append(",");
						buffer.Append(sol.getMultiObjectiveComponentsCsv());
					}
					// When the engine reports AllBinary, the sum of the variable values written in
					// the second variable pass is appended as a final cell.
					if (engine.AllBinary == true)
					{

						buffer.Append("," + decisionVariableSum);
					}
				}

				buffer.Append("\n");
				file.Write(buffer.ToString());
			}

		}

		/// <summary>
		/// Writes three lines: an iteration line, a name line and a type line. The iteration line
		/// is empty when the limit equals SearchEngine.DefaultMaxIterations and otherwise reads,
		/// for a limit of 500, "Iterations,500,". With no file held it returns at once and the
		/// header stays pending.
		/// </summary>
		private void WriteHeader()
		{
			if (file == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();


			if (engine.GetIterationLimit() == SearchEngine.DefaultMaxIterations)
			{
				sb.Append("\n");
			}
			else
			{
				sb.Append("Iterations,");
				sb.Append(Convert.ToString(engine.GetIterationLimit()) + ",");

				sb.Append("\n");
			}
			// Names begin with the fixed cells every row has: flags, iteration, feasibility and
			// the overall objective.
			sb.Append("#New best, Iteration, Feasible,");
			sb.Append("Objective,");

			// Each group restarts its fallback counter at 1 and advances it only for unnamed
			// items, so objectives named "", "Cost", "" are labelled Obj1, Cost, Obj2; the other
			// groups add a space, as in "Req 1".
			int count = 1;
			string name;
			if (engine.GetObjective() is COptQuestMultiObjective)
			{
				using (List<COptQuestSingleObjective>.Enumerator definitionEnumerator = ((COptQuestMultiObjective)engine.GetObjective()).objectives.GetEnumerator())
				{
					COptQuestSingleObjective objective;
					while (definitionEnumerator.MoveNext())
					{
						objective = definitionEnumerator.Current;
						name = objective.GetName();
						if (name.Length == 0)
						{
							name = "Obj" + count;
							count++;
						}
						sb.Append(name).Append(",");
					}
				}
			}

			count = 1;
			using (IEnumerator<COptQuestRequirement> definitionEnumerator = engine.GetRequirements().GetEnumerator())
			{
				COptQuestRequirement requirement;
				while (definitionEnumerator.MoveNext())
				{
					requirement = definitionEnumerator.Current;
					name = requirement.GetName();
					if (name.Length == 0)
					{
						name = "Req " + count;
						count = count + 1;
					}
					sb.Append(name).Append(",");
				}
			}
			count = 1;
			using (IEnumerator<COptQuestConstraint> definitionEnumerator = engine.GetConstraints().GetEnumerator())
			{
				COptQuestConstraint constraint;
				while (definitionEnumerator.MoveNext())
				{
					constraint = definitionEnumerator.Current;
					name = constraint.GetName();
					if (name.Length == 0)
					{
						name = "Con " + count;
						count++;
					}
					sb.Append(name).Append(",");
				}
			}
			// User-controlled variable names come first, then the other variables without
			// or-constraint variables, matching the value order in WriteSolution.
			count = 1;
			using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
			{
				COptQuestVariable theVariable;
				while (defEenum.MoveNext())
				{
					theVariable = defEenum.Current;
					if (theVariable is COptQuestUserControlledVariable)
					{
						name = theVariable.GetName();
						if (name.Length == 0)
						{
							name = "User " + count;
							count++;
						}
						sb.Append(name).Append(",");
					}
				}
			}
			count = 1;
			using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
			{
				COptQuestVariable theVariable;
				while (defEenum.MoveNext())
				{
					theVariable = defEenum.Current;
					if (theVariable is COptQuestUserControlledVariable || theVariable is OrConstraintVariable)
					{
						continue;
					}

					name = theVariable.GetName();
					if (name.Length == 0)
					{
						name = "Var " + count;
						count++;
					}
					sb.Append(name).Append(",");
				}
			}

			// With diagnostics shown, a penalized name is added only when requirements exist,
			// followed by fixed labels for the algorithm and reference set details.
			if (SearchEngine.DiagnosticsHidden == false)
			{
				if (engine.GetRequirements().Count > 0)
				{
					sb.Append("penalized,");
				}

				sb.Append("Algorithm,");
				sb.Append("m_lIteration,");

				sb.Append("Refset position,");
				sb.Append("Reference solutions,");

				sb.Append("Refset");
			}
			sb.Append("\n");
			file.Write(sb.ToString());

			// The type line starts with empty cells past flags, iteration and feasibility, the
			// HeaderColumnOffset objective cells, and one each per requirement, constraint and
			// user-controlled variable, then describes each remaining variable.
			sb = new StringBuilder();
			sb.Append("#, , ,");
			for (int i = 0; i < this.HeaderColumnOffset; i++)
			{
				sb.Append(",");
			}
			for (int i = 0; i < engine.GetRequirements().Count; i++)
			{
				sb.Append(",");
			}
			for (int i = 0; i < engine.GetConstraintCount(); i++)
			{
				sb.Append(",");
			}
			using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
			{
				COptQuestVariable theVariable;
				while (defEenum.MoveNext())
				{
					theVariable = defEenum.Current;
					if (theVariable is COptQuestUserControlledVariable)
					{
						sb.Append(",");
					}
				}
			}

			using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
			{
				COptQuestVariable theVariable;
				while (defEenum.MoveNext())
				{
					theVariable = defEenum.Current;
					if (theVariable is COptQuestUserControlledVariable)
					{
						continue;
					}

					// Bounded types are written as, for example, "integer (0 10), ", and the
					// stepped types add the step size, as in "discrete (0 10 2), "; enumeration,
					// discount rate and permutation write only their name.
					if (theVariable is com.qualavan.optquest.COptQuestBinaryVariable)
					{
						sb.Append("binary (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestIntegerVariable)
					{
						sb.Append("integer (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestDesignVariable)
					{
						sb.Append("design (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));

						sb.Append(" ").Append(Convert.ToString(theVariable.GetStepSize(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}

					else if (theVariable is com.qualavan.optquest.COptQuestDiscreteVariable)
					{
						sb.Append("discrete (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));

						sb.Append(" ").Append(Convert.ToString(theVariable.GetStepSize(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestEnumerationVariable)
					{
						sb.Append("enumeration,");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestProjectVariable)
					{
						sb.Append("project (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetStepSize(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestContinuousVariable)
					{
						sb.Append("continuous (");
						sb.Append(Convert.ToString(theVariable.GetLowerBound(), CultureInfo.InvariantCulture));
						sb.Append(" ").Append(Convert.ToString(theVariable.GetUpperBound(), CultureInfo.InvariantCulture));
						sb.Append("), ");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestDiscountRateVariable)
					{
						sb.Append("discount rate,");
					}
					else if (theVariable is com.qualavan.optquest.COptQuestPermutationVariable)
					{
						sb.Append("permutation,");
					}
				}
			}

			sb.Append("\n");
			file.Write(sb.ToString());
			// Cleared only after every header line has been written.
			headerPending = false;
		}
	}
}
