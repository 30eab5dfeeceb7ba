/*
 * Maps port settings to a server event hub and also exposes a default hub.
 */
using Gardalor;

public interface IConfigResolver : IService
{
    IServerEventHub ResolveConfig(PortSettings portSettings);

    IServerEventHub GetDefaultConfig();
}
