using System;

/// <summary>
/// Атрибут обфускации методов
/// </summary>
class McObfuscationAttribute : Attribute
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="reason">
    /// Причина почему нужно исключить метод или класс из обфускации.
    /// </param>
    public McObfuscationAttribute(string reason)
    {

    }
}
