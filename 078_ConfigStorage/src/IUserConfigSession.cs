using System;
using Gardalor;
using Gardalor.Config;

/// <summary>
/// Declares a per-user config session that loads license bytes and is disposable, so callers must
/// dispose it.
/// </summary>
public interface IUserConfigSession : IDisposable
{
    CommonConfig TryGetConfigForUser(AuthInfo authInfo, string serverUrl, bool isImportantRequest);

    CommonConfig GetConfigForUserInternal(AuthInfo authInfo, string serverUrl);

    void LoadLicense(byte[] licenseData);
}
