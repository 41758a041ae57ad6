using System;
using Xunit;

namespace Optimization.Tests
{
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
