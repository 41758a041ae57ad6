using System;
namespace Optimization
{

	/// <summary>
	/// This class is used to generate the xml format for the problem setup
	/// </summary>
	internal class XmlTags
	{
		/// <summary>
		/// Tag for the entire optquest problem </summary>
		internal const string OptQuestProblem = "OptQuestProblem";
		/// <summary>
		/// Tag for the problem definition </summary>
		internal const string ProblemSetup = "ProblemSetup";
		/// <summary>
		/// Tag for the optimized solution </summary>
		internal const string PostOptimization = "PostOptimization";
		/// <summary>
		/// Tag for the version of the problem </summary>
		internal const string Version = "Version";
		/// <summary>
		/// Tag for a decision variable </summary>
		internal const string DecisionVariable = "DecisionVariable";
		/// <summary>
		/// Tag for an objective </summary>
		internal const string Objective = "Objective";
		/// <summary>
		/// Tag for a multiobjective </summary>
		internal const string MultiObjective = "MultiObjective";
		/// <summary>
		/// Tag for a multiobjective name </summary>
		internal const string MultiObjectiveName = "MultiObjectiveName";
		/// <summary>
		/// Tag for a constraint </summary>
		internal const string Constraint = "Constraint";
		/// <summary>
		/// Tag for a string constraint </summary>
		internal const string StringConstraint = "StringConstraint";
		/// <summary>
		///  Tag for an or constraint </summary>
		internal const string OrConstraint = "OrConstraint";
		/// <summary>
		/// Tag for a resource constraint </summary>
		internal const string ResourceConstraint = "ResourceConstraint";
		/// <summary>
		/// Tag for a requirement </summary>
		internal const string Requirement = "Requirement";
		/// <summary>
		/// Tag for the or requirement </summary>
		internal const string OrRequirement = "OrRequirement";
		/// <summary>
		/// Tag for the optimization settings </summary>
		internal const string OptimizationSettings = "OptimizationSettings";
		/// <summary>
		/// Tag for the suggested solution </summary>
		internal const string SuggestedSolution = "SuggestedSolution";
		/// <summary>
		/// Tag for the confidence settings </summary>
		internal const string ConfidenceSettings = "ConfidenceSettings";
		/// <summary>
		/// Attribute for the type </summary>
		internal const string Type = "Type";
		/// <summary>
		/// Attribute for the name </summary>
		internal const string Name = "Name";
		/// <summary>
		/// Attribute for the step size </summary>
		internal const string StepSize = "StepSize";
		/// <summary>
		/// Attribute for the lower bound </summary>
		internal const string LowerBound = "LowerBound";
		/// <summary>
		/// Attribute for the upper bound </summary>
		internal const string UpperBound = "UpperBound";
		/// <summary>
		/// Attribute for the variabble id </summary>
		internal const string VariableID = "VariableID";
		/// <summary>
		/// Attribute for the exclusive bounds within permutation variable </summary>
		internal const string ExclusiveRange = "ExclusiveRange";
		/// <summary>
		/// Attribute for the exclusive lower bound within permutation variable </summary>
		internal const string ExclusiveLowerBound = "ExclusiveLowerBound";
		/// <summary>
		/// Attribute for the exclusive upper bound within permutation variable </summary>
		internal const string ExclusiveUpperBound = "ExclusiveUpperBound";
		/// <summary>
		/// Attribute for the discount rate </summary>
		internal const string DiscountRate = "DiscountRate";
		/// <summary>
		/// Attribute for the constraint id </summary>
		internal const string ConstraintID = "ConstraintID";
		/// <summary>
		/// Attribute for the cofficient </summary>
		internal const string Coefficient = "Coefficient";
		/// <summary>
		/// Attribute for the equation </summary>
		internal const string Equation = "Equation";
		/// <summary>
		/// Attribute for the rhs value </summary>
		internal const string RHSValue = "RHSValue";
		/// <summary>
		/// Attribute for the direction </summary>
		internal const string ObjectiveDirection = "ObjectiveDirection";
		/// <summary>
		/// Attribute for the staitstic </summary>
		internal const string Statistic = "Statistic";
		/// <summary>
		/// Attribute for the staitstic value </summary>
		internal const string StatisticValue = "StatisticValue";
		/// <summary>
		/// Attribute for the measure </summary>
		internal const string Measure = "Measure";
		/// <summary>
		/// Attribute for the number of bins </summary>
		internal const string NumberOfPeriods = "NumberOfPeriods";
		/// <summary>
		/// Attribute for the number of observations </summary>
		internal const string NumberOfObservations = "NumberOfObservations";
		/// <summary>
		/// Attribute for the period observations </summary>
		internal const string PeriodObservations = "PeriodObservations";
		/// <summary>
		/// Attribute for the bin number </summary>
		internal const string Period = "Period";
		/// <summary>
		/// Attribute for the bin observations </summary>
		internal const string Observations = "Observations";
		/// <summary>
		/// Attribute for the maximum iterations </summary>
		internal const string MaximumIterations = "MaximumIterations";
		/// <summary>
		/// Attribute for the maximum time </summary>
		internal const string MaximumTime = "MaximumTime";
		/// <summary>
		/// Attribute for the autostop cycles </summary>
		internal const string AutoStopCyclesOn = "AutoStopCyclesOn";
		/// <summary>
		/// Attribute for the autostop cycles limit </summary>
		internal const string AutoStopCycles = "AutoStopCycles";
		/// <summary>
		/// Attribute for the autostop improvement limit </summary>
		internal const string AutoStopPercentImproveOn = "AutoStopPercentImproveOn";
		/// <summary>
		/// Attribute for the number of solutions for tunolimit </summary>
		internal const string NumberSolutions = "NumberSolutions";
		/// <summary>
		/// Attribute for the percent improvement for tuno limit </summary>
		internal const string PercentImprove = "PercentImprove";
		/// <summary>
		/// Attribute for the user stop </summary>
		internal const string UserStop = "UserStop";
		/// <summary>
		/// Attribute for the stop on successful lp </summary>
		internal const string StopOnSuccessfulLP = "StopOnSuccessfulLP";
		/// <summary>
		/// Attribute for the number of threads </summary>
		internal const string ParallelEvaluators = "ParallelEvaluators";
		/// <summary>
		/// Attribute for the repeatable parallel </summary>
		internal const string RepeatableParallel = "RepeatableParallel";
		/// <summary>
		/// Attribute for the enumeration values </summary>
		internal const string EnumerationValues = "EnumerationValues";
		/// <summary>
		/// Tag for the replication settings </summary>
		internal const string ReplicationSettings = "ReplicationSettings";
		/// <summary>
		/// Attribute for the minimum replications </summary>
		internal const string MinimumReplications = "MinimumReplications";
		/// <summary>
		/// Attribute for the maxiumum replications </summary>
		internal const string MaximumReplications = "MaximumReplications";
		/// <summary>
		/// Attribute for the infeasibility index </summary>
		internal const string UseInfeasibilityIndex = "UseInfeasibilityIndex";
		/// <summary>
		/// Attribute for the nonlinear settings </summary>
		internal const string HandleNonLinear = "HandleNonLinear";
		/// <summary>
		/// Attribute for the portfolio algorithms </summary>
		internal const string UsePortfolioAlgorithms = "UsePortfolioAlgorithms";
		/// <summary>
		/// Attribute for the user controlled variable constraint </summary>
		internal const string UserControlledVariableConstraint = "UserControlledVariableConstraint";
		/// <summary>
		/// Attribute for the iteration </summary>
		internal const string Iteration = "Iteration";
		/// <summary>
		/// Attribute for a suggested solution </summary>
		internal const string SuggestedValue = "SuggestedValue";
		/// <summary>
		/// Attribute for the confiedence type </summary>
		internal const string ConfidenceType = "ConfidenceType";
		/// <summary>
		/// Attribute for the confidence level </summary>
		internal const string ConfidenceLevel = "ConfidenceLevel";
		/// <summary>
		/// Attribute for the confidence error percent </summary>
		internal const string ConfidenceErrorPercent = "ConfidenceErrorPercent";
		/// <summary>
		/// Attribute for the objective precision </summary>
		internal const string ObjectivePrecision = "ObjectivePrecision";
		/// <summary>
		/// Attribute for the starting variable precision </summary>
		internal const string StartingVariablePrecision = "StartingVariablePrecision";
		/// <summary>
		/// Attribute for the ending variable precision </summary>
		internal const string EndingVariablePrecision = "EndingVariablePrecision";
		/// <summary>
		/// Attribute for the optimization start </summary>
		internal const string OptimizationStarted = "OptimizationStarted";
		/// <summary>
		/// Attribute for the optimization end </summary>
		internal const string OptimizationEnded = "OptimizationEnded";
		/// <summary>
		/// Tag for the command type </summary>
		internal const string Command = "Command";
		/// <summary>
		/// Tag for the paramters of command </summary>
		internal const string Parameters = "Parameters";
		/// <summary>
		/// Command type is optimize additional </summary>
		internal const string OptimizeAdditional = "OptimizeAdditional";
		/// <summary>
		/// Command type is set additional iterations </summary>
		internal const string SetAdditionalIterations = "SetAdditionalIterations";
		/// <summary>
		/// Command type is set additionail time </summary>
		internal const string SetAdditionalTime = "SetAdditionalTime";
		/// <summary>
		/// Attribute for additional iterations </summary>
		internal const string AdditionalIterations = "AdditionalIterations";
		/// <summary>
		/// Attribute for the additional time </summary>
		internal const string AdditionalTime = "AdditionalTime";
		/// <summary>
		/// Command type is set additional replications </summary>
		internal const string SetAdditionalReplications = "SetAdditionalReplications";
		/// <summary>
		/// Attribute for the additional replications </summary>
		internal const string AdditionalReplications = "AdditionalReplications";
		/// <summary>
		/// Command type is set user controlled variable constraint </summary>
		internal const string SetUserControlledVariableConstraint = "SetUserControlledVariableConstraint";
		/// <summary>
		/// Command type is change variable constraint </summary>
		internal const string ChangeVariableConstraint = "ChangeVariableConstraint";
		/// <summary>
		/// Command type is ranking and selection </summary>
		internal const string RankAndSelect = "RankAndSelect";
		/// <summary>
		/// Attribute for the top n solutions </summary>
		internal const string TopNSolutions = "TopNSolutions";
		/// <summary>
		/// Attribute for the indifference zone </summary>
		internal const string IndifferenceZone = "IndifferenceZone";
		/// <summary>
		/// Attribute for the correct probability </summary>
		internal const string CorrectProbability = "CorrectProbability";
		/// <summary>
		/// Command type is iteration solution </summary>
		internal const string IterationSolution = "IterationSolution";
		/// <summary>
		/// Command type is stop optimization </summary>
		internal const string StopOptimization = "StopOptimization";
		/// <summary>
		/// Command type is continue optimization </summary>
		internal const string ContinueOptimize = "ContinueOptimize";
		/// <summary>
		/// Command type is check optimization </summary>
		internal const string CheckOptimization = "CheckOptimization";
		/// <summary>
		/// Command type is remove constraint </summary>
		internal const string RemoveConstraint = "RemoveConstraint";
	}

