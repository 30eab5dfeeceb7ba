namespace Gardalor.Config
{
	/// <summary>
	/// How a client's authorisation ended (IAuthorizator.AuthorizeUser).
	/// </summary>
	public enum AuthStatus
	{
		Denied,
		Authorized,
		LicenseLimitExceeded,
		UserBlocked,
		Success = Authorized
	}

	/// <summary>
	/// The user a client was authorised as (null for an account that has no user of the configuration) and the
	/// status the authorisation ended in; Denied until set.
	/// </summary>
	public class AuthorizationResult
	{
		public User User { get; set; }

		public AuthStatus AuthStatus { get; private set; }

		public void SetStatus(AuthStatus status)
		{
			AuthStatus = status;
		}
	}
}
