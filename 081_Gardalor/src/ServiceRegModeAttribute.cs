using System;

/// <summary>
/// How many instances of a service the server makes: one for the whole server, one a connection or one a
/// request.
/// </summary>
[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ServiceRegModeAttribute : Attribute
{
    public enum Mode
    {
        Singleton,
        SingletonSelfRegReady,
        PerConnection,
        Request,
    }

    public ServiceRegModeAttribute(Mode mode)
    {
        RegMode = mode;
    }

    public Mode RegMode { get; private set; }
}
