/*
 * Exposes one static logger, obtained from LoggerFactory under the "ApplyConfigs" name.
 */
using Gardalor;

internal static class ApplyConfigsLog
{
	public static readonly IMcLogger Logger;

	static ApplyConfigsLog()
	{
		Logger = LoggerFactory._FlebcpnfPQyJtYB7o2ZUhOD5gffA("ApplyConfigs");
	}
}
