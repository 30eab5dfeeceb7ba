using System;
using System.Collections.Generic;

/// <summary>
/// The modules' service registry: each contract maps to the class registered last for it; Resolve makes a new
/// instance of that class.
/// </summary>
public partial class ServiceRegistry : IServiceRegistry
{
    private readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();

    public void Register<TService, TImplementation>() where TImplementation : class, TService, new()
    {
        _registrations[typeof(TService)] = typeof(TImplementation);
    }

    void IServiceRegistry.RegisterType<TService, TImplementation>()
    {
        Register<TService, TImplementation>();
    }

    public TService Resolve<TService>()
    {
        Type implementation;
        if (!_registrations.TryGetValue(typeof(TService), out implementation))
            throw new InvalidOperationException("No service registered for " + typeof(TService).FullName);
        return (TService)Activator.CreateInstance(implementation);
    }
}
