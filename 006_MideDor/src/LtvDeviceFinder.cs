    /// <summary>
    /// Discovers cameras on the local network over UDP. Starting a search opens a client on the
    /// discovery port and joins a multicast group. The probe is an XML message with a fresh Uuid,
    /// sent to the broadcast address on that same port. Each reply is parsed for a device
    /// description, which becomes the model name. Stopping the search leaves the multicast group
    /// again.
    /// </summary>
    internal class LtvDeviceFinder : Gardalor.IpDevices.Discovery.UdpDeviceFinderBase
    {
        private const int DiscoveryPort = 37020;
        private const string ProbeTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Probe><Uuid>{0}</Uuid><Types>inquiry</Types></Probe>";
        private readonly System.Net.IPAddress multicastAddress = System.Net.IPAddress.Parse("239.255.255.250");
        public override string GetName()
        {
            return "LTV M-Series DeviceFinder";
        }
        protected override void OnSearchStarting()
        {
            udpClient = UdpClientFactory.Create(null, new System.Nullable<int>(DiscoveryPort), false, true, false, true);
            udpClient.JoinMulticastGroup(multicastAddress);
        }
        protected override void OnSearchStopping()
        {
            udpClient.DropMulticastGroup(multicastAddress);
        }
        protected override Gardalor.IpDevices.Discovery.DeviceInformation ParseResponse(System.Net.IPEndPoint endPoint, byte[] data)
        {
            string text = System.Text.Encoding.ASCII.GetString(data);
            System.Xml.Linq.XDocument document;
            // DTDs are ignored and no resolver is set, so the reply is read without fetching
            // external resources.
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(text), settings))
            {
                document = System.Xml.Linq.XDocument.Load(reader);
            }
            // Replies with no root or no DeviceDescription element return null rather than a
            // device.
            if (document.Root == null)
            {
                return null;
            }
            // Using the root's default namespace lets the element match whether or not the reply
            // declares one.
            System.Xml.Linq.XNamespace ns = document.Root.GetDefaultNamespace();
            System.Xml.Linq.XElement description = document.Root.Element(ns + "DeviceDescription");
            if (description == null)
            {
                return null;
            }
            string model = description.Value;
            return new Gardalor.IpDevices.Discovery.DeviceInformation() { BrandName = "LTV", ModelName = model, SupportsOnvif = true, IpAddress = endPoint.Address.ToString() };
        }
        protected override byte[] SearchPayload { get
        {
            // A new Guid is formatted into the template on every access.
            return System.Text.Encoding.ASCII.GetBytes(string.Format(ProbeTemplate, (object)System.Guid.NewGuid()));
        } }
        protected override string ServiceName { get
        {
            return string.Format("Error searching for devices using {0}", (object)GetName());
        } }
        protected override void SendPayload(byte[] probe)
        {
            udpClient.Send(SearchPayload, SearchPayload.Length, new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, DiscoveryPort));
        }
    }
