using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonTools.Tools.SharedResource;
using Gardalor.RealTimeFrameProviding;
using ParsecPlugin.Onvif.AccessControlService;

// The ONVIF one- and two-factor verification steps ParsecEventProcessor names and no file holds:
// the access-control system's verification request (its token and key) and the channel's face recognition are steps;
// when every condition holds over the steps gathered, the verification is granted, else each request is answered
// Denied. The access-control system's events come through the ONVIF events client (EventSubscription).
namespace ParsecPlugin.Onvif.AccessControlService
{
    [System.Xml.Serialization.XmlType(Namespace = "http://www.onvif.org/ver10/accesscontrol/wsdl")]
    public enum Decision
    {
        Granted,
        Denied
    }
}

namespace ParsecPlugin.Onvif.AccessGrantedEvents
{
    /// <summary>A credential the access-control system granted at one of the channel's access points.</summary>
    [Serializable]
    internal class AccessGrantedCredentialEvent : RawEvent
    {
        public string AccessPointToken { get; set; }

        public string CredentialToken { get; set; }
    }

    /// <summary>Raises each access granted at one of the given access points (one-factor verification).</summary>
    internal class AccessGrantedHandler
    {
        private readonly HashSet<string> _accessPointsIds;

        public AccessGrantedHandler(IEnumerable<string> accessPointsIds)
        {
            _accessPointsIds = new HashSet<string>(accessPointsIds ?? Enumerable.Empty<string>());
        }

        public event Action<AccessGrantedCredentialEvent> AccessGrantedCredentialReceived;

        public void ProcessChannelEvent(RawEvent rawEvent)
        {
            var granted = rawEvent as AccessGrantedCredentialEvent;
            if (granted != null && _accessPointsIds.Contains(granted.AccessPointToken))
                AccessGrantedCredentialReceived?.Invoke(granted);
        }
    }
}

namespace ParsecPlugin.Onvif
{
    /// <summary>The ONVIF connection of the Parsec server: its address, port and login.</summary>
    internal class OnvifConnectionSettings : OnvifServerSettings, IEquatable<OnvifConnectionSettings>
    {

        public bool Equals(OnvifConnectionSettings other) => other != null && Address == other.Address &&
            Port == other.Port && UserName == other.UserName && UserPassword == other.UserPassword;

        public override bool Equals(object obj) => Equals(obj as OnvifConnectionSettings);

        public override int GetHashCode() => (Address ?? "").GetHashCode() ^ Port;
    }

    /// <summary>The access-control system's event stream over ONVIF.</summary>
    internal interface IAccessControlClient : IDisposable
    {
        event Action<AccessControlEvent> EventReceived;
    }

    /// <summary>Makes the shared access-control client of an ONVIF connection.</summary>
    internal class SharedResourceHolderSettings : IResourceFactory<IAccessControlClient, OnvifConnectionSettings>
    {
        public Task<IAccessControlClient> CreateResourceAsync(OnvifConnectionSettings settings,
            CancellationToken cancellationToken)
        {
            return Task.FromResult<IAccessControlClient>(new OnvifAccessControlClient(settings));
        }
    }

    /// <summary>
    /// The access-control system's events as its ONVIF pull point gives them: a request of the access point
    /// (topic AccessControl/Request/...) is a verification event (its access point and credential token, which the
    /// decision is sent for); any other event naming an access point is an access-control event.
    /// </summary>
    internal class OnvifAccessControlClient : IAccessControlClient
    {
        private readonly EventSubscription _subscription;

        public OnvifAccessControlClient(OnvifConnectionSettings settings)
        {
            _subscription = EventSubscription.Create(settings);
            _subscription.EventReceived += OnEventReceived;
        }

        public event Action<AccessControlEvent> EventReceived;

        private void OnEventReceived(EventNotification notification)
        {
            var source = notification.Message?.Source?.Items;
            var accessPointToken = source?.FirstOrDefault(i => i.Name == "AccessPointToken")?.Value;
            if (accessPointToken == null)
                return;
            AccessControlEvent accessControlEvent;
            if ((notification.Topic ?? "").Contains("AccessControl/Request"))
                accessControlEvent = new VerificationEvent
                {
                    AccessPointToken = accessPointToken,
                    VerificationToken = accessPointToken,
                    Key = notification.Message.Data?.Items?.FirstOrDefault(i => i.Name == "CredentialToken")?.Value
                };
            else
                accessControlEvent = new AccessControlEvent { AccessPointToken = accessPointToken };
            EventReceived?.Invoke(accessControlEvent);
        }

