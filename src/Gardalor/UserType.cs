namespace Gardalor
{
	/// <summary>
	/// Who a login is: one of the configuration's users, the cloud's screenshot generator, or a user of an external
	/// directory (the standalone server's client start).
	/// </summary>
	public enum UserType
	{
		Native,
		CloudScreenshotGenerator,
		External,
		ActiveDirectory,
		// A directory user whose password the server has encrypted (a web-socket client's ActiveDirectory sign-in).
		DomainUser
	}
}
