/// <summary>
/// Names of the program's own processes and files that more than one part must agree on.
/// </summary>
public static class AppConstants
{
	/// <summary>
	/// The server's process name (its executable's name without the extension), as the process list shows it.
	/// </summary>
	public const string GalsaVelExeFileName = "GalsaVel";
}
