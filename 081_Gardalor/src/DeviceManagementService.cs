/// <summary>
/// Implements the ONVIF device-management service contract for one virtual device, answering
/// discovery and description calls from fixed values, the current clock and the address each
/// request arrived on. The constructor fixes the device id as a string, and GetDeviceInformation
/// reports it. GetCapabilities and GetServices read the incoming WCF message's Via address and pass
/// its scheme-and-authority root to the shared ServiceInfoRegistry entries, so the returned
/// endpoints are built from the address the client used. The static helpers need no instance: one
/// builds the device-service URL from a base address, and the other checks an operation name
/// against a fixed set that a caller can use to skip authentication. The remaining contract members
/// throw NotImplementedException when called.
/// </summary>
internal class DeviceManagementService : Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.IDevice
    {
        /// <summary>
        /// Holds the Guid as text so each GetDeviceInformation call can return it without
        /// formatting it again; it is set once in the constructor and never changes.
        /// </summary>
        private readonly string _deviceId;

        public DeviceManagementService(System.Guid deviceId)
        {
            // Guid.ToString() with no format uses the "D" form: 32 lowercase hex digits in five
            // hyphen-separated groups, 36 characters in all. This string is what clients see as
            // the device's identifier, so changing the format changes the value reported for the
            // same Guid.
            this._deviceId = deviceId.ToString();
        }

        /// <summary>
        /// Needs no instance, so the URL can be built before any service object exists.
        /// </summary>
        public static string BuildDeviceServiceUrl(string baseAddress)
        {
            return string.Format("{0}{1}", baseAddress, "/onvif/device_service");
        }

        /// <summary>
        /// Returns true only when the name is one of the seven entries in
        /// UnauthenticatedOperations. The set is static, so every instance and every caller shares
        /// one list.
        /// </summary>
        public static bool IsUnauthenticatedOperation(string operationName)
        {
            // HashSet<string> with no comparer argument uses ordinal, case-sensitive matching:
            // "GetServices" matches, but "getservices" or "GetServices " does not. A null name
            // gives false rather than an exception, because HashSet accepts null lookups.
            if (DeviceManagementService.UnauthenticatedOperations.Contains(operationName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a new response on every call and does not read the request; only the serial value
        /// differs between devices, taken from the id given to the constructor.
        /// </summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDeviceInformationResponse GetDeviceInformation(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDeviceInformationRequest request)
        {
            // The firmware version is a fixed literal, so clients see the same value whatever the
            // host runs.
            string firmwareVersion = "3.5.34";
            string deviceID = this._deviceId;
            // The arguments are positional, so their order must match the response constructor's
            // parameter order. The manufacturer and model literals also appear in GetScopes, which
            // builds the name and hardware scopes from them; changing one place without the other
            // makes the two operations report different names.
            return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDeviceInformationResponse("Brirarel", "ONVIF Server", firmwareVersion, deviceID, "1");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SystemDateTime GetSystemDateAndTime()
        {
            // Reads the clock once and derives the local time from that same instant. Two separate
            // clock reads could straddle a second or midnight boundary and report UTC and local
            // times that describe different moments.
            System.DateTime utcNow = System.DateTime.UtcNow;
            // ToLocalTime uses the host machine's time-zone settings, so the local fields follow
            // the server's zone, not the client's. For example, UTC 23:30:15 on 31 December on a
            // host at UTC+2 gives local 01:30:15 on 1 January, so the Day, Month and Year fields
            // differ as well as the hour.
            System.DateTime local = utcNow.ToLocalTime();
            // Only the UTC and local date-time parts are filled; seconds are the finest unit sent,
            // and any milliseconds are dropped.
            return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SystemDateTime
            {
                UTCDateTime = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DateTime
                {
                    Date = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Date
                    {
                        Day = utcNow.Day, Month = utcNow.Month, Year = utcNow.Year
                    },
                    Time = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Time
                    {
                        Hour = utcNow.Hour, Minute = utcNow.Minute, Second = utcNow.Second
                    }
                },
                LocalDateTime = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DateTime
                {
                    Date = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Date
                    {
                        Day = local.Day, Month = local.Month, Year = local.Year
                    },
                    Time = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Time
                    {
                        Hour = local.Hour, Minute = local.Minute, Second = local.Second
                    }
                }
            };
        }

        /// <summary>
        /// Ignores the request and returns six scopes on every call, all marked Fixed. Because
        /// SetScopes, AddScopes and RemoveScopes throw NotImplementedException, this list never
        /// changes at run time.
        /// </summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetScopesResponse GetScopes(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetScopesRequest request)
        {
            // The type and profile scopes are literal URIs. Only the name and hardware scopes
            // below are built from values.
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope videoEncoderScope =
                new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope()
                {
                    ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed,
                    ScopeItem = "onvif://www.onvif.org/type/video_encoder"
                };
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope analyticsScope = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope
            {
                ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed,
                ScopeItem = "onvif://www.onvif.org/type/Network_Video_Analytic"
            };
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope streamingScope =
                new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope()
                {
                    ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed,
                    ScopeItem = "onvif://www.onvif.org/Profile/Streaming"
                };
            string escapedHardware = System.Uri.EscapeDataString("ONVIF Server");
            // Joins manufacturer and model with a space and then escapes the whole string, so
            // "Brirarel ONVIF Server" becomes "Brirarel%20ONVIF%20Server". Escaping after joining
            // also encodes the space added by the format string.
            string escapedName =
                System.Uri.EscapeDataString(string.Format("{0} {1}", "Brirarel", "ONVIF Server"));
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope nameScope = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope
            {
                ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed, ScopeItem = string.Format("onvif://www.onvif.org/name/{0}", escapedName)
            };
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope hardwareScope = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope
            {
                ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed, ScopeItem = string.Format("onvif://www.onvif.org/hardware/{0}", escapedHardware)
            };
            Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope locationScope = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope
            {
                ScopeDef = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScopeDefinition.Fixed, ScopeItem = "onvif://www.onvif.org/location/"
            };
            // The array order is the order clients receive. It differs from the order the locals
            // are built in, with hardware placed before name.
            return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetScopesResponse(new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope[]
            {
                videoEncoderScope,
                analyticsScope,
                streamingScope,
                hardwareScope,
                nameScope,
                locationScope
            });
        }

        /// <summary>
        /// Ignores the request and reports capabilities for six services, each built by its
        /// registry entry from the same base address. Media2 is not reported here, although
        /// GetServices includes it.
        /// </summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCapabilitiesResponse GetCapabilities(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCapabilitiesRequest request)
        {
            // OperationContext.Current belongs to the WCF call being handled, so this line only
            // works inside a service operation; outside one, Current is null and the access
            // throws. Via is the address the message was received on, not a configured address, so
            // clients that reach the host by different names or ports get roots that match their
            // own request.
            string authority = System.ServiceModel.OperationContext.Current.IncomingMessageProperties.Via.Authority;
            string scheme = System.ServiceModel.OperationContext.Current.IncomingMessageProperties.Via.Scheme;
            string address = string.Format("{0}://{1}", scheme, authority);
            // AnalyticsDevice and Receiver are not top-level members; they go under the Extension
            // object.
            return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCapabilitiesResponse(new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Capabilities
            {
                Device = ServiceInfoRegistry.DeviceService.GetCapabilities(address),
                Media = ServiceInfoRegistry.MediaService.GetCapabilities(address),
                Events = ServiceInfoRegistry.EventService.GetCapabilities(address),
                Analytics = ServiceInfoRegistry.AnalyticsService.GetCapabilities(address),
                Extension = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CapabilitiesExtension
                {
                    AnalyticsDevice = ServiceInfoRegistry.AnalyticsDeviceService.GetCapabilities(address), Receiver = ServiceInfoRegistry.ReceiverService.GetCapabilities(address)
                }
            });
        }

        /// <summary>
        /// Ignores the request and always returns an array with exactly one NetworkInterface whose
        /// members are all left at their defaults. Clients therefore see one interface entry with
        /// no token or addresses filled in.
        /// </summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetNetworkInterfacesResponse GetNetworkInterfaces(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetNetworkInterfacesRequest request)
        {
	        return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetNetworkInterfacesResponse(
		        new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NetworkInterface[]
		        {
			        new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NetworkInterface()
		        });
        }

        /// <summary>
        /// Lists seven services in a fixed order: device, media, media2, events, analytics,
        /// analytics device and receiver. Each one is built from the same base address by its
        /// ServiceInfoRegistry entry. The request is not read, so every call gets the same list
        /// whatever the client asked to include.
        /// </summary>
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetServicesResponse GetServices(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetServicesRequest request)
        {
	        string authority = System.ServiceModel.OperationContext.Current.IncomingMessageProperties.Via.Authority;
	        string scheme = System.ServiceModel.OperationContext.Current.IncomingMessageProperties.Via.Scheme;
	        // This derives the address the same way as GetCapabilities, from the Via of the
	        // current message, so both operations build their endpoints from the same root for a
	        // given request. If one derivation changes, the other should change with it, or the
	        // two operations will report different addresses.
	        string address = string.Format("{0}://{1}", scheme, authority);
	        return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetServicesResponse(
		        new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Service[]
		        {
			        ServiceInfoRegistry.DeviceService.GetOnvifService(address), 
			        ServiceInfoRegistry.MediaService.GetOnvifService(address),
			        ServiceInfoRegistry.Media2Service.GetOnvifService(address), 
			        ServiceInfoRegistry.EventService.GetOnvifService(address),
			        ServiceInfoRegistry.AnalyticsService.GetOnvifService(address), 
			        ServiceInfoRegistry.AnalyticsDeviceService.GetOnvifService(address),
			        ServiceInfoRegistry.ReceiverService.GetOnvifService(address)
		        });
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DNSInformation GetDNS()
        {
            // Returns a new, empty DNSInformation every time, with all members at their defaults,
            // so clients receive a valid reply with no DNS settings in it.
            return new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DNSInformation();
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeviceServiceCapabilities GetServiceCapabilities()
        {
            throw new System.NotImplementedException("GetServiceCapabilities");
        }

        public void SetSystemDateAndTime(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDateTimeType dateTimeType, bool daylightSavings, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.TimeZone timeZone, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DateTime utcDateTime)
        {
            throw new System.NotImplementedException("SetSystemDateAndTime");
        }

        public void SetSystemFactoryDefault(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.FactoryDefaultType factoryDefault)
        {
            throw new System.NotImplementedException("SetSystemFactoryDefault");
        }

        public string UpgradeSystemFirmware(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.AttachmentData firmware)
        {
            throw new System.NotImplementedException("UpgradeSystemFirmware");
        }

        public string SystemReboot()
        {
            throw new System.NotImplementedException("SystemReboot");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RestoreSystemResponse RestoreSystem(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RestoreSystemRequest request)
        {
            throw new System.NotImplementedException("RestoreSystem");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetSystemBackupResponse GetSystemBackup(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetSystemBackupRequest request)
        {
            throw new System.NotImplementedException("GetSystemBackup");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SystemLog GetSystemLog(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SystemLogType logType)
        {
            throw new System.NotImplementedException("GetSystemLog");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SupportInformation GetSystemSupportInformation()
        {
            throw new System.NotImplementedException("GetSystemSupportInformation");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetScopesResponse SetScopes(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetScopesRequest request)
        {
            throw new System.NotImplementedException("SetScopes");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.AddScopesResponse AddScopes(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.AddScopesRequest request)
        {
            throw new System.NotImplementedException("AddScopes");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RemoveScopesResponse RemoveScopes(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RemoveScopesRequest request)
        {
            throw new System.NotImplementedException("RemoveScopes");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DiscoveryMode GetDiscoveryMode()
        {
            throw new System.NotImplementedException("GetDiscoveryMode");
        }

        public void SetDiscoveryMode(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DiscoveryMode discoveryMode)
        {
            throw new System.NotImplementedException("SetDiscoveryMode");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DiscoveryMode GetRemoteDiscoveryMode()
        {
            throw new System.NotImplementedException("GetRemoteDiscoveryMode");
        }

        public void SetRemoteDiscoveryMode(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DiscoveryMode remoteDiscoveryMode)
        {
            throw new System.NotImplementedException("SetRemoteDiscoveryMode");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDPAddressesResponse GetDPAddresses(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDPAddressesRequest request)
        {
            throw new System.NotImplementedException("GetDPAddresses");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDPAddressesResponse SetDPAddresses(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDPAddressesRequest request)
        {
            throw new System.NotImplementedException("SetDPAddresses");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetEndpointReferenceResponse GetEndpointReference(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetEndpointReferenceRequest request)
        {
            throw new System.NotImplementedException("GetEndpointReference");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RemoteUser GetRemoteUser()
        {
            throw new System.NotImplementedException("GetRemoteUser");
        }

        public void SetRemoteUser(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RemoteUser remoteUser)
        {
            throw new System.NotImplementedException("SetRemoteUser");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetUsersResponse GetUsers(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetUsersRequest request)
        {
            throw new System.NotImplementedException("GetUsers");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CreateUsersResponse CreateUsers(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CreateUsersRequest request)
        {
            throw new System.NotImplementedException("CreateUsers");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteUsersResponse DeleteUsers(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteUsersRequest request)
        {
            throw new System.NotImplementedException("DeleteUsers");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetUserResponse SetUser(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetUserRequest request)
        {
            throw new System.NotImplementedException("SetUser");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetWsdlUrlResponse GetWsdlUrl(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetWsdlUrlRequest request)
        {
            throw new System.NotImplementedException("GetWsdlUrl");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.HostnameInformation GetHostname()
        {
            throw new System.NotImplementedException("GetHostname");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetHostnameResponse SetHostname(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetHostnameRequest request)
        {
            throw new System.NotImplementedException("SetHostname");
        }

        public bool SetHostnameFromDHCP(bool fromDhcp)
        {
            throw new System.NotImplementedException("SetHostnameFromDHCP");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDNSResponse SetDNS(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDNSRequest request)
        {
            throw new System.NotImplementedException("SetDNS");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NTPInformation GetNTP()
        {
            throw new System.NotImplementedException("GetNTP");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNTPResponse SetNTP(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNTPRequest request)
        {
            throw new System.NotImplementedException("SetNTP");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DynamicDNSInformation GetDynamicDNS()
        {
            throw new System.NotImplementedException("GetDynamicDNS");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDynamicDNSResponse SetDynamicDNS(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetDynamicDNSRequest request)
        {
            throw new System.NotImplementedException("SetDynamicDNS");
        }

        public bool SetNetworkInterfaces(string interfaceToken, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NetworkInterfaceSetConfiguration networkInterface)
        {
            throw new System.NotImplementedException("SetNetworkInterfaces");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetNetworkProtocolsResponse GetNetworkProtocols(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetNetworkProtocolsRequest request)
        {
            throw new System.NotImplementedException("GetNetworkProtocols");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNetworkProtocolsResponse SetNetworkProtocols(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNetworkProtocolsRequest request)
        {
            throw new System.NotImplementedException("SetNetworkProtocols");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NetworkGateway GetNetworkDefaultGateway()
        {
            throw new System.NotImplementedException("GetNetworkDefaultGateway");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNetworkDefaultGatewayResponse SetNetworkDefaultGateway(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetNetworkDefaultGatewayRequest request)
        {
            throw new System.NotImplementedException("SetNetworkDefaultGateway");
        }
        
        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.NetworkZeroConfiguration GetZeroConfiguration()
        {
            throw new System.NotImplementedException("GetZeroConfiguration");
        }

        public void SetZeroConfiguration(string interfaceToken, bool enabled)
        {
            throw new System.NotImplementedException("SetZeroConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.IPAddressFilter GetIPAddressFilter()
        {
            throw new System.NotImplementedException("GetIPAddressFilter");
        }

        public void SetIPAddressFilter(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.IPAddressFilter ipAddressFilter)
        {
            throw new System.NotImplementedException("SetIPAddressFilter");
        }

        public void AddIPAddressFilter(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.IPAddressFilter ipAddressFilter)
        {
            throw new System.NotImplementedException("AddIPAddressFilter");
        }

        public void RemoveIPAddressFilter(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.IPAddressFilter ipAddressFilter)
        {
            throw new System.NotImplementedException("RemoveIPAddressFilter");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.BinaryData GetAccessPolicy()
        {
            throw new System.NotImplementedException("GetAccessPolicy");
        }

        public void SetAccessPolicy(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.BinaryData policyFile)
        {
            throw new System.NotImplementedException("SetAccessPolicy");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CreateCertificateResponse CreateCertificate(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.CreateCertificateRequest request)
        {
            throw new System.NotImplementedException("CreateCertificate");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificatesResponse GetCertificates(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificatesRequest request)
        {
            throw new System.NotImplementedException("GetCertificates");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificatesStatusResponse GetCertificatesStatus(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificatesStatusRequest request)
        {
            throw new System.NotImplementedException("GetCertificatesStatus");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetCertificatesStatusResponse SetCertificatesStatus(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetCertificatesStatusRequest request)
        {
            throw new System.NotImplementedException("SetCertificatesStatus");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteCertificatesResponse DeleteCertificates(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteCertificatesRequest request)
        {
            throw new System.NotImplementedException("DeleteCertificates");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetPkcs10RequestResponse GetPkcs10Request(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetPkcs10RequestRequest request)
        {
            throw new System.NotImplementedException("GetPkcs10Request");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCertificatesResponse LoadCertificates(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCertificatesRequest request)
        {
            throw new System.NotImplementedException("LoadCertificates");
        }

        public bool GetClientCertificateMode()
        {
            throw new System.NotImplementedException("GetClientCertificateMode");
        }

        public void SetClientCertificateMode(bool enabled)
        {
            throw new System.NotImplementedException("SetClientCertificateMode");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetRelayOutputsResponse GetRelayOutputs(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetRelayOutputsRequest request)
        {
            throw new System.NotImplementedException("GetRelayOutputs");
        }

        public void SetRelayOutputSettings(string relayOutputToken, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayOutputSettings properties)
        {
            throw new System.NotImplementedException("SetRelayOutputSettings");
        }

        public void SetRelayOutputState(string relayOutputToken, Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayLogicalState logicalState)
        {
            throw new System.NotImplementedException("SetRelayOutputState");
        }

        public string SendAuxiliaryCommand(string auxiliaryCommand)
        {
            throw new System.NotImplementedException("SendAuxiliaryCommand");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCACertificatesResponse GetCACertificates(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCACertificatesRequest request)
        {
            throw new System.NotImplementedException("GetCACertificates");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCertificateWithPrivateKeyResponse LoadCertificateWithPrivateKey(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCertificateWithPrivateKeyRequest request)
        {
            throw new System.NotImplementedException("LoadCertificateWithPrivateKey");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificateInformationResponse GetCertificateInformation(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetCertificateInformationRequest request)
        {
            throw new System.NotImplementedException("GetCertificateInformation");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCACertificatesResponse LoadCACertificates(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.LoadCACertificatesRequest request)
        {
            throw new System.NotImplementedException("LoadCACertificates");
        }

        public void CreateDot1XConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Dot1XConfiguration dot1XConfiguration)
        {
            throw new System.NotImplementedException("CreateDot1XConfiguration");
        }

        public void SetDot1XConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Dot1XConfiguration dot1XConfiguration)
        {
            throw new System.NotImplementedException("SetDot1XConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Dot1XConfiguration GetDot1XConfiguration(string dot1XConfigurationToken)
        {
            throw new System.NotImplementedException("GetDot1XConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDot1XConfigurationsResponse GetDot1XConfigurations(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDot1XConfigurationsRequest request)
        {
            throw new System.NotImplementedException("GetDot1XConfigurations");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteDot1XConfigurationResponse DeleteDot1XConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteDot1XConfigurationRequest request)
        {
            throw new System.NotImplementedException("DeleteDot1XConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDot11CapabilitiesResponse GetDot11Capabilities(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetDot11CapabilitiesRequest request)
        {
            throw new System.NotImplementedException("GetDot11Capabilities");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Dot11Status GetDot11Status(string interfaceToken)
        {
            throw new System.NotImplementedException("GetDot11Status");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScanAvailableDot11NetworksResponse ScanAvailableDot11Networks(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.ScanAvailableDot11NetworksRequest request)
        {
            throw new System.NotImplementedException("ScanAvailableDot11Networks");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetSystemUrisResponse GetSystemUris(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetSystemUrisRequest request)
        {
            throw new System.NotImplementedException("GetSystemUris");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StartFirmwareUpgradeResponse StartFirmwareUpgrade(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StartFirmwareUpgradeRequest request)
        {
            throw new System.NotImplementedException("StartFirmwareUpgrade");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StartSystemRestoreResponse StartSystemRestore(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StartSystemRestoreRequest request)
        {
            throw new System.NotImplementedException("StartSystemRestore");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetStorageConfigurationsResponse GetStorageConfigurations(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetStorageConfigurationsRequest request)
        {
            throw new System.NotImplementedException("GetStorageConfigurations");
        }

        public string CreateStorageConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StorageConfigurationData storageConfiguration)
        {
            throw new System.NotImplementedException("CreateStorageConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StorageConfiguration GetStorageConfiguration(string token)
        {
            throw new System.NotImplementedException("GetStorageConfiguration");
        }

        public void SetStorageConfiguration(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.StorageConfiguration storageConfiguration)
        {
            throw new System.NotImplementedException("SetStorageConfiguration");
        }

        public void DeleteStorageConfiguration(string token)
        {
            throw new System.NotImplementedException("DeleteStorageConfiguration");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetGeoLocationResponse GetGeoLocation(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetGeoLocationRequest request)
        {
            throw new System.NotImplementedException("GetGeoLocation");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetGeoLocationResponse SetGeoLocation(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.SetGeoLocationRequest request)
        {
            throw new System.NotImplementedException("SetGeoLocation");
        }

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteGeoLocationResponse DeleteGeoLocation(Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.DeleteGeoLocationRequest request)
        {
            throw new System.NotImplementedException("DeleteGeoLocation");
        }

        /// <summary>
        /// The names must match the contract's operation names exactly, because
        /// IsUnauthenticatedOperation does an ordinal, case-sensitive lookup. All seven are
        /// read-only Get queries. Static field initializers run before the first access to the
        /// type's static members, so the set is populated before IsUnauthenticatedOperation can use
        /// it, even though it is declared last.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> UnauthenticatedOperations = new System.Collections.Generic.HashSet<string>
        {
            "GetWsdlUrl",
            "GetServices",
            "GetServiceCapabilities",
            "GetCapabilities",
            "GetHostname",
            "GetSystemDateAndTime",
            "GetEndpointReference"
        };
    }
