using System;

namespace Gardalor.GUI.Reports
{
    /// <summary>Marks a report of the client: the id of the analyst whose data it shows.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ReportPluginAttribute : Attribute
    {
        public ReportPluginAttribute(string pluginId)
        {
            PluginId = new Guid(pluginId);
        }

        public Guid PluginId { get; }
    }
}
