namespace Gardalor.Config
{
	/// <summary>
	/// The checks of credentials alone: the super user's, a blocked user's, and the configured user they name.
	/// </summary>
	public interface IAuthenticator
	{
		bool AuthenticateSuperUser(AuthInfo authInfo);

		bool IsUserBlocked(AuthInfo authInfo);

		User FindUserInConfig(AuthInfo authInfo);
	}
}
