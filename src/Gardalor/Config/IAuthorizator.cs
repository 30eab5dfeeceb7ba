using System;
using Gardalor.ClientServer;

namespace Gardalor.Config
{
	/// <summary>
	/// The server's check of its users: who a request's credentials name (null when they name no one), and
	/// what the user may do (configure, see a channel in real time or in the archive).
	/// </summary>
	public interface IAuthorizator
	{
		User TryGetAuthenticatedUser(AuthInfo authInfo);

		AuthorizationResult AuthorizeUser(AuthInfo authInfo, ClientConnection clientData);

		bool AuthenticateSuperUser(AuthInfo authInfo);

		bool CanConfigure(AuthInfo authInfo);

		bool IsGrantedRtForUser(AuthInfo authInfo, Guid channelId);

		bool IsGrantedRtForUser(User user, Guid channelId);

		bool IsGrantedArchiveForUser(AuthInfo authInfo, Guid channelId);

		bool IsGrantedArchiveForUser(User user, Guid channelId);

		bool IsGrantedRtForGroup(UserGroup userGroup, Guid channelId);

		bool IsGrantedArchiveForGroup(UserGroup userGroup, Guid channelId);
	}
}
