using System;

namespace Gardalor
{
	/// <summary>
	/// A channel of the configuration as other parts see it: its id and name, whether it is disabled, whether its
	/// sound is received and recorded, and whether it is archived (the RTSP server's checks).
	/// </summary>
	public interface IChannelDescription
	{
		Guid Id { get; }

		string Name { get; }

		bool IsDisabled { get; }

		bool IsSoundOn { get; }

		bool IsSoundRecOn { get; }

		bool ArchiveEnabled { get; }

		/// <summary>The channel's face detector of older configurations: whether it is on, and its mode.</summary>
		bool IsLegacyFaceDetectorEnabled { get; }

		int LegacyFaceDetectorMode { get; }

		/// <summary>The camera's own analysts' settings as JSON (108's FaceTemperatureUtils reads the thermal ones).</summary>
		string CameraBuiltInAnalystSettingsJson { get; }

		/// <summary>The ids of the analysts attached to the channel.</summary>
		System.Collections.Generic.List<Guid> AttachedAnalysts { get; }

		/// <summary>The configuration's channel itself (the archive player's viewer takes it).</summary>
		Config.SecChannel ConstructSecChannel();
	}
}
