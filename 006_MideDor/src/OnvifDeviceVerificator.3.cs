/*
 * Regex-based device verificator for the ONVIF finder. The inclusion and exclusion patterns go to
 * the RegexVerificator base, one OnvifComparer instance orders verificators, and Description is
 * the Identifier as text.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using MideDor.DevCon.Onvif.Discovery;

/// <summary>
/// Верификатор для OnvifDeviceFinder
/// </summary>
public class OnvifDeviceVerificator : RegexVerificator, IVerificatorInfo, IMediaVerificator
{
  private readonly IComparer<IDeviceVerificator> _onvifComparer = new OnvifComparer();

  public OnvifDeviceVerificator(Regex notIncludingRegex = null, Regex includingRegex = null, RegexVerificationFlags regexVerificationFlags = default(RegexVerificationFlags))
    : base(notIncludingRegex, includingRegex, regexVerificationFlags)
  {
  }

  public string Description
  {
    get { return Identifier.ToString(); }
  }

  protected override IComparer<IDeviceVerificator> VerificatorComparer
  {
    get { return _onvifComparer; }
  }
}
