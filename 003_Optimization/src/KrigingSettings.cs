namespace Optimization
{
	internal class KrigingSettings
	{
		/// <summary>
		/// number of best solutions of a kriging model run taken as new candidates </summary>
		internal const int KRIG_TOP_N_SOLUTIONS = 5;
	}
}
