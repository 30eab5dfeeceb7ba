using System.IO;
using System.Text;

/// <summary>
/// Строка с поддержкой кодировки
/// </summary>
public sealed class EncodingStringWriter : StringWriter 
{
	/// <summary>
	/// Only the reported Encoding changes. The characters still go into the StringBuilder as .NET
	/// strings and are not encoded into bytes.
	/// </summary>
	private readonly Encoding _encoding;

	/// <summary>
	/// Кодировка 
	/// </summary>
	public override Encoding Encoding { get { return _encoding; } }
  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="builder">Строка</param>
  /// <param name="encoding">Кодировка</param>
	public EncodingStringWriter(StringBuilder builder, Encoding encoding) : base(builder) 
  {
    _encoding = encoding;
  } //EndConstructor
} //EndClass
