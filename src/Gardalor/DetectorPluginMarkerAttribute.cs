using System;

namespace Gardalor
{
    /// <summary>Marks an analyst client as a detector plug-in's; nothing here reads it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DetectorPluginMarkerAttribute : Attribute
    {
    }
}
