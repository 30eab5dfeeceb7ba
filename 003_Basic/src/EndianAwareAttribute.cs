using System;
using Basic.Data;
using Basic.Utils.Endianess;

/// <summary>
/// Атрибут, задающий порядок байт при обработке входной последовательности байт 
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EndianAwareAttribute : Attribute
{
  /// <summary>
  /// Set only through the constructor, so each attributed field carries one fixed byte order.
  /// </summary>
  private Endianness _endianess;
  /// <summary>
  /// Режим работы потока
  /// BigEndian - младшим адресам памяти соответствует старшая часть числа
  /// LittleEndian - младшим адресам памяти соответствует младшая часть числа
  /// </summary>
  public Endianness ByteOrder
  {
    get { return _endianess; }
    private set { _endianess = value; }
  }
  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="endianness">Режим работы</param>
  public EndianAwareAttribute(Endianness endianness)
  {
    ByteOrder = endianness;
  }
}
