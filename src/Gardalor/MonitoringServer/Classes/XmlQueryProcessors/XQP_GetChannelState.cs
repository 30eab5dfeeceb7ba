/*
 * Answers get_channel_state: reads channel_id from the query parameters, parses it as a Guid,
 * looks the channel up in the agent's channel states and returns its XML subtree in a successful
 * result. A missing, empty, unparsable or unknown id ends in a GardalorException instead of a
 * result.
 */
namespace Gardalor.MonitoringServer.Classes.XmlQueryProcessors
{
    using Gardalor.Monitoring;

    using System;
    using System.Linq;

    [Serializable]
    internal class XQP_GetChannelState : XmlQueryProcessor
    {
        public XQP_GetChannelState(string queryName)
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

        public override XmlQueryResult ProcessXmlQuery(object queryParams)
        {
            XmlQueryResult res = new XmlQueryResult(queryName, true, string.Empty, null);

            // queryParams is read dynamically, so an object without channel_id fails at run time
            // with a binder exception, not a GardalorException.
            string s = ((dynamic)queryParams).channel_id;

            Guid ci = Guid.Empty;
            // Null and empty are rejected in the else branch; any parse failure, such as a
            // non-Guid string, is rethrown as a GardalorException with its own message.
            if (s != null && s != "")
            {
                try
                {
                    ci = Guid.Parse(s);
                }
                catch (Exception)
                {
                    throw new Gardalor.GardalorException("Некорректно задан идентификатор канала.");
                }
            }
            else
            {
                throw new GardalorException("Не задан идентификатор канала - поле channel_id");
            }

            ChannelInfo chInfo = null;

            // The lock is held only for the lookup; ConstructChannelXml runs after it is released.
            lock (AgentMain.ChannelStates)
            {
                if (AgentMain.ChannelStates.Keys.Contains(ci))
                {
                    chInfo = AgentMain.ChannelStates[ci];
                }
                else
                {
                    throw new Gardalor.GardalorException("Не найден канал с заданным идентификатором");
                }
            }

            res.AddTree(XQP_GetServerState.ConstructChannelXml(chInfo));

            return res;
        }
    }
}
