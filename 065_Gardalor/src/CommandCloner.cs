using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Gardalor
{
	/// <summary>
	/// Deep copies of commands (serializable objects): a command split among servers is copied for each server, so
	/// changing a copy's channel list leaves the original as it was.
	/// </summary>
	public static class CommandCloner
	{
		public static T Clone<T>(T command)
		{
			if (command == null)
				return default(T);
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, command);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
