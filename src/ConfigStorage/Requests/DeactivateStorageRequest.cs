/*
 * Credentialed command to a storage given as a plain URL string, which is wrapped in ServerUrls,
 * with Guid.Empty as the base id.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
    [Serializable]
    [GardalorSerializable]
    class DeactivateStorageRequest : CommandRequest
    {
        public DeactivateStorageRequest(string storageUrl, AuthInfo authInfo) : base(new ServerUrls(storageUrl), Guid.Empty, authInfo)
        {
        }
    }
}
