/*
 * Declares a service that returns a service name string.
 */
using Gardalor;

public interface IServiceNameProvider : IService
{
    string GetServiceName();
}
