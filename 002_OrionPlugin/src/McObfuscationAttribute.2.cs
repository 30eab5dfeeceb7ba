using System;

// ReSharper disable once CheckNamespace
// ReSharper disable InconsistentNaming
internal class McObfuscationAttribute : Attribute
// ReSharper restore InconsistentNaming
{
  /// <summary>
  /// The argument is accepted and discarded; the attribute carries no data.
  /// </summary>
  public McObfuscationAttribute(string n)
  {
  }
}
