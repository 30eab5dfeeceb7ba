namespace Gardalor
{
	/// <summary>
	/// The settings an event processor plug-in is attached to a channel with: its settings for that channel and its
	/// general ones (each deserialized from the configuration, null where none are kept).
	/// </summary>
	public struct PluginSettings
	{
		public object channelSpecificSettings;

		public object generalSettings;
	}
}
