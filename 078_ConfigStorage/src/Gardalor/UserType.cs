namespace Gardalor
{
	/// <summary>
	/// Who a login is: one of the configuration's users, or the cloud's screenshot generator.
	/// </summary>
	public enum UserType
	{
		Native,
		CloudScreenshotGenerator
	}
}
