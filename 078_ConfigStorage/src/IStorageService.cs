using Gardalor;
using Gardalor.ClientServer;
using ConfigStorage.StorageProviding;

/// <summary>
/// Holds the settings of the configuration storage and builds the client that talks to it.
/// </summary>
internal interface IStorageService : IService
{
  bool IsStorageAvailable();

  StorageInfo GetStorageInfo();

  void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo);

  /// <summary>
  /// The overloads differ in whether credentials and server addresses are supplied by the caller.
  /// </summary>
  IServerConfigClient LoadStorageSettings();

  IServerConfigClient LoadStorageSettings(AuthInfo authInfo);

  IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls);

  /// <summary>
  /// Raised when this server is attached to a storage (a storage location with a URL is saved).
  /// </summary>
  event System.Action AttachmentChanged;
}
