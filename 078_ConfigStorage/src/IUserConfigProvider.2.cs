/*
 * Declares per-user config lookup by auth info and server URL, applying raw config bytes, and
 * disposal.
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
