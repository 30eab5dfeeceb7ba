/*
 * Tree node for a REST object hierarchy: id, parent id, name, nested child nodes and brief
 * descriptions of the node's channels.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;

namespace ConfigStorage.Rest.Configure.Objects.Channels
{
    [Serializable]
    [GardalorSerializable]
    internal class RestSecObject
    {
        public Guid Id;
        public Guid ParentId;
        public string Name;
        public List<RestSecObject> ChildObjects;
        public List<RestChannelBriefDescription> ChildChannels;
    }
}
