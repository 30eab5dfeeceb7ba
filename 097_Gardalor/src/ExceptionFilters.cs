using System;

/// <summary>
/// Conditions for exception filters (catch ... when): whether an exception or one of the exceptions
/// inside it is of a given type.
/// </summary>
internal static class ExceptionFilters
{
    /// <summary>
    /// True when the exception, one of its inner exceptions or one of an aggregate's exceptions is
    /// of the type (or derives from it).
    /// </summary>
    public static bool CheckTypeIn(Exception exception, Type exceptionType)
    {
        if (exceptionType == null) throw new ArgumentNullException("exceptionType");
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (exceptionType.IsInstanceOfType(current))
                return true;
            var aggregate = current as AggregateException;
            if (aggregate != null)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    if (CheckTypeIn(inner, exceptionType))
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the exception was caused by one of the type: see <see cref="CheckTypeIn"/>.
    /// </summary>
    public static bool IsCausedBy(Exception exception, Type exceptionType)
    {
        return CheckTypeIn(exception, exceptionType);
    }
}
