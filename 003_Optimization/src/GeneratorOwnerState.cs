namespace Optimization
{
internal class GeneratorOwnerState
{
}
}
