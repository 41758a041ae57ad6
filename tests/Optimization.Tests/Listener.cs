using System;
using System.Collections.Generic;
using qualavan.optquest;
using Xunit;

namespace Optimization.Tests
{
	/// <summary>A COM client's part: evaluates each solution with a function of the variable values.</summary>
	internal class Listener : IOptQuestEvents
	{
		internal OptQuestServer Server = new OptQuestServer();
		internal Func<int, double> Objective;
		internal Action<int> Values;
		internal int ObjectiveId, Evaluated, Monitored, Frontier;
		internal List<int> FrontierIds = new List<int>();

		internal Listener()
		{
			Server.AddListener(this);
		}

		public void EvaluateEvent(int solutionID)
		{
			if (solutionID < 0)
				return;
			Evaluated++;
			if (Objective != null)
				Server.SetSolutionObjectiveValue(solutionID, ObjectiveId, Objective(solutionID));
			Values?.Invoke(solutionID);
			Server.EvaluateComplete(solutionID);
		}

		public void MonitorStatusEvent(int solutionID) { Monitored++; }

		public void EfficientFrontierEvent(int solutionID) { Frontier++; FrontierIds.Add(solutionID); }

		internal double Value(int solutionID, int variableID) => Server.GetSolutionVariableValue(solutionID, variableID);

		internal void Optimize(int iterations)
		{
			Server.SetMaximumIterations(iterations);
			BehindLicence.Begin(Server);
			Server.Optimize();
		}
	}
}
