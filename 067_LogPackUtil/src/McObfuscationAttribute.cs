/*
 * Declares an attribute for classes and structs whose constructor takes a string and stores
 * nothing.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string param)
    {
    }
}
