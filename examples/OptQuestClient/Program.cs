using System;
using qualavan.optquest;

// Does a COM client's part against OptQuestServer: minimize (x - 1)^2 + (y - 2)^2 over two continuous variables.
// Usage: OptQuestClient <licence number>
class Program : IOptQuestEvents
{
    static OptQuestServer server = new OptQuestServer();
    static int x, y, objective;

    static int Main(string[] args)
    {
        try
        {
            server.AddListener(new Program());
            x = server.AddContinuousVariable("x", -5, 5);
            y = server.AddContinuousVariable("y", -5, 5);
            objective = server.AddUserControlledObjective("distance", false);
            server.SetLicenseID(args.Length > 0 ? int.Parse(args[0]) : 0);
            server.SetMaximumIterations(200);
            server.Optimize();
            int best = server.GetBestSolution();
            Console.WriteLine("best: x = {0}, y = {1}, objective = {2}", server.GetSolutionVariableValue(best, x),
                server.GetSolutionVariableValue(best, y), server.GetSolutionObjectiveValue(best, objective));
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            return 1;
        }
    }

    public void EvaluateEvent(int solutionID)
    {
        if (solutionID < 0)
            return;
        double dx = server.GetSolutionVariableValue(solutionID, x) - 1, dy = server.GetSolutionVariableValue(solutionID, y) - 2;
        server.SetSolutionObjectiveValue(solutionID, objective, dx * dx + dy * dy);
        server.EvaluateComplete(solutionID);
    }

    public void MonitorStatusEvent(int solutionID) { }

    public void EfficientFrontierEvent(int solutionID) { }
}
