using Gardalor;
using Gardalor.Config;

/// <summary>
/// Tells whether the user a login names is blocked, by the configuration the holder gives and the blocking
/// rules.
/// </summary>
internal class UserBlockChecker
{
    private readonly ICommonConfigReader _configReader;
    private readonly BlockingRules _rules;
    private readonly BlockHistory _history;

    public UserBlockChecker(ICommonConfigReader configReader, BlockingRules rules, BlockHistory history)
    {
        _configReader = configReader;
        _rules = rules;
        _history = history;
    }

    /// <summary>
    /// A login naming no user of the configuration is not blocked (it is refused elsewhere).
    /// </summary>
    public bool IsUserBlocked(AuthInfo authInfo)
    {
        var user = _configReader.GetCommonConfig().GetUserByName(authInfo.UserName);
        return user != null && _rules.IsBlocked(user, _history);
    }
}

/// <summary>
/// When a user counts as blocked: when an administrator blocked the user in the configuration.
/// </summary>
internal class BlockingRules
{
    public bool IsBlocked(User user, BlockHistory history)
    {
        return user.IsBlocked;
    }
}

/// <summary>
/// The blocks a check has seen before; a check made for one request starts with none.
/// </summary>
internal class BlockHistory
{
}
