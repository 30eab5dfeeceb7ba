/*
 * Kinds of serialized decoding server command: Attach, Remove and KeepAlive.
 */
namespace QuabeTec.DecodingServer.Common.Serializing.Commands
{
	internal enum CommandType
	{
		Attach,
		Remove,
		KeepAlive
	}
}