        public void Dispose()
        {
            _subscription.EventReceived -= OnEventReceived;
            _subscription.Dispose();
        }
    }

    /// <summary>A step of a verification: what the access-control system or the channel reported.</summary>
    internal abstract class VerificationStepEvent
    {
        public DateTime Time { get; } = DateTime.Now;
    }

    /// <summary>An event of the access-control system.</summary>
    internal class AccessControlEvent : VerificationStepEvent
    {
        public string AccessPointToken { get; set; }
    }

    /// <summary>The access-control system asks for the second factor at an access point.</summary>
    internal class VerificationEvent : AccessControlEvent
    {
        public string VerificationToken { get; set; }

        public string Key { get; set; }
    }

    /// <summary>The channel recognized a face.</summary>
    internal class FaceRecognizedStep : VerificationStepEvent
    {
        public FaceRecognizedStep(RawEvent rawEvent)
        {
            RawEvent = rawEvent;
        }

        public RawEvent RawEvent { get; }
    }

    internal interface IVerificationCondition
    {
        bool IsSatisfied(IList<VerificationStepEvent> steps);
    }

    internal class AccessPointCondition : IVerificationCondition
    {
        private readonly HashSet<string> _accessPointsIds;

        public AccessPointCondition(IEnumerable<string> accessPointsIds)
        {
            _accessPointsIds = new HashSet<string>(accessPointsIds ?? Enumerable.Empty<string>());
        }

        public bool IsSatisfied(IList<VerificationStepEvent> steps) =>
            steps.OfType<VerificationEvent>().Any(e => _accessPointsIds.Contains(e.AccessPointToken));
    }

    internal class FaceRecognizedCondition : IVerificationCondition
    {
        public static readonly FaceRecognizedCondition Instance = new FaceRecognizedCondition();

        public bool IsSatisfied(IList<VerificationStepEvent> steps) => steps.OfType<FaceRecognizedStep>().Any();
    }

    /// <summary>
    /// Gathers the steps of the last 10 seconds: each verification request is raised as VerificationEventReceived
    /// unless, with the steps gathered, every condition holds; then VerificationGranted gets the steps and they are
    /// dropped.
    /// </summary>
    internal class VerificationEventHandler
    {
        private static readonly TimeSpan StepLifetime = TimeSpan.FromSeconds(10);
        private readonly IVerificationCondition[] _conditions;
        private readonly List<VerificationStepEvent> _steps = new List<VerificationStepEvent>();

        public VerificationEventHandler(IVerificationCondition[] conditions)
        {
            _conditions = conditions;
        }

        public event Action<List<VerificationStepEvent>> VerificationGranted;
        public event Action<VerificationStepEvent> VerificationEventReceived;

        public void ProcessChannelEvent(RawEvent rawEvent)
        {
            if (rawEvent != null && rawEvent.GetType().Name.StartsWith("FaceRecognized", StringComparison.Ordinal))
                Process(new FaceRecognizedStep(rawEvent));
        }

        public void ProcessChannelEvent(AccessControlEvent accessControlEvent)
        {
            Process(accessControlEvent);
        }

        private void Process(VerificationStepEvent step)
        {
            List<VerificationStepEvent> granted = null;
            lock (_steps)
            {
                _steps.RemoveAll(s => DateTime.Now - s.Time > StepLifetime);
                _steps.Add(step);
                if (_steps.OfType<VerificationEvent>().Any() && _conditions.All(c => c.IsSatisfied(_steps)))
                {
                    granted = new List<VerificationStepEvent>(_steps);
                    _steps.Clear();
                }
            }
            if (granted != null)
                VerificationGranted?.Invoke(granted);
            else if (step is VerificationEvent)
                VerificationEventReceived?.Invoke(step);
        }
    }
}
