/*
 * Wraps one user's directory binding. Create opens a domain PrincipalContext with the user's own
 * credentials, finds the user's UserPrincipal in it and keeps both for later queries. The Try
 * methods read the user's direct groups, the user's authorization groups, or the user members of a
 * group looked up by SID, each giving a bool and an out list. This object owns the context and
 * releases it in Dispose, so callers should wrap it in using.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Gardalor.ActiveDirectory;
using Gardalor.ActiveDirectory.Exceptions;

internal class ActiveDirectoryUserContext : IDisposable
{
    private readonly PrincipalContext _principalContext;
    private readonly UserPrincipal _userPrincipal;

    private ActiveDirectoryUserContext(PrincipalContext principalContext, UserPrincipal userPrincipal)
    {
        _principalContext = principalContext;
        _userPrincipal = userPrincipal;
    }

    /// <summary>
    /// If the user lookup throws, the new context is disposed before the exception is rethrown, so
    /// a failed Create leaves nothing open.
    /// </summary>
    public static ActiveDirectoryUserContext Create(ActiveDirectoryUser activeDirectoryUser, DirectoryEntry directoryEntry)
    {
        var principalContext = CreatePrincipalContext(activeDirectoryUser, directoryEntry);
        try
        {
            var userPrincipal = FindUserPrincipal(activeDirectoryUser, principalContext);
            return new ActiveDirectoryUserContext(principalContext, userPrincipal);
        }
        catch
        {
            principalContext.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Any exception from reading the groups is logged with the user's UPN and gives false with a
    /// null list; entries that fail one by one are skipped inside ToGroupPrincipals instead.
    /// </summary>
    public bool TryGetDirectGroups(out List<GroupPrincipal> groupPrincipals)
    {
        groupPrincipals = null;
        try
        {
            var groups = _userPrincipal.GetGroups();
            groupPrincipals = ToGroupPrincipals(groups);
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(
                "GetUsersDirectMembershipGroups",
                String.Format("Could not get direct groups for user {0} {1}",
                    _userPrincipal.UserPrincipalName,
                    ex));
        }
        return false;
    }

    /// <summary>
    /// Only PrincipalException is caught and turned into false; any other exception type reaches
    /// the caller.
    /// </summary>
    public bool TryGetAuthorizationGroups(out List<GroupPrincipal> groupPrincipals)
    {
        groupPrincipals = null;
        try
        {
            var groups = _userPrincipal.GetAuthorizationGroups();
            groupPrincipals = ToGroupPrincipals(groups);
            return true;
        }
        catch (PrincipalException ex)
        {
            ErrorLogger.LogException(ex, "Error in getting user authorization groups, see kb331951, kb2830145");
        }
        return false;
    }

    /// <summary>
    /// Returns false with a null list when the group has no SID or no group with that SID exists;
    /// lookup errors are not caught. On success the list holds only user members, including users
    /// of nested groups when recursive is true, and may be empty.
    /// </summary>
    public bool TryGetGroupMembers(ActiveDirectoryGroup group, bool recursive, out List<UserPrincipal> usersList)
    {
        usersList = null;
        if (String.IsNullOrEmpty(group.ObjectSid))
        {
            return false;
        }
        using (var foundGroup = GroupPrincipal.FindByIdentity(_principalContext, IdentityType.Sid, group.ObjectSid))
        {
            if (foundGroup == null)
            {
                return false;
            }

            using (var members = foundGroup.GetMembers(recursive))
            {
                usersList = members.OfType<UserPrincipal>().ToList();
            }
        }
        return true;
    }

    /// <summary>
    /// Tries the UPN first and uses the SID only when that found nothing and a SID is known. A
    /// thrown lookup error (kept as inner exception) and a final null both end in
    /// UserNotFoundActiveDirectoryException, so null is never returned.
    /// </summary>
    private static UserPrincipal FindUserPrincipal(ActiveDirectoryUser activeDirectoryUser, PrincipalContext principalContext)
    {
        UserPrincipal userPrincipal;
        try
        {
            userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, activeDirectoryUser.FullUserName);
            if (userPrincipal == null && !string.IsNullOrEmpty(activeDirectoryUser.ObjectSid))
            {
                userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.Sid, activeDirectoryUser.ObjectSid);
            }
        }
        catch (Exception ex)
        {
            throw new UserNotFoundActiveDirectoryException(String.Format("Could not find user {0} in context {1}",
                activeDirectoryUser.FullUserName,
                principalContext.Name),
                ex);
        }
        if (userPrincipal == null)
        {
            throw new UserNotFoundActiveDirectoryException(String.Format("Could not find user {0} in context {1}",
                activeDirectoryUser.FullUserName,
                principalContext.Name));
        }
        return userPrincipal;
    }

    /// <summary>
    /// If binding with the user's UPN and password throws, the context of the account running the
    /// process is used instead, but only when it is a domain context; otherwise the first failure
    /// is wrapped in DomainUnavailableActiveDirectoryException.
    /// </summary>
    private static PrincipalContext CreatePrincipalContext(
        ActiveDirectoryUser activeDirectoryUser,
        DirectoryEntry directoryEntry)
    {
        PrincipalContext principalContext;
        try
        {
            principalContext = new System.DirectoryServices.AccountManagement.PrincipalContext(
                System.DirectoryServices.AccountManagement.ContextType.Domain,
                directoryEntry.Name,
                activeDirectoryUser.FullUserName,
                activeDirectoryUser.DomainPassword);
        }
        catch (Exception exception)
        {
            principalContext = UserPrincipal.Current.Context;
            if (principalContext.ContextType == ContextType.Domain)
            {
                return principalContext;

            }
            throw new DomainUnavailableActiveDirectoryException("Error active directory getting principal context", exception);
        }

        return principalContext;
    }

    /// <summary>
    /// Calls MoveNext by hand inside the try so that a NoMatchingPrincipalException from one step
    /// is logged and the loop calls MoveNext again rather than ending the whole enumeration.
    /// Principals that are not groups are dropped.
    /// </summary>
    private List<GroupPrincipal> ToGroupPrincipals(IEnumerable<Principal> groups)
    {
        var result = new List<GroupPrincipal>();
        using (var enumerator = groups.GetEnumerator())
        {
            while (true)
            {
                try
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    var groupPrincipal = enumerator.Current as GroupPrincipal;
                    if (groupPrincipal != null)
                    {
                        result.Add(groupPrincipal);
                    }
                }
                catch (NoMatchingPrincipalException)
                {
                    ErrorLogger.LogError("NoMatchingPrincipalException", String.Format("Error in enumerating groups for user {0} ", _userPrincipal.UserPrincipalName));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Only the principal context is disposed; the UserPrincipal taken from it is left as is.
    /// </summary>
    public void Dispose()
    {
        if (_principalContext != null)
        {
            _principalContext.Dispose();
        }
    }
}
