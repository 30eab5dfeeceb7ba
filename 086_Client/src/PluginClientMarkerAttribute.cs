using System;

/// <summary>Marks a class as the client side of a plug-in (its settings editor).</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class PluginClientMarkerAttribute : Attribute
{
}
