/*
 * Declares a service that computes a user's config hash against a server URL and resets sync
 * state.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;

internal interface IUserConfigHashService : IService
{
    SingleUserConfigHash GetSingleUserConfigHashAsync(User user, string serverUrl);
    void ResetSyncState();
}
