namespace Gardalor.Config
{
	/// <summary>
	/// One channel's whole configuration: its definition and its bindings (servers, forbidden user groups).
	/// </summary>
	public class ChannelFullConfig
	{
		public ChannelFullConfig(SecChannel chDef, ChannelBindings bindings)
		{
			ChDef = chDef;
			Bindings = bindings;
		}

		public SecChannel ChDef { get; private set; }

		public ChannelBindings Bindings { get; private set; }
	}
}
