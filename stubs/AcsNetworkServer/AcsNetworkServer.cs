// Stand-in for the access-control server's network service (LNetworkService, SOAP over HTTP) that the RusGuard
// integration's client (CalraTec.LNetworkServiceClient) talks to: the session operations and the event log's pages, on
// one HTTP port of 127.0.0.1. It keeps the sessions it opened and the log of events it is handed, numbers each event
// and answers the log's pages from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CalraTec;

namespace AcsNetworkServer
{
    // The operations of the service's contract (CalraTec.ILNetworkService) that the stand-in serves, under the same
    // names, actions and message formats.
    internal static class Contract
    {
        public const string Ns = "http://www.rusguardsecurity.ru";
    }

    [ServiceContract(Name = "ILNetworkService", Namespace = Contract.Ns)]
    public interface INetworkServer
    {
        [OperationContract(Action = Contract.Ns + "/ILNetworkService/Connect", ReplyAction = Contract.Ns + "/ILNetworkService/ConnectResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        string Connect();

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/Disconnect", ReplyAction = Contract.Ns + "/ILNetworkService/DisconnectResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        void Disconnect(string connectionId);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetLastEvent", ReplyAction = Contract.Ns + "/ILNetworkService/GetLastEventResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetLastEventResponse GetLastEvent(GetLastEventRequest request);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetEvents", ReplyAction = Contract.Ns + "/ILNetworkService/GetEventsResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetEventsResponse GetEvents(GetEventsRequest request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class NetworkServer : INetworkServer, IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<LogMessage> _log = new List<LogMessage>();
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly System.ServiceModel.ServiceHost _host;
        private long _lastId;

        public NetworkServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/LNetworkServer/LNetworkService.svc";
            _host = new System.ServiceModel.ServiceHost(this);
            _host.AddServiceEndpoint(typeof(INetworkServer), new BasicHttpBinding(BasicHttpSecurityMode.None), Url);
            _host.Open();
        }

        public string Url { get; private set; }

        // The pages of events asked for so far.
        public int EventPolls { get; private set; }

        public int SessionCount
        {
            get { lock (_lock) return _sessions.Count; }
        }

        // Puts an event in the log under the next number.
        public long Add(LogMessage message)
        {
            lock (_lock)
            {
                message.Id = ++_lastId;
                _log.Add(message);
                return message.Id;
            }
        }

        public string Connect()
        {
            lock (_lock)
            {
                var id = Guid.NewGuid().ToString();
                _sessions.Add(id);
                return id;
            }
        }

        public void Disconnect(string connectionId)
        {
            lock (_lock)
                _sessions.Remove(connectionId);
        }

        public GetLastEventResponse GetLastEvent(GetLastEventRequest request)
        {
            lock (_lock)
            {
                var last = Matching(request.msgTypes, request.msgSubTypes).LastOrDefault();
                var page = last == null ? new LogMessage[0] : new[] { last };
                return new GetLastEventResponse { GetLastEventResult = new LogData { Count = page.Length, Messages = page } };
            }
        }

        // The events after fromMessageId within the time range, in the order asked for, one page of pageSize.
        public GetEventsResponse GetEvents(GetEventsRequest request)
        {
            lock (_lock)
            {
                EventPolls++;
                var all = Matching(request.msgTypes, request.msgSubTypes).Where(m => m.Id > request.fromMessageId).ToList();
                if (request.sortOrder == SortOrder.Desc)
                    all.Reverse();
                var page = all.Skip(request.pageNumber * request.pageSize).Take(request.pageSize).ToArray();
                return new GetEventsResponse { GetEventsResult = new LogData { Count = all.Count, Messages = page } };
            }
        }

        private IEnumerable<LogMessage> Matching(LogMsgType[] types, LogMsgSubType[] subTypes)
        {
            return _log.Where(m => (types == null || types.Length == 0 || types.Contains(m.LogMessageType))
                && (subTypes == null || subTypes.Length == 0 || subTypes.Contains(m.LogMessageSubType)));
        }

        public void Dispose()
        {
            _host.Close();
        }
    }
}
