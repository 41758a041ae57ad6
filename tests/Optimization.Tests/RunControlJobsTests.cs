using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.qualavan.optquest;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>A client that holds each solution until EvaluateEvent(-1) says every evaluator is busy.</summary>
	internal class HoldingListener : IOptQuestEvents
	{
		internal OptQuestServer Server = new OptQuestServer();
		internal Func<int, double> Objective;
		internal int ObjectiveId, MostHeld, AllBusy, Monitored;
		readonly List<int> held = new List<int>();

		internal HoldingListener()
		{
			Server.AddListener(this);
		}

		public void EvaluateEvent(int solutionID)
		{
			if (solutionID >= 0)
			{
				Server.SetSolutionObjectiveValue(solutionID, ObjectiveId, Objective(solutionID));
				held.Add(solutionID);
				MostHeld = Math.Max(MostHeld, held.Count);
				return;
			}
			AllBusy++;
			foreach (int id in held)
				Server.EvaluateComplete(id);
			held.Clear();
		}

		public void MonitorStatusEvent(int solutionID) { Monitored++; }

		public void EfficientFrontierEvent(int solutionID) { }
	}

	public class SuggestedSolutionsJob
	{
		[Fact]
		public void SuggestedSolutionsComeFirstAndARejectedOneIsNeverBest()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			int y = l.Server.AddContinuousVariable("y", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			int optimum = l.Server.CreateSolution();
			l.Server.SetSolutionVariableValue(optimum, x, 1);
			l.Server.SetSolutionVariableValue(optimum, y, -2);
			l.Server.AddSuggestedSolution(optimum);
			int origin = l.Server.CreateSolution();
			l.Server.SetSolutionVariableValue(origin, x, 0);
			l.Server.SetSolutionVariableValue(origin, y, 0);
			l.Server.AddSuggestedSolution(origin);
			var seen = new Dictionary<int, (double, double)>();
			l.Objective = s =>
			{
				seen[s] = (l.Value(s, x), l.Value(s, y));
				if (s == 1)
					l.Server.RejectSolution(s);
				return Math.Pow(l.Value(s, x) - 1, 2) + Math.Pow(l.Value(s, y) + 2, 2);
			};
			l.Optimize(40);
			Assert.Equal((1.0, -2.0), seen[1]);
			Assert.Equal((0.0, 0.0), seen[2]);
			int best = l.Server.GetBestSolution();
			Assert.NotEqual(1, best);
			Assert.True(l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId) > 0);
			Assert.Equal(40, l.Server.GetNumberofCompletedIterations());
			Assert.Equal(39, l.Server.GetNumberOfFeasibleSolutions() + l.Server.GetNumberOfInfeasibleSolutions());
			Assert.False(l.Server.IsSolutionFeasible(1));
		}
	}

	public class RunControlJob
	{
		[Fact]
		public void AStoppedRunContinuesUntilTheTimeLimit()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			bool stopped = false;    // after the stop the next solution takes iteration 15 again
			l.Objective = s =>
			{
				if (s == 15 && !stopped)
				{
					stopped = true;
					l.Server.StopOptimization();
				}
				return Math.Abs(l.Value(s, x) - 2);
			};
			l.Optimize(40);
			Assert.Equal(8, l.Server.GetTerminationReason());
			Assert.Equal(14, l.Server.GetNumberofCompletedIterations());

			int limit = l.Server.GetElapsedTime() + 2;
			l.Server.SetMaximumTime(limit);
			l.Objective = s => { Thread.Sleep(100); return Math.Abs(l.Value(s, x) - 2); };
			l.Server.ContinueOptimize();
			Assert.Equal(7, l.Server.GetTerminationReason());
			Assert.InRange(l.Server.GetNumberofCompletedIterations(), 15, 39);
			Assert.True(l.Server.GetElapsedTime() >= limit);
			Assert.Equal(l.Server.GetNumberofCompletedIterations(), l.Monitored);
		}
	}

	public class AdditionalRunsJob
	{
		[Fact]
		public void AdditionalIterationsThenTimeThenAUserControlledStop()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Abs(l.Value(s, x) - 2);
			l.Optimize(20);
			l.Server.SetAdditionalIterations(10);
			l.Server.OptimizeAdditional();
			Assert.Equal(6, l.Server.GetTerminationReason());
			Assert.Equal(30, l.Server.GetNumberofCompletedIterations());

			l.Objective = s => { Thread.Sleep(20); return Math.Abs(l.Value(s, x) - 2); };
			l.Server.SetAdditionalTime(1);
			l.Server.OptimizeAdditional();
			Assert.Equal(7, l.Server.GetTerminationReason());
			Assert.Equal(1, l.Server.GetElapsedTime());
			int done = l.Server.GetNumberofCompletedIterations();
			Assert.True(done > 30);

			Assert.Equal("-15100", Assert.ThrowsAny<Exception>(() => l.Server.OptimizeAdditional()).Message);
			l.Server.SetUserControlledStop(true);
			l.Objective = s =>
			{
				if (s == done + 10)
					l.Server.StopOptimization();
				return Math.Abs(l.Value(s, x) - 2);
			};
			l.Server.OptimizeAdditional();
			Assert.Equal(8, l.Server.GetTerminationReason());
			Assert.Equal(done + 9, l.Server.GetNumberofCompletedIterations());
		}

		[Fact]
		public void AdditionalIterationsAfterAStopAreNotCutToASecond()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Abs(l.Value(s, x) - 2);
			l.Optimize(10);
			l.Server.StopOptimization();
			l.Server.SetAdditionalIterations(25);
			l.Objective = s => { Thread.Sleep(60); return Math.Abs(l.Value(s, x) - 2); };
			l.Server.OptimizeAdditional();
			Assert.Equal(6, l.Server.GetTerminationReason());
			Assert.Equal(35, l.Server.GetNumberofCompletedIterations());
		}
	}

	public class RemovedConstraintJob
	{
		[Fact]
		public void ARemovedConstraintKeepsTheSuggestionsAndResetsTheSearchOnlyOnce()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			int[] c = new int[2];
			for (int i = 0; i < 2; i++)
			{
				c[i] = l.Server.AddLEConstraint("c" + i, 100);
				l.Server.AddVariableToConstraint(c[i], x, 1);
			}
			l.Server.RemoveConstraint(c[0]);
			foreach (double value in new[] { 1.0, 2, 3 })
			{
				int suggested = l.Server.CreateSolution();
				l.Server.SetSolutionVariableValue(suggested, x, value);
				l.Server.AddSuggestedSolution(suggested);
			}
			var seen = new List<double>();
			l.Objective = s => { seen.Add(l.Value(s, x)); return Math.Abs(l.Value(s, x) - 2); };
			l.Optimize(10);
			Assert.Equal(new[] { 1.0, 2, 3 }, seen.Take(3));

			// removed between runs: the next model update rebuilds the model and resets the search, the one after does not
			l.Server.RemoveConstraint(c[1]);
			OptimizationWrapper wrapper = BehindLicence.Optimization(l.Server).Wrapper;
			SearchEngine context = BehindLicence.Context(wrapper);
			MethodInfo update = typeof(OptimizationWrapper).GetMethod("UpdateModel", BindingFlags.Instance | BindingFlags.NonPublic);
			update.Invoke(wrapper, null);
			Assert.False(context.IsEnumerationComplete);
			context.IsEnumerationComplete = true;
			update.Invoke(wrapper, null);
			Assert.True(context.IsEnumerationComplete);
		}
	}

	public class ParallelEvaluatorsJob
	{
		[Fact]
		public void ThreeEvaluatorsAreFilledBeforeTheListenerIsToldAllAreBusy()
		{
			HoldingListener l = new HoldingListener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			int y = l.Server.AddContinuousVariable("y", -5, 5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Pow(l.Server.GetSolutionVariableValue(s, x), 2) + Math.Pow(l.Server.GetSolutionVariableValue(s, y), 2);
			l.Server.SetEvaluate(3);
			l.Server.SetMaximumIterations(30);
			BehindLicence.Begin(l.Server);
			l.Server.Optimize();
			Assert.Equal(3, l.MostHeld);
			Assert.True(l.AllBusy >= 10);
			Assert.Equal(30, l.Server.GetNumberofCompletedIterations());
			Assert.Equal(30, l.Monitored);
			Assert.Equal(l.Server.GetBestSolution(), l.Server.GetNthBestSolution(1));
			double previous = double.MinValue;
			for (int n = 1; n <= 30; n++)
			{
				int id = l.Server.GetNthBestSolution(n);
				Assert.Equal(id, l.Server.GetIterationSolution(id));
				Assert.Equal(id, l.Server.GetSolutionIteration(id));
				double value = l.Server.GetSolutionObjectiveValue(id, l.ObjectiveId);
				Assert.True(value >= previous);
				previous = value;
			}
		}
	}

	public class RandomSeedJob
	{
		[Fact]
		public void TheSameSeedGivesTheSameSequenceAndAnotherSeedAnother()
		{
			int[] seeds = { 5, 5, 6 };
			var runs = new Listener[3];
			var sequences = new List<string>[3];
			for (int i = 0; i < 3; i++)
			{
				Listener l = runs[i] = new Listener();
				int[] n = Enumerable.Range(0, 6).Select(k => l.Server.AddIntegerVariable("n" + k, 0, 20)).ToArray();
				l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
				List<string> sequence = sequences[i] = new List<string>();
				l.Objective = s =>
				{
					sequence.Add(string.Join(",", n.Select(id => l.Value(s, id))));
					return n.Select((id, k) => (k + 1) * Math.Abs(l.Value(s, id) - k)).Sum();
				};
				l.Server.SetRandomSeed(seeds[i]);
				l.Server.SetMaximumIterations(40);
			}
			Parallel.For(0, 3, i => BehindLicence.Begin(runs[i].Server));
			foreach (Listener l in runs)
				l.Server.Optimize();
			Assert.Equal(40, sequences[0].Count);
			Assert.Equal(sequences[0], sequences[1]);
			Assert.NotEqual(sequences[0], sequences[2]);
		}
	}

	public class RunOptionsJob
	{
		[Fact]
		public void OptionsWithoutARun()
		{
			OptQuestServer server = new OptQuestServer();
			Assert.Equal(Environment.Version.ToString(), server.CLRVersion());
			server.AddContinuousVariable("x", 0, 1);
			Assert.Equal(64, server.GetApproxSolutionSize());    // 48 bytes and 16 a variable
			server.AddContinuousVariable("y", 0, 1);
			Assert.Equal(80, server.GetApproxSolutionSize());
			server.SetDatabaseSize(100);
			server.SetUseMinimizeError(true);
			Assert.Equal(0, server.GetTerminationReason());
			Assert.Equal(0, server.GetElapsedTime());
		}

		[Fact]
		public void UseEnglishOnlyParsesExpressionsInTheEnglishCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				OptQuestServer server = new OptQuestServer();
				server.AddContinuousVariable("x", 0, 1);
				int c = server.AddStringConstraint("c", "x <= 0.5");
				Assert.Equal("-11064", Assert.ThrowsAny<Exception>(() => server.CheckConstraintExpression(c)).Message);
				server.UseEnglishOnly(true);
				server.CheckConstraintExpression(c);
				Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void BadRunSettingsAreRefused()
		{
			OptQuestServer server = new OptQuestServer();
			server.AddContinuousVariable("x", 0, 1);
			server.AddUserControlledObjective("f", false);
			server.SetEvaluate(0);
			Assert.Equal("-11100", Assert.ThrowsAny<Exception>(() => server.Optimize()).Message);
			Assert.Equal(-11091, Assert.Throws<COptQuestException>(() => server.ChangeVariableConstraint()).ErrorNumber());
		}
	}

	public class StopOnSuccessfulMilpJob
	{
		[Fact]
		public void ALinearProblemStopsAfterItsMilpSolution()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 10);
			int y = l.Server.AddContinuousVariable("y", 0, 10);
			l.ObjectiveId = l.Server.AddObjectiveFunction("f", true);
			l.Server.AddVariableToObjectiveFunction(x, 3);
			l.Server.AddVariableToObjectiveFunction(y, 2);
			int c = l.Server.AddLEConstraint("c", 8);
			l.Server.AddVariableToConstraint(c, x, 1);
			l.Server.AddVariableToConstraint(c, y, 1);
			l.Objective = s => 3 * l.Value(s, x) + 2 * l.Value(s, y);
			l.Server.StopOnSuccessfulMILP(true);
			l.Optimize(50);
			Assert.Equal(3, l.Server.GetTerminationReason());
			Assert.Equal(1, l.Server.GetNumberofCompletedIterations());
			int best = l.Server.GetBestSolution();
			Assert.Equal(24, l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId), 6);
			Assert.Equal(8, l.Value(best, x), 6);
		}
	}

	public class InfeasibilityIndexJob
	{
		[Fact]
		public void TheLeastInfeasibleSolutionIsBestWhenNoneIsFeasible()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			int r = l.Server.AddUpperRequirement("r", 1);
			l.Objective = s =>
			{
				l.Server.SetSolutionRequirementValue(s, r, 12 - l.Value(s, x));
				return l.Value(s, x);
			};
			l.Server.SetUseInfeasibilityIndex(true);
			l.Optimize(30);
			Assert.Equal(30, l.Server.GetNumberOfInfeasibleSolutions());
			Assert.Equal(10, l.Value(l.Server.GetBestSolution(), x), 6);
		}
	}

	public class ExhaustedSearchJob
	{
		[Fact]
		public void AllSolutionsGeneratedEndsTheRunBeforeTheIterationLimit()
		{
			Listener l = new Listener();
			int n = l.Server.AddIntegerVariable("n", 0, 3);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			var seen = new List<double>();
			l.Objective = s => { seen.Add(l.Value(s, n)); return Math.Abs(l.Value(s, n) - 2); };
			l.Server.SetCannotGenerateAsTermReason(true);
			l.Optimize(50);
			Assert.Equal(5, l.Server.GetTerminationReason());
			Assert.Equal(new[] { 0.0, 1, 2, 3 }, seen.OrderBy(v => v));
			Assert.Equal(2, l.Value(l.Server.GetBestSolution(), n));
		}
	}

	public class VariableConstraintJob
	{
		[Fact]
		public void ChangeVariableConstraintMovesToTheNextBound()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 10);
			int y = l.Server.AddContinuousVariable("y", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", true);
			int c = l.Server.AddStringConstraint("c", "x + y <= (4, 8)");
			l.Server.SetUserControlledVariableConstraint(true);
			double bestBeforeChange = double.NaN;
			l.Objective = s =>
			{
				if (s == 41)
				{
					bestBeforeChange = l.Server.GetSolutionObjectiveValue(l.Server.GetBestSolution(), l.ObjectiveId);
					l.Server.ChangeVariableConstraint();
				}
				return l.Value(s, x) + l.Value(s, y);
			};
			l.Optimize(80);
			Assert.Equal(4, bestBeforeChange, 1);
			int best = l.Server.GetBestSolution();
			Assert.Equal(8, l.Server.GetSolutionObjectiveValue(best, l.ObjectiveId), 1);
			Assert.Equal(8, l.Server.GetSolutionConstraintRHSValue(best, c));
			Assert.Equal(2, l.Frontier);
			Assert.Equal(2, l.Server.GetNumberEfficientFrontier());
			Assert.Equal(4, l.Server.GetSolutionObjectiveValue(l.Server.GetNthEfficientFrontier(1), l.ObjectiveId), 1);
			Assert.Equal(best, l.Server.GetNthEfficientFrontier(2));
			Assert.True(l.Server.IsNthEfficientFrontierFeasible(2));
		}
	}

	public class CheckOptimizationJob
	{
		[Fact]
		public void AGoodModelIsCheckedWithoutARunAndThenOptimized()
		{
			Listener l = new Listener();
			int x = l.Server.AddIntegerVariable("x", 0, 10);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Abs(l.Value(s, x) - 7);
			l.Server.SetMaximumIterations(20);
			BehindLicence.Begin(l.Server);
			l.Server.CheckOptimization();
			Assert.Equal(0, l.Evaluated);
			Assert.Equal(0, l.Server.GetNumberofCompletedIterations());
			l.Server.Optimize();
			Assert.Equal(7, l.Value(l.Server.GetBestSolution(), x));
		}

		[Fact]
		public void ABadModelIsReported()
		{
			OptQuestServer noVariable = new OptQuestServer();
			noVariable.AddUserControlledObjective("f", false);
			Assert.Equal("-11071", Assert.ThrowsAny<Exception>(() => noVariable.CheckOptimization()).Message);
			OptQuestServer noObjective = new OptQuestServer();
			noObjective.AddContinuousVariable("x", 0, 1);
			Assert.Equal("-11045", Assert.ThrowsAny<Exception>(() => noObjective.CheckOptimization()).Message);
		}
	}

	public class LogsJob
	{
		[Fact]
		public void TheProblemLogAndTheSolutionLogHoldTheRun()
		{
			string dir = Path.Combine(Path.GetTempPath(), "oq_logs_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the logs read the same on a comma-decimal machine
			try
			{
				Listener l = new Listener();
				int x = l.Server.AddContinuousVariable("x", -5, 5);
				int n = l.Server.AddIntegerVariable("n", 0, 10);
				l.ObjectiveId = l.Server.AddUserControlledObjective("cost", false);
				var seen = new Dictionary<int, (double, double, double)>();
				l.Objective = s =>
				{
					double value = Math.Abs(l.Value(s, x) - 1) + Math.Abs(l.Value(s, n) - 3);
					seen[s] = (l.Value(s, x), l.Value(s, n), value);
					return value;
				};
				string xmlPath = Path.Combine(dir, "problem.xml"), csvPath = Path.Combine(dir, "solutions.csv");
				l.Server.LogSetup(xmlPath);
				l.Server.LogSolutions(csvPath);
				l.Optimize(25);

				XElement problem = XDocument.Load(xmlPath).Root;
				Assert.Equal("OptQuestProblem", problem.Name.LocalName);
				var variables = problem.Descendants("DecisionVariable").ToList();
				Assert.Equal(new[] { "x", "n" }, variables.Select(v => (string)v.Element("Name")));
				Assert.Equal(new[] { "continuous", "integer" }, variables.Select(v => (string)v.Element("Type")));
				Assert.Equal(new[] { -5.0, 0.0 }, variables.Select(v => (double)v.Element("LowerBound")));
				Assert.Equal(new[] { 5.0, 10.0 }, variables.Select(v => (double)v.Element("UpperBound")));
				XElement objective = problem.Descendants("Objective").Single();
				Assert.Equal("cost", (string)objective.Element("Name"));
				Assert.Equal("Minimize", (string)objective.Element("ObjectiveDirection"));
				Assert.Equal(25, (int)problem.Descendants("MaximumIterations").Single());

				var rows = File.ReadAllLines(csvPath).Where(line => line.Length > 0 && !line.StartsWith("#") && !line.StartsWith("Iterations")).Select(line => line.Split(',')).ToList();
				Assert.Equal(25, rows.Count);
				foreach (string[] row in rows)
				{
					var expected = seen[int.Parse(row[1])];
					Assert.Equal(expected.Item3, double.Parse(row[3], CultureInfo.InvariantCulture), 9);
					Assert.Equal(expected.Item1, double.Parse(row[4], CultureInfo.InvariantCulture), 9);
					Assert.Equal(expected.Item2, double.Parse(row[5], CultureInfo.InvariantCulture), 9);
				}
				Assert.Equal(Enumerable.Range(1, 25), rows.Select(row => int.Parse(row[1])).OrderBy(i => i));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
				Directory.Delete(dir, true);
			}
		}
	}

	public class LicenceJob
	{
		[Fact]
		public void AnUnknownLicenceIsRefused()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", 0, 1);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => l.Value(s, x);
			l.Server.SetLicenseID(123456789);
			Assert.Equal("-5000", Assert.ThrowsAny<Exception>(() => l.Server.Optimize()).Message);
			Assert.Equal(0, l.Evaluated);
			Assert.Equal(10, l.Server.GetTerminationReason());
		}
	}
}
