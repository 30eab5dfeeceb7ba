using System;

namespace Gardalor.Analysis
{
    /// <summary>The analyst client is one the client's plug-in registers (037's HeatMapAnalystClient); marker only.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginRegistrationAttribute : Attribute
    {
    }
}
