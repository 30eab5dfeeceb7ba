/*
 * Declares an attribute whose constructor takes a feature string and discards it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
  public McObfuscationAttribute(string feature)
  {
  }
}
