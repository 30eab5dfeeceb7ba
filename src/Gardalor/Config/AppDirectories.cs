using System.Linq;
using Gardalor.Config;

/// <summary>
/// The server's run as the authorised raw requests see it.
/// </summary>
public static class AppDirectories
{
	/// <summary>
	/// Whether the server runs in the console mode in which every request is answered as root's; the server built
	/// here has no such mode (it runs in a console under Mono, with its users' rights).
	/// </summary>
	public static bool IsConsoleMode()
	{
		return false;
	}
}

namespace Gardalor.Config
{
	public static class UserGroupRights
	{
		/// <summary>Gives the group every right (each Can* switch on).</summary>
		public static void GrantAll(this UserGroup group)
		{
			foreach (var right in typeof(UserGroup).GetProperties().Where(p => p.PropertyType == typeof(bool) && p.Name.StartsWith("Can") && p.CanWrite))
				right.SetValue(group, true, null);
		}
	}
}
