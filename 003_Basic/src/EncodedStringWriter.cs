using System.IO;
using System.Text;

/// <summary>
/// Сборщик строк с возможностью указать кодировку
/// </summary>
public sealed class EncodedStringWriter : StringWriter
{
    /// <summary>
    /// Кодировка потока данных
    /// </summary>
    readonly Encoding _encoding;

    /// <summary>
    /// Кодировка потока данных
    /// </summary>
    public override Encoding Encoding
    {
        // StringWriter reports UTF-16 by default. Overriding Encoding makes XML writers declare
        // the encoding passed to the constructor instead.
        get
        {
            return _encoding;
        }
    }

    /// <summary>
    /// Создает экземпляр объекта
    /// </summary>
    /// <param name="stringBuilder">Объект, используемый для сборки строки</param>
    /// <param name="encoding">Кодировка потока, в котором содержится XML</param>
    public EncodedStringWriter(StringBuilder stringBuilder, Encoding encoding) : base(stringBuilder)
    {
        _encoding = encoding;
    }
}
