namespace Optimization
{
	internal class eu
	{
	}
}
