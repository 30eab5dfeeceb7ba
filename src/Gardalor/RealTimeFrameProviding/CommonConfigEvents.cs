using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>A client's configuration of the system is saved in the storage (SaveConfigRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class CommonConfigApplyEvent : RawEvent
	{
		public CommonConfigApplyEvent(string clientName)
		{
			ClientName = clientName;
		}

		public string ClientName { get; private set; }
	}

	/// <summary>A saved configuration changed the rights of the user group GroupName.</summary>
	[Serializable]
	[GardalorSerializable]
	public class UserGroupChangedRightsEvent : RawEvent
	{
		public UserGroupChangedRightsEvent(string clientName, string groupName)
		{
			ClientName = clientName;
			GroupName = groupName;
		}

		public string ClientName { get; private set; }

		public string GroupName { get; private set; }
	}
}
