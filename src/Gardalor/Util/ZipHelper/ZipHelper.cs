namespace Gardalor.Util.ZipHelper
{
	/// <summary>The zip archives' utility (ZipArchiver) as the platform services give it.</summary>
	public interface IEventBus
	{
		void Unzip(string zipPath, string targetDirectory);
	}

	/// <summary>One entry of a zip archive held in memory: its bytes and its path in the archive.</summary>
	public class ZipItem
	{
		public ZipItem(byte[] data, string name)
		{
			Data = data;
			Name = name;
		}

		public byte[] Data { get; private set; }

		public string Name { get; private set; }
	}
}
