/*
 * Replies to a smart assistant request with the profile of the user whose credentials came with
 * the request. It asks the authorizator for the authenticated user and copies the id, name,
 * blocked flag, password hash and group id into a REST User. It then wraps that user with an OK
 * code. Any exception is logged with the user name and then rethrown.
 */
namespace MessengerBotIntegration.SmartAssistant.RequestProcessors
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    using Gardalor;
    using Gardalor.ActiveDirectory;
    using Gardalor.Config;
    using Gardalor.MessengerBotIntegration.DataTransferObject;

    using MessengerBotIntegration.SmartAssistant.Types;
    using MessengerBotIntegration.SmartAssistant.Types.RestTypes;

    using User = MessengerBotIntegration.SmartAssistant.Types.RestTypes.User;

    /// <inheritdoc />
    internal class GetUserRequestProcessor : SmartAssistantReplyingRequestProcessor<PayloadWrapper<User>>
    {
        /// <summary>
        /// Resolves the request's UserAuthInfo into the stored user record.
        /// </summary>
        private readonly IAuthorizator _authorizator;
        private readonly IMcLogger _logger = SmartAssistantLoggers.ServiceLogger;

        /// <inheritdoc />
        public GetUserRequestProcessor(ISmartAssistantClient smartAssistantConnection, SmartAssistantRequest smartAssistantRequest, IAuthorizator authorizator) : base(smartAssistantConnection, smartAssistantRequest)
        {
            _authorizator = authorizator;
        }

        /// <inheritdoc />
        protected override async Task<PayloadWrapper<User>> ProcessRequestAsync()
        {
            try
            {
                var requestingUser = _authorizator.TryGetAuthenticatedUser(UserAuthInfo);
                var userResult = new User
                {
                    Id = requestingUser.Id,
                    Name = requestingUser.Name,
                    IsBlocked = requestingUser.IsBlocked,
                    PassHash = requestingUser.PassHash,
                    UserGroup = requestingUser.Group.Id
                };
                var adUser = requestingUser as ActiveDirectoryUser;
                if (adUser != null)
                {
                    // For Active Directory users the reply carries FullUserName instead of the
                    // account name; all other users keep Name.
                    userResult.Name = adUser.FullUserName;
                }

                var result = new PayloadWrapper<User>
                {
                    Code = HttpStatusCode.OK,
                    ErrorMessage = string.Empty,
                    Payload = userResult
                };
                return result;
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, $"Ошибка при запросе информации о пользователе {UserAuthInfo.UserName}");
                // A bare throw rethrows the same exception with its stack trace intact, so the
                // caller still sees the failure after it has been logged.
                throw;
            }
        }
    }
}
