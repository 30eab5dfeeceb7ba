/*
 * Marker attribute that accepts a feature string in its constructor and keeps no state.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute (string feature)
    {

    }
}
