using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Copies a configuration object through its XML form, so the copy shares nothing with the original.
/// </summary>
static class ConfigCopier
{
	public static T Copy<T>(T source) where T : class
	{
		if (source == null)
			return null;
		var serializer = new XmlSerializer(typeof(T));
		using (var stream = new MemoryStream())
		{
			serializer.Serialize(stream, source);
			stream.Position = 0;
			return (T)serializer.Deserialize(stream);
		}
	}

	public static T Clone<T>(T source) where T : class
	{
		return Copy(source);
	}
}
