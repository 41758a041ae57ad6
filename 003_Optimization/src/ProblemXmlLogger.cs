/*
 * Records a problem definition and the commands issued during optimization as XML in a text file.
 * The constructor writes the opening OptQuestProblem, Version and ProblemSetup elements.
 * LogProblem then writes the variables, constraints, requirements, objective, pending suggested
 * solutions and settings inside ProblemSetup, and LogOptimizationStarted closes that element.
 * Command records written through XmlCommand follow, LogPostOptimization opens PostOptimization,
 * and Close writes the closing tags and releases the file. Reopen attaches again in append mode
 * after Close, and most writers do nothing while no file is held.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.qualavan.optquest;
using com;
using System.Linq;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Globalization;

namespace Optimization
{
	/*****************************************************************************
	*  DESCRIPTION: This is an implementation of the LoggingFileWriter layer.
	*               The current implementation is an XML file format.  Other
	*               implementations may be a comma-separated file (CSV) or a
	*               database table.
	*****************************************************************************/

	internal class ProblemXmlLogger
	{
		private SearchEngine engine = null;
		private string problemFilePath = null;
		private TextFileHandler file = null;
		/// <summary>
		/// Set once PostOptimization has been opened and never reset, so that tag is written at
		/// most once, even after Reopen.
		/// </summary>
		private bool isClosed = false;

		/// <summary>
		/// Opens in TextFileHandler.ModeWrite, unlike Reopen's append mode, and leaves the root and
		/// setup elements open for LogProblem and LogOptimizationStarted.
		/// </summary>
		internal ProblemXmlLogger(SearchEngine definition, string filePath)
		{
			engine = definition;
			problemFilePath = filePath;
			file = new TextFileHandler(filePath, TextFileHandler.ModeWrite);

			StringBuilder xml = new StringBuilder(256);
			xml.Append(XmlHelper.OpenTag("OptQuestProblem"));

			xml.Append(XmlHelper.ElementWithValue("Version", COptQuestOptimization.GetVersion()));

			xml.Append(XmlHelper.OpenTag("ProblemSetup"));

			file.Write(xml.ToString());
		}

		internal virtual void LogPostOptimization()
		{
			if (file == null)
			{
				return;
			}

			// writeProblem() is the public call.  In some cases (multiproc), the internal call will be executed first, 
			// marking the problem file closed.  Public call may still try to write the end tag.  Check isClosed flag to avoid
			// duplicate closing tags in the file.
			if (isClosed)
			{
				return;
			}

			// Only the opening tag is written here; Close writes the matching end tag.
			StringBuilder sb = new StringBuilder(50);

			sb.Append(XmlHelper.OpenTag("PostOptimization"));

			// called only to mark file partially complete
			isClosed = true;

			file.Write(sb.ToString());
		}

		/// <summary>
		/// Writes the PostOptimization and OptQuestProblem end tags, closes the file and clears the
		/// field, so a second Close returns at once and Reopen can attach again.
		/// </summary>
		internal virtual void Close()
		{
			if (file == null)
			{
				return;
			}
			StringBuilder sb = new StringBuilder(50);
			sb.Append(XmlHelper.CloseTag("PostOptimization"));
			sb.Append(XmlHelper.CloseTag("OptQuestProblem"));

			file.Write(sb.ToString());

			file.Close();
			file = null;
		}

		/// <summary>
		/// Does nothing while a file is held; otherwise opens the same path in append mode so new
		/// entries follow what Close wrote.
		/// </summary>
		internal virtual void Reopen()
		{
			if (file != null)
			{
				return;
			}

			file = new TextFileHandler(problemFilePath, TextFileHandler.ModeAppend);
		}


		/// <summary>
		/// This writer and the ones below write the object's own toXML text unchanged and do
		/// nothing when no file is held.
		/// </summary>
		private void LogVariable(COptQuestVariable theVariable)
		{
			if (file == null)
			{
				return;
			}

			string xml;
			xml = theVariable.toXML();
			file.Write(xml);
		}

		/// <summary>
		/// The LogConstraint and LogRequirement overloads are picked by the argument's compile-time
		/// type.
		/// </summary>
		private void LogConstraint(COptQuestConstraint theConstraint)
		{
			if (file == null)
			{
				return;
			}

			string xmlText;
			xmlText = theConstraint.toXML();
			file.Write(xmlText);
		}

		private void LogConstraint(COptQuestStringConstraint theConstraint)
		{
			if (file == null)
			{
				return;
			}
			string xmlText;
			xmlText = theConstraint.toXML();
			file.Write(xmlText);
		}

		private void LogConstraint(COptQuestCompoundConstraint theConstraint)
		{
			if (file == null)
			{
				return;
			}
			string xmlText;
			xmlText = theConstraint.toXML();
			file.Write(xmlText);
		}

		private void LogRequirement(COptQuestRequirement theRequirement)
		{
			if (file == null)
			{
				return;
			}

			string xmlText = theRequirement.toXML();
			file.Write(xmlText);
		}

		private void LogRequirement(COptQuestOrRequirement theOrRequirement)
		{
			if (file == null)
			{
				return;
			}
			string xmlText;
			xmlText = theOrRequirement.toXML();
			file.Write(xmlText);
		}

		/// <summary>
		/// Writes one SuggestedSolution element with the iteration and, for each variable that is
		/// not user-controlled, a VariableID followed by its SuggestedValue, in the engine's
		/// variable order; invariant culture keeps a point as the decimal separator. It writes to
		/// the file directly, so a file must be held.
		/// </summary>
		internal virtual void LogSuggestedSolution(Solution suggested)
		{
			StringBuilder xmlBuffer = new StringBuilder(256);

			xmlBuffer.Append(XmlHelper.OpenTag("SuggestedSolution"));

			xmlBuffer.Append(XmlHelper.ElementWithValue("Iteration", Convert.ToString(suggested.getIteration())));

			// write out all the suggested variable values
			using (List<COptQuestVariable>.Enumerator k = engine.GetVariables().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestVariable variable;
				while (k.MoveNext())
				{
					variable = k.Current;
					if (variable is com.qualavan.optquest.COptQuestUserControlledVariable)
					{
						continue;
					}

					xmlBuffer.Append(XmlHelper.ElementWithValue("VariableID", Convert.ToString(variable.getID())));
					xmlBuffer.Append(XmlHelper.ElementWithValue("SuggestedValue", Convert.ToString(suggested.getVariableValue(variable), CultureInfo.InvariantCulture)));
				}
			}

			xmlBuffer.Append(XmlHelper.CloseTag("SuggestedSolution"));

			file.Write(xmlBuffer.ToString());
		}

		private void LogObjective(COptQuestObjective theObjective)
		{
			if (file == null)
			{
				return;
			}
			string xmlText;
			xmlText = theObjective.toXML();
			file.Write(xmlText);
		}

		/// <summary>
		/// Closes ProblemSetup, so it must follow LogProblem, and adds an XML comment marking the
		/// start of optimization.
		/// </summary>
		internal virtual void LogOptimizationStarted()
		{

			if (file == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder(50);
			sb.Append(XmlHelper.CloseTag("ProblemSetup"));
			sb.Append("<!--OptimizationStarted-->\n");
			file.Write(sb.ToString());
		}

		/// <summary>
		/// MaximumIterations is always written; every other setting appears only when it is
		/// switched on, positive, or different from the value it is compared against, such as 0.001
		/// for the objective precision.
		/// </summary>
		private void LogOptimizationSettings()
		{
			if (file == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder(512);
			sb.Append(XmlHelper.OpenTag("OptimizationSettings"));

			sb.Append(XmlHelper.ElementWithValue("MaximumIterations", Convert.ToString(engine.GetIterationLimit())));

			if (engine.MaximumTime > 0)
			{
				sb.Append(XmlHelper.ElementWithValue("MaximumTime", Convert.ToString(engine.MaximumTime)));
			}

			if (engine.SearchParameters.bAUTOSTOPCYCLES)
			{
				sb.Append(XmlHelper.ElementWithValue("AutoStopCyclesOn", "true"));
				sb.Append(XmlHelper.ElementWithValue("AutoStopCycles", Convert.ToString(engine.SearchParameters.AUTOSTOPCYCLES)));
			}

			if (engine.SearchParameters.bAUTOSTOPPERCENTIMPROVE)
			{
				sb.Append(XmlHelper.ElementWithValue("AutoStopPercentImproveOn", "true"));
				sb.Append(XmlHelper.ElementWithValue("NumberSolutions", Convert.ToString(engine.SearchParameters.AUTOSTOPNUMSOLUTIONS)));
				sb.Append(XmlHelper.ElementWithValue("PercentImprove", Convert.ToString(engine.SearchParameters.AUTOSTOPPERCENTIMPROVE, CultureInfo.InvariantCulture)));
			}

			if (engine.UserControlledStop)
			{
				sb.Append(XmlHelper.ElementWithValue("UserStop", "true"));
			}

			// RepeatableParallel is recorded only together with an evaluator count above 1.
			if (engine.GetEvaluatorCount() > 1)
			{
				sb.Append(XmlHelper.ElementWithValue("ParallelEvaluators", Convert.ToString(engine.GetEvaluatorCount())));
				if (engine.IsSemaphoreDisabled())
				{
					sb.Append(XmlHelper.ElementWithValue("RepeatableParallel", "true"));
				}
			}

			if (engine.StopOnSuccessfulMILP)
			{
				sb.Append(XmlHelper.ElementWithValue("StopOnSuccessfulLP", "true"));
			}


			// Replication bounds are grouped inside their own ReplicationSettings element.
			if (engine.UseReplications)
			{
				sb.Append(XmlHelper.OpenTag("ReplicationSettings"));
				sb.Append(XmlHelper.ElementWithValue("MinimumReplications", Convert.ToString(engine.GetReplicationSettings().GetMinReplications())));
				sb.Append(XmlHelper.ElementWithValue("MaximumReplications", Convert.ToString(engine.GetReplicationSettings().GetMaxReplications())));
				sb.Append(XmlHelper.CloseTag("ReplicationSettings"));
			}

			if (engine.IsInfeasibilityIndexUsed())
			{
				sb.Append(XmlHelper.ElementWithValue("UseInfeasibilityIndex", "true"));
			}

			if (engine.SearchParameters.bHANDLE_NONLINEAR)
			{
				sb.Append(XmlHelper.ElementWithValue("HandleNonLinear", "true"));
			}

			if (0.001 != engine.SearchParameters.STARTING_OBJECTIVE_PRECISION)
			{
				sb.Append(XmlHelper.ElementWithValue("ObjectivePrecision", Convert.ToString(engine.SearchParameters.STARTING_OBJECTIVE_PRECISION, CultureInfo.InvariantCulture)));
			}
			if (0.01 != engine.SearchParameters.STARTING_VARIABLE_PRECISION)
			{
				sb.Append(XmlHelper.ElementWithValue("StartingVariablePrecision", Convert.ToString(engine.SearchParameters.STARTING_VARIABLE_PRECISION, CultureInfo.InvariantCulture)));
			}
			if (1e-08 != engine.SearchParameters.ENDING_VARIABLE_PRECISION)
			{
				sb.Append(XmlHelper.ElementWithValue("EndingVariablePrecision", Convert.ToString(engine.SearchParameters.ENDING_VARIABLE_PRECISION, CultureInfo.InvariantCulture)));
			}

			if (engine.SearchParameters.bPORTFOLIOALGORITHMS)
			{
				sb.Append(XmlHelper.ElementWithValue("UsePortfolioAlgorithms", "true"));
			}

			if (engine.UserControlledVariableConstraint)
			{
				sb.Append(XmlHelper.ElementWithValue("UserControlledVariableConstraint", "true"));
			}

			sb.Append(XmlHelper.CloseTag("OptimizationSettings"));

			file.Write(sb.ToString());
		}


		/// <summary>
		/// Records which string constraint changed and the engine iteration at which it changed.
		/// </summary>
		internal virtual void LogChangeVariableConstraint(COptQuestStringConstraint stringConstraint)
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("ChangeVariableConstraint");

			elem.AddParameter("Iteration", Convert.ToString(engine.CurrentIteration));
			elem.AddParameter("ConstraintID", Convert.ToString(stringConstraint.getID()));
			file.Write(elem.ToXml());
		}

		internal virtual void LogOptimizeAdditional()
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("OptimizeAdditional");
			file.Write(elem.ToXml());
		}


		/// <summary>
		/// Each command record is one XmlCommand element whose parameters are passed as strings,
		/// e.g. SetAdditionalIterations with AdditionalIterations set to 50.
		/// </summary>
		internal virtual void LogSetAdditionalIterations(int iterations)
		{
			if (file == null)
			{
				return;
			}
			XmlCommand elem = new XmlCommand("SetAdditionalIterations");
			elem.AddParameter("AdditionalIterations", Convert.ToString(iterations));
			file.Write(elem.ToXml());
		}

		internal virtual void LogSetAdditionalTime(int seconds)
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("SetAdditionalTime");
			elem.AddParameter("AdditionalTime", Convert.ToString(seconds));
			file.Write(elem.ToXml());

		}

		internal virtual void LogSetAdditionalReplications(int numReplications)
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("SetAdditionalReplications");

			elem.AddParameter("AdditionalReplications", Convert.ToString(numReplications));

			file.Write(elem.ToXml());
		}

		internal virtual void LogStopOptimization()
		{

			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("StopOptimization");
			file.Write(elem.ToXml());
		}

		internal virtual void LogContinueOptimize()
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("ContinueOptimize");

			file.Write(elem.ToXml());

		}

		internal virtual void LogCheckOptimization()
		{
			if (file == null)
			{
				return;
			}

			XmlCommand elem = new XmlCommand("CheckOptimization");
			file.Write(elem.ToXml());

		}


		/// <summary>
		/// Both overloads write the same RemoveConstraint element with the constraint's ID, one for
		/// plain and one for string constraints.
		/// </summary>
		internal virtual void LogRemoveConstraint(COptQuestConstraint constraint)
		{
			if (file == null)
			{
				return;
			}
			XmlCommand elem = new XmlCommand("RemoveConstraint");
			elem.AddParameter("ConstraintID", Convert.ToString(constraint.getID()));
			file.Write(elem.ToXml());
		}

		internal virtual void LogRemoveConstraint(COptQuestStringConstraint constraint)
		{
			if (file == null)
			{
				return;
			}
			XmlCommand elem = new XmlCommand("RemoveConstraint");
			elem.AddParameter("ConstraintID", Convert.ToString(constraint.getID()));
			file.Write(elem.ToXml());
		}


		/// <summary>
		/// Writes the definition in a fixed order: variables, the discount rate variable,
		/// constraints, string constraints, or-constraints, requirements, or-requirements, the
		/// objective, pending suggested solutions, then settings. It must run between the
		/// constructor and LogOptimizationStarted for its elements to land inside ProblemSetup.
		/// </summary>
		internal virtual void LogProblem()
		{
			using (List<COptQuestVariable>.Enumerator defEenum = engine.GetVariables().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestVariable theVariable;
				while (defEenum.MoveNext())
				{
					theVariable = defEenum.Current;
					this.LogVariable(theVariable);
				}
			}

			// The discount rate variable is written after the variable list when the engine
			// reports one.
			if (engine.HasDiscountRateVariable)
			{
				this.LogVariable(engine.DiscountRateVariable);
			}

			using (IEnumerator<COptQuestConstraint> definitionEnumerator = engine.GetConstraints().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestConstraint theConstraint;
				while (definitionEnumerator.MoveNext())
				{
					theConstraint = definitionEnumerator.Current;
					this.LogConstraint(theConstraint);
				}
			}

			using (IEnumerator<COptQuestStringConstraint> scenEnum = engine.StringConstraints.GetEnumerator())
			{
				com.qualavan.optquest.COptQuestStringConstraint constraint;
				while (scenEnum.MoveNext())
				{
					constraint = scenEnum.Current;
					this.LogConstraint(constraint);
				}
			}

			using (IEnumerator<COptQuestOrConstraint> definitionEnumerator = engine.GetOrConstraints().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestOrConstraint orConstraint;
				while (definitionEnumerator.MoveNext())
				{
					orConstraint = definitionEnumerator.Current;
					// The cast makes overload resolution pick the compound-constraint
					// LogConstraint.
					this.LogConstraint((COptQuestCompoundConstraint)orConstraint);
				}
			}

			using (IEnumerator<COptQuestRequirement> enumerator = engine.GetRequirements().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestRequirement req;
				while (enumerator.MoveNext())
				{
					req = enumerator.Current;
					LogRequirement(req);
				}
			}

			using (IEnumerator<COptQuestOrRequirement> enumerator = engine.GetOrRequirements().GetEnumerator())
			{
				com.qualavan.optquest.COptQuestOrRequirement orReq;
				while (enumerator.MoveNext())
				{
					orReq = enumerator.Current;
					LogRequirement(orReq);
				}
			}

			this.LogObjective(engine.GetObjective());
			using (IEnumerator<Solution> iterator = engine.PendingSuggestedSolutions.GetEnumerator())
			{
				Solution suggested;
				while (iterator.MoveNext())
				{
					suggested = iterator.Current;
					this.LogSuggestedSolution(suggested);
				}
			}

			LogOptimizationSettings();
		}
	}
}
