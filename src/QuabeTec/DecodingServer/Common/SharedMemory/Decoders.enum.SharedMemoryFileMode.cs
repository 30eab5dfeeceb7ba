/*
 * Whether a shared memory file is created anew or an existing one is opened.
 */
namespace QuabeTec.DecodingServer.Common.SharedMemory
{
	internal enum SharedMemoryFileMode
	{
		Create,
		OpenExisting
	}
}
