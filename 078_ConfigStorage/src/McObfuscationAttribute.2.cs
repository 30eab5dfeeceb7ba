/*
 * Declares an attribute whose constructor ignores its state string.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
   public McObfuscationAttribute(string state) { }
}
