/*
 * Single-object request asking the storage for one server's config; the server is named by
 * ServerId while the base id stays Guid.Empty.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
    [Serializable]
    [GardalorSerializable]
    class GetSingleServerConfigFromStorageRequest : SingleObjectRequest
    {
        /// <summary>
        /// Deserializing data without this field leaves it as Guid.Empty.
        /// </summary>
        [OptionalField] public Guid ServerId;

        public GetSingleServerConfigFromStorageRequest(ServerUrls storageUrl, Guid serverId, AuthInfo authInfo) :
            base(storageUrl, Guid.Empty, authInfo)
        {
            ServerId = serverId;
        }
    }
}
