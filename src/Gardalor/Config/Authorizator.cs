using System;
using Gardalor.ClientServer;

namespace Gardalor.Config
{
	/// <summary>
	/// The server's check of its users over the configuration it works with: the credentials name a user of the
	/// configuration (login and password hash) or the super user; the super user has every right, a user those
	/// of the user's group, less the channels the group is forbidden to watch live or in the archive.
	/// </summary>
	public class Authorizator : IService, IAuthorizator, IAuthenticator
	{
		private readonly ICommonConfigReader _commonConfigReader;

		public Authorizator(ICommonConfigReader commonConfigReader)
		{
			_commonConfigReader = commonConfigReader;
		}

		/// <summary>The user logged in to this program's GUI; null while none is (the standalone server's window).</summary>
		public static User CurrentUser { get; set; }

		public User TryGetAuthenticatedUser(AuthInfo authInfo)
		{
			return _commonConfigReader.GetCommonConfig().GetAuthorizedUser(authInfo);
		}

		/// <summary>
		/// Blocked comes before the credentials' check, so a blocked user learns of the block. The super user is
		/// authorised without a user of the configuration.
		/// </summary>
		public AuthorizationResult AuthorizeUser(AuthInfo authInfo, ClientConnection clientData)
		{
			var result = new AuthorizationResult();
			if (authInfo == null)
				return result;
			if (IsUserBlocked(authInfo))
			{
				result.SetStatus(AuthStatus.UserBlocked);
				return result;
			}
			var config = _commonConfigReader.GetCommonConfig();
			result.User = config.GetAuthorizedUser(authInfo);
			if (result.User != null || config.CheckSuperUser(authInfo))
				result.SetStatus(AuthStatus.Authorized);
			return result;
		}

		public bool AuthenticateSuperUser(AuthInfo authInfo)
		{
			return _commonConfigReader.GetCommonConfig().CheckSuperUser(authInfo);
		}

		public bool IsUserBlocked(AuthInfo authInfo)
		{
			return new UserBlockChecker(_commonConfigReader, new BlockingRules(), new BlockHistory()).IsUserBlocked(authInfo);
		}

		/// <summary>
		/// The user of the configuration the login names, whatever the password.
		/// </summary>
		public User FindUserInConfig(AuthInfo authInfo)
		{
			return _commonConfigReader.GetCommonConfig().GetUserByName(authInfo.UserName);
		}

		public bool CanConfigure(AuthInfo authInfo)
		{
			return _commonConfigReader.GetCommonConfig().CanConfigure(authInfo);
		}

		public bool IsGrantedRtForUser(AuthInfo authInfo, Guid channelId)
		{
			var config = _commonConfigReader.GetCommonConfig();
			return config.CheckSuperUser(authInfo) || config.IsGrantedRtForUser(config.GetAuthorizedUser(authInfo), channelId);
		}

		public bool IsGrantedRtForUser(User user, Guid channelId)
		{
			return _commonConfigReader.GetCommonConfig().IsGrantedRtForUser(user, channelId);
		}

		public bool IsGrantedArchiveForUser(AuthInfo authInfo, Guid channelId)
		{
			var config = _commonConfigReader.GetCommonConfig();
			return config.CheckSuperUser(authInfo) || config.IsGrantedArchiveForUser(config.GetAuthorizedUser(authInfo), channelId);
		}

		public bool IsGrantedArchiveForUser(User user, Guid channelId)
		{
			return _commonConfigReader.GetCommonConfig().IsGrantedArchiveForUser(user, channelId);
		}

		public bool IsGrantedRtForGroup(UserGroup userGroup, Guid channelId)
		{
			return _commonConfigReader.GetCommonConfig().IsGrantedRtForGroup(userGroup, channelId);
		}

		public bool IsGrantedArchiveForGroup(UserGroup userGroup, Guid channelId)
		{
			return _commonConfigReader.GetCommonConfig().IsGrantedArchiveForGroup(userGroup, channelId);
		}
	}
}
