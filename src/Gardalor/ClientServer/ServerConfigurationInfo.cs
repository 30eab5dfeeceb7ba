using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The common configuration a server holds: its id, revision and time stamp (empty ids and DateTime.MinValue
	/// while the server has none).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerConfigurationInfo
	{
		public ServerConfigurationInfo(Guid id, Guid revId, DateTime timeStamp)
		{
			Id = id;
			RevId = revId;
			TimeStamp = timeStamp;
		}

		public Guid Id { get; private set; }

		public Guid RevId { get; private set; }

		public DateTime TimeStamp { get; private set; }
	}
}
