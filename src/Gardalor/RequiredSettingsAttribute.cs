using System;

namespace Gardalor
{
    /// <summary>Marks an analyst client whose settings must be made before its analyst runs (100's client).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequiredSettingsAttribute : Attribute
    {
    }
}
