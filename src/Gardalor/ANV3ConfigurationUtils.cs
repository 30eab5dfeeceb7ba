namespace Gardalor
{
	/// <summary>
	/// The configuration protocol this server speaks, as its server info gives it (ServerInfoFactory); the other
	/// version of the server info's filler (ServerInfoFiller.cs) sets the same number.
	/// </summary>
	public static class ANV3ConfigurationUtils
	{
		public const int ConfigurationProtocolVersion = 12;
	}
}
