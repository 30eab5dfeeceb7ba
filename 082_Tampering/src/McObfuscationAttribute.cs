/*
 * Attribute taking a name string that its constructor ignores and never stores.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string name)
    {
    }        
}
