/*
 * Base for parser settings that holds the input stream, which is kept out of XML, and can dump the
 * settings of the runtime type to an XML file.
 */
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// Параметры для парсера.
/// </summary>
public abstract class ParserParameters
{
	private Stream _parserStream;

	[XmlIgnore]
	public System.IO.Stream InputStream
	{
		get { return _parserStream; }
		set { _parserStream = value; }
	}

	protected ParserParameters() {}

	protected ParserParameters( System.IO.Stream stream )
	{
		InputStream = stream;
	}

	/// <summary>
	/// Calls to this method are compiled out unless DUMP is defined; when dumping is enabled, it
	/// overwrites ParserParameters.xml in the dump path.
	/// </summary>
	[System.Diagnostics.Conditional( "DUMP" )]
	public void DumpParameters()
	{
		if( DumpWriter.Enabled )
		{
			using( var xmlFile = File.Create(
				Path.Combine( DumpWriter.DumpPath
					, string.Format( "{0}.xml", "ParserParameters" ) ) ) )
			{
				var serializer = new XmlSerializer( GetType() );
				serializer.Serialize( xmlFile, this );
			}
		}
	}
}
