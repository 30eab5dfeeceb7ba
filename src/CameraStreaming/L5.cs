/*
 * Adapts one camera family to the host's device framework. The driver registers a device type, a
 * model name, a name-based verificator and a JPEG-over-HTTP channel. Its stream factory swaps in
 * an RTP receiver for JPEG streams. Two PTZ controllers turn movement and preset calls into HTTP
 * requests: one fills path and XML body templates for its base class, the other builds CGI query
 * strings itself. The capabilities provider wraps a blocking loader in the Begin/End asynchronous
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

namespace CameraStreaming
{
    internal class VeldedorPtzCommands : PsiaInputController
    {
        public VeldedorPtzCommands(ConnectionParameters parameters)
            : base(parameters)
        {
        }

        /// <summary>
        /// In these paths, {0} stands for the channel number and, in the preset goto path, {1} for
        /// the preset id.
        /// </summary>
        protected override string GetChannelsPath()
        {
            return "/PTZCtrl/channels";
        }

        protected override string GetContinuousPath()
		{
			return "/PTZCtrl/channels/{0}/continuous";
		}
					
		protected override string GetPresetsPath()
		{
			return "/PTZCtrl/channels/{0}/presets";
		}

        protected override string GetHomePositionGotoPath()
        {
            return "/PTZCtrl/channels/{0}/homeposition/goto";
        }

        protected override string GetPresetGotoPath()
        {
            return "/PTZCtrl/channels/{0}/presets/{1}/goto";
        }

        protected override string GetFocusPath()
        {
            // Focus uses a /PSIA path, unlike the /PTZCtrl paths above.
            return "/PSIA/System/Video/inputs/channels/{0}/focus";
        }

        protected override string GetFocusDataTemplate()
        {
            return @"<FocusData version=""1.0"" xmlns=""urn:psialliance-org""><focus>{0}</focus></FocusData>";
        }

        protected override string GetPtzDataTemplate()
        {
            // {0}, {1} and {2} take the pan, tilt and zoom values.
            return "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
        }

        protected override string GetPtzDataFallbackTemplate()
        {
            return "<PTZData version=\"1.0\" xmlns=\"http://www.veldedor.com/ver10/XMLSchema\"><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
        }
    }

public class HeivisionDeviceDriver : DeviceEvents.DeviceDriverBase
    {
        /// <summary>
        /// The static constructor fills this dictionary, and RegisterDevices looks up the model
        /// name by GUID. That key and the TypeId values below must therefore stay equal, or the
        /// lookup throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Guid, string> KnownDeviceNames;
        
        static HeivisionDeviceDriver()
        {
            KnownDeviceNames = new Dictionary<Guid, string>();

            KnownDeviceNames.Add(new Guid("4062655A-DB43-4F1D-AAEC-6695966511A5"), "BL-xxxx");
            
            foreach (Guid id in KnownDeviceNames.Keys)
            {
                StreamHelpers.DeviceRegistry2.Register(id, KnownDeviceNames[id]);
            }
        }

        public Guid Id
        {
            get
            {
                // Builds a new Guid on each read, always with the same value, so equality
                // comparisons still hold.
                return new Guid("A1056B03-26B3-4D08-B8D4-39E34BE3C3C1");
            }
        }

        public string Name
        {
            get
            {
                return "Heivision";
            }
        }

        public string Manufacturer
        {
            get
            {
                return "Macroscop";
            }
        }

        public void Initialize(DeviceEvents.DeviceHost host)
        {
            // Set first, so the logger already points at the host's sink when registration runs.
            StreamHelpers.Logger.Sink = host.GetLogSink();
            RegisterDevices(host);
        }

        private void RegisterDevices(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor descriptor = new DeviceEvents.DeviceDescriptor();
            // The factory builds a new verificator on each call. Its case-insensitive pattern
            // accepts optional whitespace and one optional hyphen between the halves, so
            // "Heivision", "Hei-vision" and "HEI - VISION" all match.
            descriptor.VerificatorFactory = () => new CredentialVerificator(
                                    new Regex(@"Hei\s*-?\s*vision", RegexOptions.IgnoreCase), null, null, default(RegexVerificationFlags));

            descriptor.TypeId = new Guid("4062655A-DB43-4F1D-AAEC-6695966511A5");
            descriptor.ModelName = KnownDeviceNames[descriptor.TypeId];
            descriptor.VendorName = "Heivision";
            descriptor.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.DontStoreEvents;
            descriptor.CreateStream =
                (conParam, subParams) =>
                {
                    var s = new StreamHelpers.ConfiguredStream(conParam, subParams);
                    // Only the first sub-stream's format decides, so subParams must hold at least
                    // one entry or the indexing throws. For JPEG, the JPEG entry of ReceiverTypes
                    // becomes RtpFrameReceiver; other formats keep what ConfiguredStream set up.
                    if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.JPEG)
                    {
                        s.ReceiverTypes[Gardalor.IpDevices.ChannelStreamTypes.JPEG] = typeof(RtpFrameReceiver);
                    }

                    return s;
                };

            host.RegisterDescriptor(descriptor);

            DeviceEvents.ChannelRegistration registration = new DeviceEvents.ChannelRegistration();
            registration.TypeId = new Guid("4062655A-DB43-4F1D-AAEC-6695966511A5");
            registration.StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG;
            registration.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Http;
            registration.StreamSettings.StreamType = Gardalor.IpDevices.ChannelStreamTypes.JPEG;
            // Both arrays have two slots, left at their default element values.
            registration.StreamSettings.MainParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
            registration.StreamSettings.SubParameters = new Gardalor.IpDevices.Registration.DeviceParameters[2];
            host.RegisterChannel(registration);
        }
    }

    internal class StreamPtzController : StreamHelpers.PtzControllerBase
    {
        public StreamPtzController(ConnectionParameters parameters)
            : base(parameters)
        {
        }

        public override void ConfigureCapabilities()
        {
            Capabilities.ZoomSupports = true;
            Capabilities.ContiniousZoomSupports = true;
            Capabilities.HomePositionSupports = true;
            Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Left | PanTiltDirection.Right | PanTiltDirection.Up | PanTiltDirection.Down
                                                   | PanTiltDirection.UpLeft | PanTiltDirection.UpRight | PanTiltDirection.DownLeft | PanTiltDirection.DownRight;
        }
        
        public override string[] GetPresets()
        {
            // Each call re-queries the camera and stores the result in m_supportedPresetNames
            // before returning it.
            m_supportedPresetNames = LoadPresetNames();
            return m_supportedPresetNames;
        }
        private string[] LoadPresetNames()
        {
            return ParsePresetNames(SendRequest(
                $"/stw-cgi/ptzconfig.cgi?msubmenu=preset&action=view")).ToArray();
        }

        /// <summary>
        /// The dots are unescaped, so they match any character; preset numbers of any number of
        /// digits are picked up. An empty name is still captured.
        /// </summary>
        private static readonly Regex PresetNameRegex = new Regex(@"Channel.0.Preset.(?<number>\d+).Name=(?<name>\S*)");
        /// <summary>
        /// Null or empty input gives an empty list. Names come back in response order, and \S*
        /// stops at whitespace, so "Channel.0.Preset.1.Name=Gate Left" yields "Gate". The captured
        /// preset number is not used, so only a name's list position identifies it.
        /// </summary>
        internal static List<string> ParsePresetNames(string response)
        {
            List<string> b = new List<string>();
            if (string.IsNullOrEmpty(response))
            {
                return b;
            }
            foreach (Match match in PresetNameRegex.Matches(response))
            {
                if (match.Success)
                {
                    b.Add(match.Groups["name"].Value);
                }
            }
            return b;
        }

        public override void GotoPreset(int presetIndex)
        {
            // Shifts the zero-based index by one: index 2 sends Preset=3.
            SendRequest(string.Format(@"/stw-cgi/ptzcontrol.cgi?msubmenu=preset&action=control&Preset={0}", presetIndex + 1));
        }

        public override void GoHome()
        {
            SendRequest(@"/stw-cgi/ptzcontrol.cgi?msubmenu=home&action=control&Channel=0");
        }

        /// <summary>
        /// The shared prefix for pan, tilt and zoom sends NormalizedSpeed=True with every
        /// continuous move and zoom.
        /// </summary>
        private readonly string continuousPath = @"/stw-cgi/ptzcontrol.cgi?msubmenu=continuous&action=control&Channel=0&NormalizedSpeed=True";

        protected override void MoveContinuous(int pan, int tilt)
        {
            SendRequest(continuousPath + string.Format("&Pan={0}&Tilt={1}", pan, tilt));
        }

        protected override void ZoomIn(int speed)
        {
            SendRequest(continuousPath + string.Format("&Zoom={0}", speed));
        }

        protected override void ZoomOut(int speed)
        {
            // The sign of the value gives the zoom direction: speed 5 sends Zoom=-5 here and
            // Zoom=5 from ZoomIn.
            SendRequest(continuousPath + string.Format("&Zoom={0}", -speed));
        }

        public override void Stop()
        {
            SendRequest(@"/stw-cgi/ptzcontrol.cgi?msubmenu=stop&action=control&Channel=0&OperationType=All");
        }

        /// <summary>
        /// Only LoadPresetNames uses the returned text; the other callers discard it.
        /// </summary>
        private string SendRequest(string path)
        {
            return HttpRequestExecutor.ExecuteGetRequest( HttpHelper, BaseAddress, path);
        }
    }

    internal class CapabilitiesProvider : StreamHelpers.FirmwareQueryBase
    {
        private readonly CapabilityLoader capabilityLoader;
        private readonly Func<List<NamedCapability>> loadCapabilities;

        public CapabilitiesProvider(ConnectionParameters parameters)
            : base(parameters)
        {
            capabilityLoader = new CapabilityLoader(parameters, null);
            // Stored once, so each Begin call reuses the same delegate.
            loadCapabilities = LoadCapabilities;
        }

        public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
        {
            // The state object is passed to StartNew, so the returned task's AsyncState is that
            // object, as the Begin/End pattern expects.
            Task<List<NamedCapability>> task = Task.Factory.StartNew(s => loadCapabilities(), state);
            if (callback != null)
            {
                // The callback receives the finished task itself as its IAsyncResult, whether the
                // task completed, faulted or was cancelled.
                task.ContinueWith(t => callback(t));
            }
            return task;
        }

        public override DeviceCapabilities EndGetCapabilities(IAsyncResult result)
        {
            // result must be the task from BeginGetCapabilities, or the cast throws
            // InvalidCastException. GetResult blocks until the load ends and rethrows a loader
            // exception unwrapped rather than as an AggregateException. Only the capability names
            // are kept.
            return new DeviceCapabilities(((Task<List<NamedCapability>>)result).GetAwaiter().GetResult()
                .Select(p => p.Name).ToList());
        }

        private List<NamedCapability> LoadCapabilities()
        {
            return capabilityLoader.Load();
        }
    }

    internal sealed class DefaultItemCollection : ItemCollectionBase
    {
        public DefaultItemCollection()
        {
            Items = CreateItems();
        }

        private static List<DefaultItem> CreateItems()
        {
            // The order here becomes the order of Items.
            return new List<DefaultItem>
                {
                    new FirstDefaultItem(),
                    new SecondDefaultItem(),
                    new ThirdDefaultItem()
                };
        }
    }
}
