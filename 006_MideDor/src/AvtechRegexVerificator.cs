/*
 * Builds a regex verificator from two string attributes: a clear-string check on the first pattern
 * and an at-least-one-match check on the second, combined under the given flags.
 */
using System.Text.RegularExpressions;
using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Gardalor.IpDevices.Discovery;

internal class AvtechRegexVerificator : RegExpDeviceVerificator
{
    internal AvtechRegexVerificator(Regex clearRegex, Regex atLeastOneMatchRegex, RegexVerificationFlags flags)
        : base(new MapStringAttribute[] { new ClearStringAttribute(clearRegex),
                                          new AtLeastOneMatchUnitStringAttribute(atLeastOneMatchRegex) },
               flags) { }
}
