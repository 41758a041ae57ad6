namespace Optimization
{
	internal class RandomSource : RandomGenerator
	{
	}
}