	/// <summary>
	/// This class conatins utility methods for the xml formatting of
	/// the problem setup.
	/// </summary>
	internal class XmlHelper
	{

		/// <summary>
		/// Convert the value to the string value giving proper tags
		/// before and after the value.  Syntax is &lt;tag&gt;value&lt;/tag&gt;. </summary>
		/// <param name="tag"> tag to be used </param>
		/// <param name="value"> value to be converted to string </param>
		/// <returns> formatted string with tag and value information </returns>
		internal static string ElementWithValue(string tag, string value)
		{
			System.Text.StringBuilder tempStr = new System.Text.StringBuilder();
			// Neither tag nor value is escaped here. EscapeXml is a separate step.
			tempStr.Append("<" + tag + ">");
			tempStr.Append(value);
			tempStr.Append("</" + tag + ">");
			// Each element ends with a newline, as do OpenTag and CloseTag, so the output has one
			// element per line. ElementWithValue("Type", "Run") gives "<Type>Run</Type>\n".
			tempStr.Append("\n");
			return tempStr.ToString();
		}

		/// <summary>
		/// Adds a "&gt;" symbol to the given tag so the sgml support
		/// is added for the current tag.  The result would be "&lt;tag&gt;" </summary>
		/// <param name="tag"> tag used to add start sgml entity </param>
		/// <returns> start sgml entity for the given tag </returns>
		internal static string OpenTag(string tag)
		{
			// OpenTag("Command") gives "<Command>\n".
			return "<" + tag + ">\n";
		}

