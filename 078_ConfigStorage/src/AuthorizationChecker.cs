/*
 * Decides whether a caller's credentials are accepted and which configuration actions they may
 * perform, reading the config from the injected reader on every call. IsAuthorized checks local
 * users against a list built from the superuser plus each configured user. Other user types are
 * checked by the config's own lookup, and a refusal is logged with the request text. The
 * permission checks grant everything to the superuser and otherwise use the group flags of the
 * user the config resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal class AuthorizationChecker
{
	/// <summary>
	/// The config is fetched anew on each check, so a changed config applies without recreating the
	/// checker.
	/// </summary>
	readonly IStorageConfigReader _configStorageReader;

	public AuthorizationChecker(IStorageConfigReader configStorageReader)
	{
		if (configStorageReader == null)
		{
			throw new ArgumentNullException("configStorageReader");
		}

		_configStorageReader = configStorageReader;
	}

	public bool IsAuthorized(AuthInfo authInfo, String request)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}

		List<AuthInfo> authorizedUsers = GetAuthorizedUsers();

		bool usersAvailable;
		if (authInfo.UserType == UserType.Local)
		{
			// A match needs equal name and type plus a password equal ignoring case, so a stored
			// "Abc" accepts a supplied "aBC".
			usersAvailable = authorizedUsers.Any(x => x.UserName == authInfo.UserName
				&& x.Password.Equals(authInfo.Password, StringComparison.OrdinalIgnoreCase)
				&& x.UserType == authInfo.UserType);
		}
		else
		{
			usersAvailable = _configStorageReader.GetConfig().TryGetAuthenticatedUser(authInfo) != null;
		}

		if (!usersAvailable)
		{
			LoggerProvider.LogException(null, string.Format("Ошибка авторизации. Request = {0}, user: {1}.", request, authInfo.UserName));
		}

		return usersAvailable;
	}

	public bool CanConfigure(AuthInfo authInfo, String request)
	{
		CommonConfig config = _configStorageReader.GetConfig();

		if (IsSuperUserAuthInfo(authInfo, config))
		{
			return true;
		}

		// A null result means the config resolves no user for these credentials, which denies the
		// right.
		User authorizedUser = config.GetAuthorizedUser(authInfo);
		if (authorizedUser == null)
		{
			return false;
		}

		return authorizedUser.Group.CanConfigure;
	}

	public bool CanConfigureVideowall(AuthInfo authInfo, String request)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}

		CommonConfig config = _configStorageReader.GetConfig();

		if (IsSuperUserAuthInfo(authInfo, config))
		{
			return true;
		}

		User authorizedUser = config.GetAuthorizedUser(authInfo);
		if (authorizedUser == null)
		{
			return false;
		}

		return authorizedUser.Group.CanConfigureVideowall;
	}

	public bool CanBrowseVideowall(AuthInfo authInfo, String request)
	{
		if (authInfo == null)
		{
			throw new ArgumentNullException("authInfo");
		}

		CommonConfig config = _configStorageReader.GetConfig();

		if (IsSuperUserAuthInfo(authInfo, config))
		{
			return true;
		}

		User authorizedUser = config.GetAuthorizedUser(authInfo);
		if (authorizedUser == null)
		{
			return false;
		}

		// Either flag grants browsing, so a group that may configure the videowall may also browse
		// it.
		return authorizedUser.Group.CanBrowsingVideowall || authorizedUser.Group.CanConfigureVideowall;
	}

	List<AuthInfo> GetAuthorizedUsers()
	{
		CommonConfig config;
		// A corrupted-storage error reaches the caller, while any other read failure is logged and
		// yields an empty list, so IsAuthorized returns false instead of throwing.
		try
		{
			config = _configStorageReader.GetConfig();
		}
		catch (ConfigStorageCorruptedException)
		{
			throw;
		}
		catch (Exception ex)
		{
			LoggerProvider.LogException(ex, "auth. Невозможно произвести авторизацию: невозможно получить конфиг.");
			var failedResult = new List<AuthInfo>();
			return failedResult;
		}

		// The superuser goes first, so it can log in even when the config lists no users.
		var result = new List<AuthInfo>{ AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass) };
		result.AddRange(config.Users.Select(user => user.GetAuthInfo()));
		return result;
	}

	private Boolean IsSuperUserAuthInfo(AuthInfo authInfo, CommonConfig storageConfig)
	{
		// Rebuilding the superuser from the config lets it take the same name, ignore-case
		// password and type comparison as local users.
		var superUser = AuthInfo.CreateFromStrings(storageConfig.SuperUser, storageConfig.SuperPass);
		return authInfo.UserName == superUser.UserName
				&& authInfo.Password.Equals(superUser.Password, StringComparison.OrdinalIgnoreCase)
				&& authInfo.UserType == superUser.UserType;
	}
}
