using System;

namespace Gardalor
{
    /// <summary>The plug-in's name as the client shows it (not localized).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginGUINameAttribute : Attribute
    {
        public PluginGUINameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
