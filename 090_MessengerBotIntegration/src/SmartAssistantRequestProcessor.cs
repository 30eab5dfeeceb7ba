/*
 * Base class for request processors that builds, once in its constructor, the credentials that
 * derived classes read through UserAuthInfo, and leaves the actual work to ProcessRequestAsync.
 */
using Gardalor;
using Gardalor.ActiveDirectory;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using System.Threading.Tasks;

abstract class SmartAssistantRequestProcessor : IRequestProcessor
{
    private readonly AuthInfo _authInfo;
    private readonly SmartAssistantRequest _request;

    protected SmartAssistantRequestProcessor(SmartAssistantRequest request)
    {
        _request = request;
        // A missing password becomes an empty string, so the steps below and AuthInfo never
        // receive null.
        var password = request.Password ?? string.Empty;

        // Only Active Directory users get their password passed through
        // PasswordHelper.DecryptPassword and then ActiveDirectoryUser.GetEncryptedPassword; every
        // other user type keeps the password as it arrived.
        if (request.UserType == UserType.ActiveDirectory)
        {
            password = ActiveDirectoryUser.GetEncryptedPassword(PasswordHelper.DecryptPassword(password));
        }

        _authInfo = new AuthInfo()
        {
            UserName = request.Login,
            Password = password,
            UserType = request.UserType
        };
    }

    protected AuthInfo UserAuthInfo => _authInfo;

    protected SmartAssistantRequest Request => _request;

    public abstract Task ProcessRequestAsync();
}
