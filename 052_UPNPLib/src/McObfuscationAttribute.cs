/*
 * Attribute taking a reason string, which its constructor ignores and stores nowhere.
 */
using System;

  internal class McObfuscationAttribute : Attribute
  {
    public McObfuscationAttribute(string reason) {}
  }
