/*
 * Sets up an authenticator for one directory user. The constructor reads the password from the
 * auth info, binds a global catalog entry with the user's credentials, searches that catalog for
 * the user's objectSid by UPN and rebuilds the user with that SID. Derived classes may supply a
 * ready entry through TryGetDirectoryEntry and implement the group-based match against configured
 * users. Bind failures are turned into the library's typed directory exceptions.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;
using Gardalor.ActiveDirectory;
using Gardalor.ActiveDirectory.Exceptions;

internal abstract class AuthenticatorBase : IAuthenticator
{
    private readonly DirectoryEntry _globalCatalogEntry;
    private readonly ActiveDirectoryUser _directoryUser;

    /// <summary>
    /// The user is built twice: GetGlobalCatalogEntry reads the domain and credentials from
    /// DirectoryUser, so it must exist first, and the SID can only be searched once the entry
    /// exists. TryGetDirectoryEntry therefore runs from the base constructor, before any derived
    /// constructor body. The SID may be null when no user matches.
    /// </summary>
    protected AuthenticatorBase(Gardalor.AuthInfo authInfo)
    {
        var password = AuthInfoPasswordReader.ReadPassword(authInfo);
        _directoryUser = new ActiveDirectoryUser(authInfo.UserName, password);
        _globalCatalogEntry = GetGlobalCatalogEntry();
        var sid = FindUserSid(GlobalCatalogEntry, DirectoryUser);
        _directoryUser = new ActiveDirectoryUser(DirectoryUser.FullUserName, password, sid);
    }

    public abstract Gardalor.Config.User AuthWithActiveDirectoryGroup(System.Collections.Generic.IList<Gardalor.Config.User> configUsersList);

    public DirectoryEntry GlobalCatalogEntry
    {
        get { return _globalCatalogEntry; }
    }

    public ActiveDirectoryUser DirectoryUser
    {
        get { return _directoryUser; }
    }

    protected abstract bool TryGetDirectoryEntry(out DirectoryEntry entry);

    private DirectoryEntry GetGlobalCatalogEntry()
    {
        try
        {
            DirectoryEntry globalCatalogEntry;
            if (TryGetDirectoryEntry(out globalCatalogEntry))
            {
                return globalCatalogEntry;
            }
			
			globalCatalogEntry = new DirectoryEntry(
                String.Format("GC://{0}", DirectoryUser.Domain.ToLowerInvariant()),
                DirectoryUser.FullUserName,
                DirectoryUser.DomainPassword);
            //Доступ к свойству доменной учетной записи. При неверных данных возникает исключение COMException
            try
            {
                var obj = globalCatalogEntry.NativeObject;
            }
            catch
            {
                // Disposing keeps a failed bind from leaving the entry open; the rethrown
                // COMException then reaches the outer catch that maps its code.
                globalCatalogEntry.Dispose();
                throw;
            }
            return globalCatalogEntry;
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
            // Two specific COM error codes map to wrong-credential and domain-unavailable
            // exceptions. Any other code, and any non-COM exception from the block including
            // TryGetDirectoryEntry, becomes UnknownErrorActiveDirectoryException. Exceptions
            // thrown from this catch clause are not caught by the catch (Exception) clause below.
            var hr = e.ErrorCode;
            if (hr == -2147023570)
            {
                throw new WrongCredentialsActiveDirectoryException("See the inner exception for details.", e);
            }
            if (hr == -2147016646)
            {
                throw new DomainUnavailableActiveDirectoryException("See the inner exception for details.", e);
            }
            throw new UnknownErrorActiveDirectoryException("See the inner exception for details.", e);
        }
        catch (Exception e)
        {
            throw new UnknownErrorActiveDirectoryException("See the inner exception for details.", e);
        }
    }

    /// <summary>
    /// Searches the whole subtree for a person user whose userPrincipalName equals the escaped UPN,
    /// loading only objectSid; no match gives null.
    /// </summary>
    private static string FindUserSid(DirectoryEntry objDirectoryEntry, ActiveDirectoryUser user)
    {
        using (var activeSearch = new DirectorySearcher(objDirectoryEntry)
            {
                SearchScope = SearchScope.Subtree
            }
        )
        {
            activeSearch.PropertiesToLoad.Add("objectSid");
            var query = String.Format("(&(objectClass=user)(objectCategory=person)(userPrincipalName={0}))", EscapeLdapFilterValue(user.FullUserName));
            activeSearch.Filter = query;
            var objSearchResult = activeSearch.FindOne();
            return objSearchResult == null ? null : SearchResultSidReader.ReadObjectSid(objSearchResult);
        }
    }

    /// <summary>
    /// Writes the LDAP filter special characters as a backslash plus two hex digits so they match
    /// literally instead of acting as wildcards or grouping; a*b(c) becomes a\2ab\28c\29. Null and
    /// empty input are returned unchanged.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        var builder = new StringBuilder();
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\':
                    builder.Append(@"\5c");
                    break;
                case '*':
                    builder.Append(@"\2a");
                    break;
                case '(':
                    builder.Append(@"\28");
                    break;
                case ')':
                    builder.Append(@"\29");
                    break;
                case '\0':
                    builder.Append(@"\00");
                    break;
                default:
                    builder.Append(c);
                    break;
            }
        }
        return builder.ToString();
    }
}
