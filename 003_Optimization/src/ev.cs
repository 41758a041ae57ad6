namespace Optimization
{
	internal class ev
	{
	}
}
