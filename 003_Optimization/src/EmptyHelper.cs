namespace Optimization
{
internal class EmptyHelper
{
}
}
