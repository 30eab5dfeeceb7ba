using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.Responses;
using Gardalor.MessengerBotIntegrationDTO;

namespace Gardalor.MessengerBotIntegration.Responses
{
    /// <summary>The bot service's answer to one request: its status (used by BotServiceClient3 and BotUserService).</summary>
    public class BotServiceResult
    {
        private readonly ResultStatus _status;

        public BotServiceResult(ResultStatus status)
        {
            _status = status;
        }

        public ResultStatus GetResultStatus()
        {
            return _status;
        }
    }

    /// <summary>The bot service's answer with the data it sent (null when nothing came back).</summary>
    public class BotServiceResponse<T> : BotServiceResult
    {
        public BotServiceResponse(ResultStatus status, T data) : base(status)
        {
            Data = data;
        }

        public T Data { get; }
    }
}

namespace Gardalor.MessengerBotIntegration
{
    /// <summary>A user registered with the bot service for this system (read and sent as JSON).</summary>
    public class BotUser
    {
        public Guid Token { get; set; }

        public string Email { get; set; }

        /// <summary>The user group (<c>UserGroup.Id</c>) the user belongs to.</summary>
        public Guid GroupToken { get; set; }
    }

    /// <summary>The account's licence parameters at the bot service (passed through as JSON).</summary>
    public class BotServiceLicenceParameters
    {
    }

    /// <summary>An e-mail the bot service sends for the account (passed through as JSON).</summary>
    public class EmailParameters
    {
    }

    /// <summary>What a confirmation code confirms; sent in the query as its name.</summary>
    public enum ConfirmationCodeType
    {
    }
}

/// <summary>The bot service's REST calls on the system's users (those BotUserService makes).</summary>
public interface BotServiceClient
{
    Task<BotServiceResult> RegisterUserAsync(AccountCredential credentials, Guid systemToken, BotUser user);

    Task<BotServiceResponse<IEnumerable<BotUser>>> GetRegisteredUsersAsync(AccountCredential credentials, Guid systemToken);

    Task<BotServiceResult> UpdateUserAsync(AccountCredential credentials, Guid systemToken, BotUser user);

    Task<BotServiceResult> DeleteUserAsync(AccountCredential credentials, Guid systemToken, Guid userToken);
}

/// <summary>The bot service's account calls (BotServiceClient3's base list; nothing else calls it).</summary>
public interface IUserService
{
}

/// <summary>The cache of the bot service's users (BotUserService's base list; nothing else calls it).</summary>
public interface IBotUserStore : Gardalor.IService
{
}
