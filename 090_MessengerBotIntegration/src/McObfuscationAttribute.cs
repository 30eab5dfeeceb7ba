/*
 * Declares an attribute taking a name argument that its constructor discards, so it holds no
 * state.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string name)
    { }
}
