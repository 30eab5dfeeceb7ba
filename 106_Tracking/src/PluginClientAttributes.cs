using System;

/// <summary>Marks a client plug-in class as an analyst's client (the tracker's client, 106).</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AnalystPluginAttribute : Attribute
{
}

namespace Gardalor
{
    /// <summary>
    /// The plug-in's analyst cannot run until its settings are made: the configuration validator (065) reports a
    /// channel that runs it without them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginHasRequiredSettingsAttribute : Attribute
    {
    }
}

namespace Gardalor.Analysis
{
    /// <summary>The analyst's client works over another analyst, known by its GUID, that must run on the channel too.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequiredBaseAnalystAttribute : Attribute
    {
        public RequiredBaseAnalystAttribute(string baseAnalystId)
        {
            BaseAnalystId = new Guid(baseAnalystId);
        }

        public Guid BaseAnalystId { get; private set; }
    }
}
