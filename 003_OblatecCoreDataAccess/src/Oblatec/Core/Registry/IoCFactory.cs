namespace Oblatec.Core.Registry
{
    /// <summary>
    /// The host's service factory. It is only handed on to the services.
    /// </summary>
    public class IoCFactory
    {
    }
}
