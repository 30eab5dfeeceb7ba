/*
 * Modes of combined authentication; CardAndFace takes the implicit value 1.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;


namespace Basic.Device.Analysts.AccessControl
{
  public enum AccessControlCombinedAuthenticationMode
  {
    None = 0,
    CardAndFace
  }
}
