/*
 * Attribute for any target; its constructor takes a flag and stores nothing.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
internal class McObfuscationAttribute : Attribute
{
  public McObfuscationAttribute(string flag)
  {
  }
}
