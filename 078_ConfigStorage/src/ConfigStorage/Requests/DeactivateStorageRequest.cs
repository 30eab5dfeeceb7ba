using System;
using Gardalor;
using Gardalor.ClientServer;

namespace ConfigStorage.Requests
{
    [Serializable]
    class DeactivateStorageRequest : CommandRequest
    {
        /// <summary>
        /// Carries only the URL and credentials; the object id is always Guid.Empty.
        /// </summary>
        public DeactivateStorageRequest(string storageUrl, AuthInfo authInfo) : base(storageUrl, Guid.Empty, authInfo)
        {
        }
    }
}
