/*
 * Keeps an in-memory list of bot users that is fetched from the remote bot service the first time
 * it is needed and then reused. Register and delete calls go to the service and then update that
 * list only if the service reports success. Results returned from the list are filtered so that
 * only users whose group appears in the current configuration are included. ClearCache empties the
 * list so the next call fetches it again, and RefreshUsersAsync fetches it again right away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.Responses;

public class BotUserService : IService, IBotUserStore
{
    private readonly BotServiceClient _botServiceClient;
    private readonly ICommonConfigReader _commonConfigReader;

    /// <summary>
    /// Null means the list has not been loaded yet, or was cleared; a failed fetch leaves it null,
    /// so the next call tries again.
    /// </summary>
    private ICollection<BotUser> _botUsers;

    public BotUserService(
        BotServiceClient botServiceClient,
        ICommonConfigReader commonConfigReader)
    {
        _botServiceClient = botServiceClient;
        _commonConfigReader = commonConfigReader;
    }

    public async Task<BotServiceResponse<ICollection<BotUser>>> GetBotUsersAsync()
    {
        var initializeListBotUsersResponse = await InitializeUsersListAsync();   
        if (initializeListBotUsersResponse.GetResultStatus() != ResultStatus.Success)
            return new BotServiceResponse<ICollection<BotUser>>(
                initializeListBotUsersResponse.GetResultStatus(), null);

        // The cached list itself stays unfiltered; only the returned copy leaves out users whose
        // group is no longer configured.
        var botUsers = GetBotUsersWithExistingGroupsOnly(_botUsers);
        return new BotServiceResponse<ICollection<BotUser>>(
            initializeListBotUsersResponse.GetResultStatus(), botUsers);
    }

    /// <summary>
    /// Never calls the service: before the first load this returns an empty list rather than null.
    /// </summary>
    public ICollection<BotUser> GetCachedBotUsers()
    {
        if (_botUsers == null)
            return new List<BotUser>();

        return GetBotUsersWithExistingGroupsOnly(_botUsers);
    }

    public async Task<BotServiceResult> RegisterUserAsync(BotUser botUser)
    {
        // The list has to be loaded first so that the Add below has a list to add to after a
        // successful registration.
        var initializeListBotUsersResponse = await InitializeUsersListAsync();
        if (initializeListBotUsersResponse.GetResultStatus() != ResultStatus.Success)
            return initializeListBotUsersResponse;

        // The settings are read again on each call, so a change to the configuration is picked up
        // by the next request.
        var serviceSettings = _commonConfigReader.GetCommonConfig().BotServiceSettings;
        var companyAccount = serviceSettings.CompanyAccount;
        var systemToken = serviceSettings.SystemToken;
        var registrationResponse = await _botServiceClient.RegisterUserAsync(companyAccount, systemToken, botUser);
        if (registrationResponse.GetResultStatus() == ResultStatus.Success)
            _botUsers.Add(botUser);

        return registrationResponse;
    }

    public async Task<BotServiceResult> UpdateUserAsync(BotUser botUser)
    {
        // The cached list is not changed here, so a cached user keeps its old values until the
        // list is fetched again.
        var serviceSettings = _commonConfigReader.GetCommonConfig().BotServiceSettings;
        var companyAccount = serviceSettings.CompanyAccount;
        var systemToken = serviceSettings.SystemToken;
        return await _botServiceClient.UpdateUserAsync(companyAccount, systemToken, botUser);
    }

    public async Task<BotServiceResult> DeleteUserAsync(BotUser botUser)
    {
        var serviceSettings = _commonConfigReader.GetCommonConfig().BotServiceSettings;
        var companyAccount = serviceSettings.CompanyAccount;
        var systemToken = serviceSettings.SystemToken;
        var resultInfo = await _botServiceClient.DeleteUserAsync(companyAccount, systemToken, botUser.Token);
        // If nothing has loaded the list yet, _botUsers is null here and there is nothing to remove
        // after the service deleted the user.
        if (resultInfo.GetResultStatus() == ResultStatus.Success)
            _botUsers?.Remove(botUser);

        return resultInfo;
    }

    public void ClearCache()
    {
        _botUsers = null;
    }

    public async Task<BotServiceResult> RefreshUsersAsync()
    {
        // If the fetch fails, the list that was already cached is kept and the failed result is
        // returned.
        var refreshBotUsersResponse = await GetRegisteredBotUsersFromServiceAsync();
        return refreshBotUsersResponse;
    }

    public async Task<BotServiceResponse<BotUser>> GetBotUserAsync(string email)
    {
        var initializeListBotUsersResponse = await InitializeUsersListAsync();   
        if (initializeListBotUsersResponse.GetResultStatus() != ResultStatus.Success)
            return new BotServiceResponse<BotUser>(initializeListBotUsersResponse.GetResultStatus(), null);

        // This looks in the unfiltered list, so a user whose group is not configured can still be
        // found; if no email matches, the status is still Success and the user is null.
        var botUser = _botUsers.FirstOrDefault(user => user.Email == email);
        return new BotServiceResponse<BotUser>(ResultStatus.Success, botUser);
    }

    private async Task<BotServiceResult> InitializeUsersListAsync()
    {
        if (_botUsers != null)
            return new BotServiceResult(ResultStatus.Success);

        var botServiceResponse = await GetRegisteredBotUsersFromServiceAsync();
        return botServiceResponse;
    }

    private async Task<BotServiceResult> GetRegisteredBotUsersFromServiceAsync()
    {
        var serviceSettings = _commonConfigReader.GetCommonConfig().BotServiceSettings;
        var companyAccount = serviceSettings.CompanyAccount;
        var systemToken = serviceSettings.SystemToken;
        var botServiceResponse = await _botServiceClient.GetRegisteredUsersAsync(companyAccount, systemToken);
        if (botServiceResponse.GetResultStatus() == ResultStatus.Success)
            _botUsers = botServiceResponse.Data.ToList();

        return botServiceResponse;
    }


    /// <summary>
    /// A user is kept when its GroupToken equals the Id of some configured group; for example, with
    /// groups A and B configured, a user with GroupToken C is left out, and if no groups are
    /// configured every user is left out.
    /// </summary>
    private ICollection<BotUser> GetBotUsersWithExistingGroupsOnly(ICollection<BotUser> botUsers)
    {
        var userGroups = _commonConfigReader.GetCommonConfig().UserGroups;
        return botUsers
            .Where(botUser => userGroups.Any(group => group.Id == botUser.GroupToken))
            .ToList();
    }
}
