/*
 * Declares a disposable provider that builds a user's config from credentials and a server URL,
 * and applies raw config bytes.
 */
using System;
using Gardalor;
using Gardalor.Config;

public interface IUserConfigProvider : IDisposable
{
    CommonConfig TryGetConfigForUser(AuthInfo authInfo, string serverUrl, bool isImportantRequest);
    CommonConfig GetConfigForUserInternal(AuthInfo authInfo, string serverUrl);
    void ApplyConfigBytes(byte[] configBytes);
}
