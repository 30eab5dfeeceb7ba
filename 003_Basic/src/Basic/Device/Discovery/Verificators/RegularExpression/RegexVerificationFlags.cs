using Basic.Device;

using System;





using Basic.Device.RegularExpression;


using Basic.Device.Discovery;

namespace Basic.Device.Discovery.Verificators.RegularExpression
{
  /// <summary>
  /// Bit flags that combine with |. For example, 3 = ForbidUsingAdditionalParameters |
  /// StrongCheckingOnly.
  /// </summary>
  [System.FlagsAttribute]
  public enum RegexVerificationFlags
  {
    None = 0,
    ForbidUsingAdditionalParameters = 1,
    StrongCheckingOnly = 2,
    BrandVerificationOnly = 4
  }
}
