using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A plug-in settings editor's request for what its analyst tells of itself (VideoAnalyst.GetAdditionalInfo);
    /// answered by AdditionalPluginInfoRequestProcessor with one object, none for an analyst no plug-in registered.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class AdditionalPluginInfoRequest : ServerRequest
    {
        public AdditionalPluginInfoRequest(string serverUrl, AuthInfo authInfo, Guid pluginId)
            : base(serverUrl, authInfo)
        {
            PluginId = pluginId;
        }

        /// <summary>The analyst's id (its type's GUID).</summary>
        public Guid PluginId { get; set; }
    }
}
