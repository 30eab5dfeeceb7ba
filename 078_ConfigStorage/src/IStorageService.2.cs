/*
 * Declares a service that reports whether a storage is attached, reads and saves StorageInfo, and
 * hands out an IConfigStorageReceiver, optionally for given auth info and a URL.
 */
using Gardalor;
using Gardalor.AdminActionLogging;
using Gardalor.Config;
using ConfigStorage.StorageProviding;

internal interface IStorageService : IService
{
	bool IsStorageAttached();

	StorageInfo GetStorageInfo();

	void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo);

	IConfigStorageReceiver GetReceiver();

	IConfigStorageReceiver GetReceiver(AuthInfo authInfo);

	IConfigStorageReceiver GetReceiver(AuthInfo authInfo, string url);
}
