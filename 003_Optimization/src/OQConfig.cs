internal class OQConfig
{
}
