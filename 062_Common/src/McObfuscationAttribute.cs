using System;

/// <summary>
/// Описывает элемент объекта, не выполняющий ничего и никак не используемый.
/// </summary>
internal class McObfuscationAttribute : Attribute
{
    /// <summary>
    /// Конструктор. Ничего не делает.
    /// </summary>
    public McObfuscationAttribute(string feature)
    { }
}
