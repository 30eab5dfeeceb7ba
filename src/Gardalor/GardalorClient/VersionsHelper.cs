namespace Gardalor.GardalorClient
{
	/// <summary>
	/// The running client's identity as the programs of this computer compare it: its executable's full path (the
	/// standalone server shows its status window only to a program started from its own folder).
	/// </summary>
	internal static class VersionsHelper
	{
		public static string AssemblyVer()
		{
			return PlatformInfo.ExecuteFullFileName;
		}
	}
}
