/*
 * Declares fetching one user's config hash for a server URL and refreshing hashes.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;

internal interface ISingleUserConfigHashService : IService
{
  SingleUserConfigHash GetSingleUserConfigHashAsync(User user, string serverUrl);

  void RefreshConfigHash();
}
