/*
 * Orders priority verificators by subtracting the integer values of their priority enums, so the
 * lower value sorts first.
 */
using System;

namespace Basic.Device.Discovery.Comparers.EnumPriority
{
    internal class EnumPriorityComparer : VerificatorComparerBase<IPriorityVerificator>
    {
        protected override int Compare(IPriorityVerificator verificator, IPriorityVerificator otherVerificator)
        {
            return Convert.ToInt32(verificator.Priority) - Convert.ToInt32(otherVerificator.Priority);
        }
    }
}
