using System;

namespace Gardalor.Analysis
{
    /// <summary>
    /// Reads a plug-in's settings bytes saved by its older versions (their stored type names mapped onto the current
    /// types by the plug-in's binder): the settings object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class AnalystSettingsCompatibilityAttribute : Attribute
    {
        public abstract object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] data);
    }
}
