using System;

namespace Gardalor.GUI.Reports
{
    /// <summary>Joins a report class to the plug-in (analyst) whose report it is; one report may serve several.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ReportAttachToPluginAttribute : Attribute
    {
        public ReportAttachToPluginAttribute(string pluginId)
        {
            PluginId = new Guid(pluginId);
        }

        public Guid PluginId { get; }
    }

    /// <summary>The localization key of the report's name in the report window.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ReportLocalizedNameAttribute : Attribute
    {
        public ReportLocalizedNameAttribute(string localizationKey)
        {
            LocalizationKey = localizationKey;
        }

        public string LocalizationKey { get; }
    }

    /// <summary>What a screen hands a report when it opens it (a filter, say).</summary>
    public interface IPluginReportSettings
    {
    }
}
