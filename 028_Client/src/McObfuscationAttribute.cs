using System;

/// <summary>
/// Атрибут для обфускатора, чтобы он, при обфускации классов
/// не трогал члены с этим атрибутом
/// </summary>
internal class McObfuscationAttribute : Attribute
{
    /// <summary>
    /// The options argument is not stored; the attribute is only metadata on the marked member.
    /// </summary>
    public McObfuscationAttribute(string options)
    {
    }
}
