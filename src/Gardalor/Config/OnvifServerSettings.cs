namespace Gardalor.Config
{
	/// <summary>
	/// The server's ONVIF side: whether it is on, and the plain password of its single "onvif" account.
	/// </summary>
	public class OnvifServerSettings
	{
		public OnvifServerSettings(bool isEnabled, string plainPassword)
		{
			IsEnabled = isEnabled;
			PlainPassword = plainPassword;
		}

		public bool IsEnabled { get; private set; }

		public string PlainPassword { get; private set; }
	}
}
