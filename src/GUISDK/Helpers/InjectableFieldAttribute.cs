using System;

namespace GUISDK.Helpers
{
    /// <summary>
    /// Marks a view model's field that is set by injection (a service such as the window presenter) rather than by its
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class InjectableFieldAttribute : Attribute
    {
    }
}
