/*
 * Holds protocol limit constants as public const fields.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Common;
// ReSharper disable UnusedMember.Global

public static class ProtocolLimits
{
  /// <summary>
  /// As a public const, the value is copied into calling assemblies when they compile, so changing
  /// it means rebuilding them.
  /// </summary>
  public const int DefaultRetryCount = 12;
}
