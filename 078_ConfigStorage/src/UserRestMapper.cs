/*
 * Converts users to their REST forms and creates or updates users from a RestUser. Both output
 * methods share one type classification and one rule for the shown login. AddUserToConfig
 * validates the request, builds a plain or union user, sets its name and then applies the optional
 * fields. UpdateUserInConfig changes group and login only when they are supplied, then applies the
 * same optional fields through ChangeOptionalFields, so both paths follow one set of rules for
 * password, comment, blocked state and account name.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.ActiveDirectory;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;

class UserRestMapper
{
    /// <summary>
    /// Login comes from GetFullUserName, so Active Directory users show their full or display name
    /// rather than Name.
    /// </summary>
    public RestUser ToRestUser(User user)
    {
        var userType = GetRestUserType(user);

        var restUser = new RestUser
        {
            Id = user.Id,
            GroupId = user.Group.Id,
            Login = GetFullUserName(user),
            Comment = user.Comment,
            UserBlocked = user.IsBlocked,
            UserType = userType
        };
        return restUser;
    }

    /// <summary>
    /// The short form leaves out the comment and the blocked state.
    /// </summary>
    public RestUserDescription ToRestUserDescription(User user)
    {
        var userType = GetRestUserType(user);

        var restUser = new RestUserDescription
        {
            Id = user.Id,
            GroupId = user.Group.Id,
            Login = GetFullUserName(user),
            UserType = userType
        };
        return restUser;
    }


    /// <summary>
    /// Checks run in order (duplicate id, Active Directory type, blank login, duplicate login,
    /// unknown group), and the first failure throws before anything is added.
    /// </summary>
    public void AddUserToConfig(CommonConfig config, RestUser restUser)
    {
        if (config.GetUserById(restUser.Id) != null)
            throw new RestParsingException($"value of {nameof(restUser.Id)} ({restUser.Id}) is duplicated in config");
        if (restUser.UserType == RestUserType.ActiveDirectory)
            throw new RestParsingException($"value of {nameof(restUser.UserType)} ({restUser.UserType}) is incorrect, because it is impossible to add/modify Active Directory user using REST API.");
        if (string.IsNullOrWhiteSpace(restUser.Login))
            throw new RestParsingException($"value of {nameof(restUser.Login)} ({restUser.Login}) is incorrect, because value is empty");
        if ((config.GetUserByName(restUser.Login)) != null)
            throw new RestParsingException($"value of {nameof(restUser.Login)} ({restUser.Login}) is duplicated in config");

        var group = config.GetGroupById(restUser.GroupId);
        if (group == null)
            throw new RestParsingException($"value of {nameof(restUser.GroupId)} ({restUser.GroupId}) is not found in config");

        User user;
        if (restUser.UserType == RestUserType.Union)
        {
            // Only null is rejected here, so an empty AccountName passes.
            if (restUser.AccountName == null)
                throw new RestParsingException($"value of {nameof(restUser.AccountName)} ({restUser.AccountName}) is incorrect, value is empty.");

            user = new UnionUser { Id = restUser.Id, AccountName = restUser.AccountName, Group = group};
        }
        else
        {
            user = new User { Id = restUser.Id, Group = group};
        }
        // Name is set after construction so both user types get it the same way.
        user.Name = restUser.Login;
        ChangeOptionalFields(user, restUser);
        config.AddUser(user);
    }

    public void UpdateUserInConfig(CommonConfig config, RestUser restUser)
    {
        var user = config.GetUserById(restUser.Id);
        // A GroupId that matches the current group, or is Guid.Empty, keeps the group.
        if ((user.Group.Id != restUser.GroupId) && (restUser.GroupId != Guid.Empty))
        {
            var group = config.GetGroupById(restUser.GroupId);
            if (group == null)
                throw new RestParsingException($"value of {nameof(restUser.GroupId)} ({restUser.GroupId}) is not found in config");
            user.Group = group;
        }
        if (!string.IsNullOrWhiteSpace(restUser.Login))
        {
            var findUserWithSameName = config.GetUserByName(restUser.Login);
            // Finding the same user is allowed, so resubmitting a user's own login passes.
            if ((findUserWithSameName != null) && (findUserWithSameName != user))
                throw new RestParsingException($"value of {nameof(restUser.Login)} ({restUser.Login}) is duplicated in config");
            // This check follows the duplicate check and does not compare against the current
            // name, so any non-blank login for an external user throws, even an unchanged one;
            // clients must omit Login for such users.
            if (user.IsExternal)
                throw new RestParsingException($"value of {nameof(restUser.Login)} ({restUser.Login}) is incorrect, because it is impossible to modify login for ActiveDirectory user.");
            user.Name = restUser.Login;
        }
        ChangeOptionalFields(user, restUser);
    }

    /// <summary>
    /// A null or absent field keeps the current value; a password change is rejected for external
    /// users and AccountName is accepted only for union users.
    /// </summary>
    private void ChangeOptionalFields(User user, RestUser restUser)
    {
        if (restUser.NewPassword != null)
        {
            if (user.IsExternal)
                throw new RestParsingException($"value of {nameof(restUser.Login)} ({restUser.Login}) is incorrect, because it is impossible to modify login for ActiveDirectory user.");
            // The password is trimmed before hashing, so " abc " and "abc" store the same hash.
            var passHash = MD5Helper.MD5HashWithCheckEmpty(restUser.NewPassword.Trim());
            user.PassHash = passHash;
        }
        if (restUser.Comment != null)
            user.Comment = restUser.Comment;
        if (restUser.UserBlocked.HasValue)
            user.IsBlocked = restUser.UserBlocked.Value;

        if (restUser.AccountName != null)
        {
            if (!user.IsUnionUser)
                throw new RestParsingException($"value of {nameof(restUser.AccountName)} ({restUser.AccountName}) is incorrect, because it is impossible to modify AccountName for not Union user.");
            (user as UnionUser).AccountName = restUser.AccountName;
        }

    }

    private RestUserType GetRestUserType(User user)
    {
        // External is tested first, so a user that is both external and union reports
        // ActiveDirectory.
        if (user.IsExternal)
            return RestUserType.ActiveDirectory;
        if (user.IsUnionUser)
            return RestUserType.Union;
        return RestUserType.Standart;
    }

    /// <summary>
    /// An Active Directory group gives DisplayName, an Active Directory user gives FullUserName,
    /// and every other user gives Name.
    /// </summary>
    private static string GetFullUserName(User user)
    {
        if (user is ActiveDirectoryGroup)
            return user.DisplayName;
        if (user is ActiveDirectoryUser)
            return (user as ActiveDirectoryUser).FullUserName;
        return user.Name;
    }

}
