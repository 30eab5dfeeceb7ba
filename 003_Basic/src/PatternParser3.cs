using System.IO;
using System.Xml.Serialization;
using Basic.Parsing.TransportLevel.Pattern;

public class PatternParser3 : ParserParameters
{
	/// <summary>
	/// II. Специфичные параметры передающиеся в сериализации:
	/// </summary>
    #region II. Специфичные параметры передающиеся в сериализации:
    private byte[] _firstPattern;
    private byte[] _lastPattern;
    private IncomingBorder _border;

    /// <summary>
    /// Written as hex text in XML so the byte pattern can be edited by hand.
    /// </summary>
    [XmlElement(
        DataType = "hexBinary"   // Пишем так, чтобы данные были в виде текста - Удобно для редактирования. По умолчанию - base64. Громоздко. .
    )]
    public byte[] FirstPattern { get { return _firstPattern; } set { _firstPattern = value; } }
    
    [XmlElement(
        DataType = "hexBinary"   // Пишем так, чтобы данные были в виде текста - Удобно для редактирования. По умолчанию - base64. Громоздко.
    )]
    public byte[] LastPattern { get { return _lastPattern; } set { _lastPattern = value; } }

    public IncomingBorder Border { get { return _border; } set { _border = value; } }
    #endregion

    /// <summary>
    /// Parameterless constructor kept for XmlSerializer.
    /// </summary>
    public PatternParser3()
    {

    }

    /// <summary>
    /// The pattern arrays are kept by reference, so changing them afterwards changes this object's
    /// settings.
    /// </summary>
    public PatternParser3(Stream stream, byte[] firstPattern, byte[] lastPattern, IncomingBorder border) : base(stream)
    {
        FirstPattern = firstPattern;
        LastPattern = lastPattern;
        Border = border;
    }
}
