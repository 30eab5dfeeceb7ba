/*
 * Defines an attribute whose constructor takes a feature string and keeps nothing from it.
 */
using System;

// ReSharper disable once CheckNamespace
internal class McObfuscationAttribute : Attribute
{
    #region Public Constructors

    public McObfuscationAttribute(string feature)
    {
    }

    #endregion Public Constructors
}
