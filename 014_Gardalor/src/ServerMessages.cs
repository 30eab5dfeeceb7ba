/// <summary>
/// The server's log texts and the names of the marker files it looks for beside the program
/// (CheckCameraDriverExists); Server_Run is the name of the start log.
/// </summary>
internal static class Wmsg
{
	internal const string Server_Run = "Server_Run";
	internal const string Optional_options = "Optional options: ";
	internal const string CheckCameraDriverExists = "CheckCameraDriverExists";
	internal const string Application_ShuttingDown = "Application shutting down";
	internal const string Server_Run_Exception1 = "Server run exception (1)";
	internal const string Server_Run_Exception5 = "Server run exception (5)";
}

internal static class ServerStrings
{
	internal const string ServerConstructed = "Server constructed";
}

/// <summary>The licensing problems the server reports at start, as the program's start messages.</summary>
internal static class ProgramMessages
{
	internal const string LICENSING_ENVIRONMENT_INIT_FAILED = "Licensing environment initialization failed";
	internal const string LICENSING_DAEMON_NOT_INSTALLED = "Licensing daemon is not installed";
	internal const string LICENSING_KEY_SEARCH_FAILED = "Licensing key search failed";
	internal const string INVALID_FEATURE_SWITCH_SET = "Invalid feature switch set";
	internal const string INVALID_SYSTEM_SOFTWARE = "Invalid system software";
	internal const string SERVER_KEY_VALIDITY_EXPIRED = "Server key validity expired: ";
}

/// <summary>The same licensing problems as the text the server's status shows.</summary>
internal static class ShellContextMessages
{
	internal const string LICENSING_ENVIRONMENT_INIT_FAILED = ProgramMessages.LICENSING_ENVIRONMENT_INIT_FAILED;
	internal const string LICENSING_DAEMON_NOT_INSTALLED = ProgramMessages.LICENSING_DAEMON_NOT_INSTALLED;
	internal const string LICENSING_KEY_SEARCH_FAILED = ProgramMessages.LICENSING_KEY_SEARCH_FAILED;
	internal const string INVALID_FEATURE_SWITCH_SET = ProgramMessages.INVALID_FEATURE_SWITCH_SET;
	internal const string INVALID_SYSTEM_SOFTWARE = ProgramMessages.INVALID_SYSTEM_SOFTWARE;
	internal const string SERVER_KEY_VALIDITY_EXPIRED = ProgramMessages.SERVER_KEY_VALIDITY_EXPIRED;
}
