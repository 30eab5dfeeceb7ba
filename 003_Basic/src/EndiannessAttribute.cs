using System;
using Basic.Utils.Endianess;

/// <summary>
/// Атрибут для указания порядка отображения байт в типе данных слова, в случае, если порядок порядок байт для типа слова, отличается от того, который
/// существыет в системе.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EndiannessAttribute : Attribute
{
    /// <summary>
    /// Порядок расположения байт
    /// </summary>
    public Endianness Endianess
    {
        get;
        private set;
    }

    /// <summary>
    /// Конструктор экземпляра атрибута для указания порядка следования байт у типа слова
    /// </summary>
    /// <param name="endianess">Порядок расположения байт в типе слова</param>
    public EndiannessAttribute(Endianness endianess)
    {
        // The setter is private, so the byte order is fixed once the attribute is constructed.
        Endianess = endianess;
    }
}
