/*
 * Orders ONVIF regex verificators so that one with zero-length model and brand patterns sorts
 * after any verificator that has a pattern, leaving all other pairs to the base regex-length
 * comparison. For example, an empty verificator against one with a brand pattern gives 1, the
 * reverse gives -1, and two empty ones give 0.
 */
using Gardalor.IpDevices.Discovery;

using Basic.Device.Discovery.Verificators.RegularExpression;


using IpDC = Gardalor.IpDevices.Discovery;
using MideDor;

namespace MideDor.DevCon.Onvif.Discovery
{
    class OnvifComparer : Basic.Device.Discovery.Comparers.RegexLength.RegexComparer
    {
        protected override int Compare(Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator verificator, Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator otherVerificator)
        {
            var typedVerificator = verificator;
            // An empty verificator on the left sorts it later (1); checked before the right side,
            // and when both are empty they compare equal (0).
            if (typedVerificator != null && CheckIsEmptyOnvifVerificator(typedVerificator))
                return CheckIsEmptyOnvifVerificator(otherVerificator) ? 0 : 1;

            var otherTypedVerificator = otherVerificator;
            if (otherTypedVerificator != null && CheckIsEmptyOnvifVerificator(otherTypedVerificator))
                return -1;

            return base.Compare(verificator, otherVerificator);
        }

        /// <summary>
        /// A null verificator never counts as empty.
        /// </summary>
        bool CheckIsEmptyOnvifVerificator(Basic.Device.Discovery.Comparers.RegexLength.IRegexLengthVerificator comparable)
        {
            return comparable != null && comparable.ModelRegexLength == 0 && comparable.BrandRegexLength == 0;
        }
    }
}
