namespace SymeZo
{
    /// <summary>How the gateway works with the system's configuration (DefaultGatewayBehaviour: the standard way).</summary>
    internal abstract class GatewayBehaviourBase
    {
    }
}
