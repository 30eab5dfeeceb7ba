/*
 * Reports a fixed version string, the same single literal on every call.
 */
using Gardalor;

internal class MacroscopServiceNameProvider : IService, IVersionProvider
{
    public string GetVersion()
    {
        return "Macroscop";
    }
}
