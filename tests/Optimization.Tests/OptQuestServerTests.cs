using System;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>A COM client's part: evaluates each solution with a function of the variable values.</summary>
	internal class Listener : IOptQuestEvents
	{
		internal OptQuestServer Server = new OptQuestServer();
		internal Func<int, double> Objective;
		internal int ObjectiveId, Evaluated, Monitored, Frontier;

		internal Listener()
		{
			Server.AddListener(this);
		}

		public void EvaluateEvent(int solutionID)
		{
			if (solutionID < 0)
				return;
			Evaluated++;
			Server.SetSolutionObjectiveValue(solutionID, ObjectiveId, Objective(solutionID));
			Server.EvaluateComplete(solutionID);
		}

		public void MonitorStatusEvent(int solutionID) { Monitored++; }

		public void EfficientFrontierEvent(int solutionID) { Frontier++; }

		internal double Value(int solutionID, int variableID) => Server.GetSolutionVariableValue(solutionID, variableID);

		internal void Optimize(int iterations)
		{
			Server.SetMaximumIterations(iterations);
			BehindLicence.Begin(Server);
			Server.Optimize();
		}
	}

	public class VariablesJob
	{
		[Fact]
		public void ContinuousAndDiscreteVariablesReachTheMinimum()
		{
			Listener l = new Listener();
			int x = l.Server.AddContinuousVariable("x", -5, 5);
			int y = l.Server.AddDiscreteVariable("y", 0, 10, 0.5);
			l.ObjectiveId = l.Server.AddUserControlledObjective("f", false);
			l.Objective = s => Math.Pow(l.Value(s, x) - 1, 2) + Math.Pow(l.Value(s, y) - 3.5, 2);
			l.Optimize(300);
			int best = l.Server.GetBestSolution();
			Assert.Equal(1, l.Value(best, x), 1);
			Assert.Equal(3.5, l.Value(best, y), 6);
			Assert.Equal(300, l.Server.GetNumberofCompletedIterations());
			Assert.Equal(300, l.Evaluated);
		}
	}
}
