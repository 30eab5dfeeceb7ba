/*
 * Command request that sends a whole common config to a storage address, passing Guid.Empty and
 * the credentials to the base.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

namespace ConfigStorage.Requests
{
    [Serializable]
    [GardalorSerializable]
    class AttachSystemToStorageRequest : CommandRequest
    {
        /// <summary>
        /// OptionalField lets data without this field still deserialize, leaving it null.
        /// </summary>
        [OptionalField] public CommonConfig SystemConfig;

        public AttachSystemToStorageRequest(ServerUrls storageUrl, CommonConfig systemConfig, AuthInfo authInfo) : base(
            storageUrl,
            Guid.Empty, authInfo)
        {
            SystemConfig = systemConfig;
        }
    }
}
