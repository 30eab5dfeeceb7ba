/*
 * Attribute applied with a single string of options.
 */
using System;

#region cutted
internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string options)
    {
    }
}
#endregion cutted
