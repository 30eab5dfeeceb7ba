/*
 * Single-object request to a storage about one server's attachment; ServerId names the server and
 * the base id is Guid.Empty.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
    [Serializable]
    [GardalorSerializable]
    class ServerAttachmentStatusRequest : SingleObjectRequest
    {
        [OptionalField] public Guid ServerId;

        /// <summary>
        /// Takes the credentials before serverId, unlike the config request, which takes serverId
        /// first.
        /// </summary>
        public ServerAttachmentStatusRequest(ServerUrls storageUrl, AuthInfo authInfo, Guid serverId) : base(storageUrl,
            Guid.Empty, authInfo)
        {
            ServerId = serverId;
        }
    }
}