		/// <summary>
		/// Adds a "&lt;" symbol to the given tag so the sgml support
		/// is added for the current tag.  The result would be "&lt;/tag&gt;" </summary>
		/// <param name="tag"> tag used to add end sgml entity </param>
		/// <returns> end sgml entity for the given tag </returns>
		internal static string CloseTag(string tag)
		{
			// CloseTag("Command") gives "</Command>\n".
			return "</" + tag + ">\n";
		}

		/// <summary>
		/// Convert the text so there is no &amp;, &lt; or &gt; symbols in them.  These symbols
		/// would cause the xml loader problems.
		/// </summary>
		/// <param name="text"> text to be converted </param>
		/// <returns> converted text that has &amp;amp;, &amp;lt; and &amp;gt; symbols instead of &amp;, &lt; and &gt; </returns>
		internal static string EscapeXml(string text)
		{
			// & is replaced first. Otherwise the & in each new &lt; or &gt; would be turned into
			// &amp;lt; or &amp;gt;. "a<b&c" becomes "a&lt;b&amp;c". Quotes are left as they are.
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		/// <summary>
		/// Creates a name entity string for the given name.  The formatting
		/// will be based upon if the name is empty or not.  It uses
		/// the ElementWithValue method to create the string. </summary>
		/// <param name="name"> variable/constraint name </param>
		/// <returns> formatted string based on the name given or empty string. </returns>
		internal static string NamedElement(string name)
		{
			// An empty name yields no element at all. A null name throws on Length.
			if (name.Length > 0)
			{
				return ElementWithValue(XmlTags.Name, name);
			}
			else
			{
				return "";
			}
		}
	}
}
