/*
 * Builds the get_all answer: a servers element holding one server subtree per entry of the agent's
 * server states, each with that server's channels, produced by the helpers of XQP_GetServerState.
 * ProcessXmlQuery wraps the tree in a successful result, while ProcessXmlQueryWithoutHeader
 * returns the bare tree for the raw request path.
 */
namespace Gardalor.MonitoringServer.Classes.XmlQueryProcessors
{
    using Gardalor.Monitoring;

    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    [Serializable]
    internal class XQP_GetAll : XmlQueryProcessor
    {
        public XQP_GetAll(string queryName)
            : base(queryName)
        {
        }

        public override bool NeedAuth
        {
            get
            {
                return false;
            }
        }

        public static XElement ConstructSystemXml()
        {
            Dictionary<string, VideoServerState> data = new Dictionary<string, VideoServerState>();

            // Server states are copied into a local dictionary under the lock so the XML can be
            // built after it is released.
            lock (AgentMain.ServerStatesLockObj)
            {
                foreach (var ServerUrl in AgentMain.ServerStates.Keys)
                {
                    data.Add(ServerUrl, AgentMain.ServerStates[ServerUrl]);
                }
            }

            // Channels are fetched after the server snapshot and without its lock; a server with no
            // channel states has no channelsInfo entry and gets an empty list, as in get_server_state.
            Dictionary<string, List<ChannelInfo>> channelsInfo = XQP_GetServerState.GetServerChannels();

            XElement root = new XElement("servers");

            foreach (var ServerUrl in data.Keys)
            {
                root.Add(XQP_GetServerState.ConstructServerXml(data[ServerUrl], channelsInfo.ContainsKey(ServerUrl) ? channelsInfo[ServerUrl] : new List<ChannelInfo>()));
            }

            return root;
        }

        public override XmlQueryResult ProcessXmlQuery(object queryParams)
        {
            // The result is always marked successful with an empty message; failures surface only
            // as exceptions.
            XmlQueryResult res = new XmlQueryResult(queryName, true, string.Empty, null);
            res.AddTree(ConstructSystemXml());

            return res;
        }

        public override XElement ProcessXmlQueryWithoutHeader()
        {
            return ConstructSystemXml();
        }
    }
}
