using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gardalor.MobilePush
{
	/// <summary>The mobile systems push notifications go to (AppleDebug: the debug build of the Apple app).</summary>
	public enum MobilePushOs
	{
		Android,
		Apple,
		AppleDebug
	}

	/// <summary>A mobile device registered for push notifications, known by its token (kept in the devices' XML list).</summary>
	[Serializable]
	[XmlInclude(typeof(MobilePushAndroidDeviceInfo))]
	[XmlInclude(typeof(MobilePushAppleDeviceInfo))]
	[XmlInclude(typeof(MobilePushDebugAppleDeviceInfo))]
	public class MobilePushDeviceInfo
	{
		public string Token { get; set; }

		/// <summary>The device's own id and name, as it gives them when it subscribes ("mobilepush": id, devicename).</summary>
		public string DeviceId { get; set; }

		public string DeviceName { get; set; }

		/// <summary>The user signed in on the device when it subscribed.</summary>
		public string UserName { get; set; }

		public MobilePushOs MobileOs { get; set; }
	}

	[Serializable]
	public class MobilePushAndroidDeviceInfo : MobilePushDeviceInfo
	{
		public MobilePushAndroidDeviceInfo()
		{
			MobileOs = MobilePushOs.Android;
		}
	}

	[Serializable]
	public class MobilePushAppleDeviceInfo : MobilePushDeviceInfo
	{
		public MobilePushAppleDeviceInfo()
		{
			MobileOs = MobilePushOs.Apple;
		}
	}

	/// <summary>A device with the debug build of the Apple app (the "mobilepush" request's os "iosdebug").</summary>
	[Serializable]
	public class MobilePushDebugAppleDeviceInfo : MobilePushDeviceInfo
	{
		public MobilePushDebugAppleDeviceInfo()
		{
			MobileOs = MobilePushOs.AppleDebug;
		}
	}

	/// <summary>One notification to a device, as PushRequestXmlBuilder writes it to the push relay.</summary>
	[Serializable]
	[GardalorSerializable]
	public class MobilePushMessage
	{
		/// <summary>The users whose devices get the notification.</summary>
		public List<Config.User> UsersToSend { get; set; }

		public string InitiatorName { get; set; }

		public string EventType { get; set; }

		public string ServerId { get; set; }

		public string ChannelId { get; set; }

		public string ChannelName { get; set; }

		public string MessageToSend { get; set; }

		public DateTime DateTime { get; set; }
	}

	/// <summary>Where a queued notification goes: to this server's devices only, or also to the other servers (InStorage).</summary>
	public enum MobilePushSendType
	{
		AppleAndAndroid,
		InStorage,
		// The send type MobilePushRequestProcessor gives the messages another server forwards (named only there; its
		// value and what a sender does with it nothing says: MessageSender sends neither to devices nor on).
		Any,
		// The smart assistant's notifications to the users it names (090's SendPushNotificationsRequestProcessor): sent
		// to those users' devices.
		ToUsers
	}

	/// <summary>A notification as the push service queues it (MobilePush) and its sender sends it.</summary>
	[Serializable]
	[GardalorSerializable]
	public class MobilePushRunnableMessage : MobilePushMessage
	{
		public MobilePushSendType SendType { get; set; }
	}

	/// <summary>
	/// The server's mobile push service: queues notifications for the sender, subscribes the mobile clients' devices
	/// (the "mobilepush" request) and stops at the server's shutdown.
	/// </summary>
	public interface IMobilePushService
	{
		void SendMessage(MobilePushRunnableMessage message);

		void SendMessage(List<MobilePushRunnableMessage> messages);

		bool SubscribeDevice(MobilePushDeviceInfo device);

		bool UnsubscribeDevice(MobilePushDeviceInfo device);

		bool IsDeviceSubscribed(MobilePushDeviceInfo device);

		void StopSendingNotifications();
	}

	/// <summary>The push relay's list of the devices that no longer take notifications (their tokens).</summary>
	[XmlRoot("InactiveDeviceList")]
	public class InactiveDeviceList
	{
		[XmlElement("Token")]
		public List<string> Tokens { get; set; } = new List<string>();

		public IEnumerable<string> GetDeviceTokens()
		{
			return Tokens;
		}
	}
}
