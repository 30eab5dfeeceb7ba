using System;

namespace Gardalor.GUI.Reports
{
    /// <summary>A report's short name: the localization key of the name the client's report list shows.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ReportShortNameAttribute : Attribute
    {
        public ReportShortNameAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
