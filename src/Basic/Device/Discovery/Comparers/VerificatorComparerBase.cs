/*
 * Adapts IComparer of IDeviceVerificator to a typed comparison. Both arguments are cast to
 * TComparable, and if either is not of that type the pair counts as equal (0); otherwise the
 * subclass's Compare decides.
 */
using Gardalor.IpDevices.Discovery;
using System.Collections.Generic;

namespace Basic.Device.Discovery.Comparers
{
    public abstract class VerificatorComparerBase<TComparable> : IComparer<IDeviceVerificator>
        where TComparable : class
    {
        public int Compare(IDeviceVerificator x, IDeviceVerificator y)
        {
            TComparable first = x as TComparable;
            TComparable second = y as TComparable;

            if (first == null || second == null)
                return default(int);

            return Compare(first, second);
        }

        protected abstract int Compare(TComparable verificator, TComparable otherVerificator);
    }
}
