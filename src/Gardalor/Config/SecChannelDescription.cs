using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A configuration channel (SecChannel) seen as a channel description; it reads the channel as it is now.
	/// </summary>
	public class SecChannelDescription : IChannelDescription
	{
		private readonly SecChannel _channel;

		public SecChannelDescription(SecChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");
			_channel = channel;
		}

		public Guid Id
		{
			get { return _channel.Id; }
		}

		public string Name
		{
			get { return _channel.Name; }
		}

		public System.Collections.Generic.List<Guid> AttachedAnalysts
		{
			get { return _channel.AttachedAnalysts; }
		}

		public bool IsDisabled
		{
			get { return _channel.IsDisabled; }
		}

		public bool IsSoundOn
		{
			get { return _channel.IsSoundOn; }
		}

		public bool IsSoundRecOn
		{
			get { return _channel.IsSoundRecOn; }
		}

		public bool ArchiveEnabled
		{
			get { return _channel.ArchiveEnabled; }
		}

		public string CameraBuiltInAnalystSettingsJson
		{
			get { return _channel.CameraBuiltInAnalystSettingsJson; }
		}

		public bool IsLegacyFaceDetectorEnabled
		{
			get { return _channel.IsLegacyFaceDetectorEnabled; }
		}

		public int LegacyFaceDetectorMode
		{
			get { return _channel.LegacyFaceDetectorMode; }
		}

		public SecChannel ConstructSecChannel()
		{
			return _channel;
		}
	}
}
