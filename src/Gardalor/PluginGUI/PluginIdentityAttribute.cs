using System;

namespace Gardalor.PluginGUI
{
    /// <summary>Marks a plug-in's client class whose identity (its type's GUID) the client shows; nothing more is read of it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginIdentityAttribute : Attribute
    {
    }
}
