// Stand-in for the access-control server's network service (LNetworkService, SOAP over HTTP) that the RusGuard
// integration's client (CalraTec.LNetworkServiceClient) talks to: the session operations, the event log's pages and the
// employee register (groups, employees, their photos), on one HTTP port of 127.0.0.1. It keeps the sessions it opened,
// the log of events it is handed (numbering each event) and the groups and employees it is handed, and answers from them.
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

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetAcsEmployeeGroups", ReplyAction = Contract.Ns + "/ILNetworkService/GetAcsEmployeeGroupsResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAcsEmployeeGroupsResponse GetAcsEmployeeGroups(GetAcsEmployeeGroupsRequest request);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetAcsEmployees", ReplyAction = Contract.Ns + "/ILNetworkService/GetAcsEmployeesResponse")]
        GetAcsEmployeesResponse GetAcsEmployees(GetAcsEmployeesRequest request);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetAcsEmployee", ReplyAction = Contract.Ns + "/ILNetworkService/GetAcsEmployeeResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAcsEmployeeResponse GetAcsEmployee(GetAcsEmployeeRequest request);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetAcsEmployeePhotoInfos", ReplyAction = Contract.Ns + "/ILNetworkService/GetAcsEmployeePhotoInfosResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAcsEmployeePhotoInfosResponse GetAcsEmployeePhotoInfos(GetAcsEmployeePhotoInfosRequest request);

        [OperationContract(Action = Contract.Ns + "/ILNetworkService/GetAcsEmployeePhoto", ReplyAction = Contract.Ns + "/ILNetworkService/GetAcsEmployeePhotoResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetAcsEmployeePhotoResponse GetAcsEmployeePhoto(GetAcsEmployeePhotoRequest request);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class NetworkServer : INetworkServer, IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<LogMessage> _log = new List<LogMessage>();
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly List<AcsEmployeeGroup> _groups = new List<AcsEmployeeGroup>();
        private readonly List<AcsEmployeeFull> _employees = new List<AcsEmployeeFull>();
        private readonly Dictionary<string, List<byte[]>> _photos = new Dictionary<string, List<byte[]>>();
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

        // Puts a top-level group (with the groups under it) in the register.
        public void AddGroup(AcsEmployeeGroup group)
        {
            lock (_lock)
                _groups.Add(group);
        }

        // Puts an employee and the employee's photos (numbered from 0 in the order given) in the register.
        public void AddEmployee(AcsEmployeeFull employee, params byte[][] photos)
        {
            lock (_lock)
            {
                _employees.Add(employee);
                _photos[employee.ID] = photos.ToList();
            }
        }

        public GetAcsEmployeeGroupsResponse GetAcsEmployeeGroups(GetAcsEmployeeGroupsRequest request)
        {
            lock (_lock)
                return new GetAcsEmployeeGroupsResponse(_groups.ToArray());
        }

        // One page of the employees (the removed ones only if asked for), in the order they were added.
        public GetAcsEmployeesResponse GetAcsEmployees(GetAcsEmployeesRequest request)
        {
            lock (_lock)
            {
                var all = _employees.Where(e => request.isShowRemoved || !e.IsRemoved).ToList();
                var page = all.Skip(request.pageNumber * request.pageSize).Take(request.pageSize)
                    .Select(e => new AcsEmployeeSlim { Id = e.ID, FirstName = e.FirstName, SecondName = e.SecondName, LastName = e.LastName })
                    .ToArray();
                var pageCount = request.pageSize == 0 ? 0 : (all.Count + request.pageSize - 1) / request.pageSize;
                return new GetAcsEmployeesResponse { GetAcsEmployeesResult = new EmployeesInfoData2 { PageCount = pageCount, Value = page } };
            }
        }

        public GetAcsEmployeeResponse GetAcsEmployee(GetAcsEmployeeRequest request)
        {
            lock (_lock)
                return new GetAcsEmployeeResponse { GetAcsEmployeeResult = _employees.FirstOrDefault(e => e.ID == request.id) };
        }

        public GetAcsEmployeePhotoInfosResponse GetAcsEmployeePhotoInfos(GetAcsEmployeePhotoInfosRequest request)
        {
            lock (_lock)
            {
                var infos = _employees.Where(e => (request.includeRemovedEmployees || !e.IsRemoved) && _photos[e.ID].Count > 0)
                    .Select(e => new AcsEmployeePhotosInfo
                    {
                        Id = e.ID,
                        Photos = Enumerable.Range(0, _photos[e.ID].Count).Select(n => new AcsEmployeePhotoInfo { PhotoNumber = n }).ToArray()
                    })
                    .ToArray();
                return new GetAcsEmployeePhotoInfosResponse { GetAcsEmployeePhotoInfosResult = infos };
            }
        }

        public GetAcsEmployeePhotoResponse GetAcsEmployeePhoto(GetAcsEmployeePhotoRequest request)
        {
            lock (_lock)
                return new GetAcsEmployeePhotoResponse { GetAcsEmployeePhotoResult = _photos[request.employeeId][request.photoNumber] };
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
