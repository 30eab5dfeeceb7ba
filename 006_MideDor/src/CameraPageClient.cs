    /// <summary>
    /// Fetches a page from the camera over HTTP or HTTPS with digest authentication and returns its
    /// body as text. The constructor builds one digest client from the stored login and password.
    /// Each ReadCameraPage call builds the URL from the connection parameters, sends the request
    /// with the given method and reads the whole response.
    /// </summary>
    internal class CameraPageClient
    {
        private readonly DigestHttpClient digestClient;
        private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _connectionParameters;
        public CameraPageClient(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters)
        {
            _connectionParameters = connectionParameters;
            digestClient = new DigestHttpClient(_connectionParameters.Login, _connectionParameters.Password);
        }
        public string ReadCameraPage(string path, string method)
        {
            string result = string.Empty;
            string address = ConnectionParametersExtensions.GetIpAddress(_connectionParameters);
            // 80 is passed as the default port argument to the port lookup.
            int port = ConnectionParametersExtensions.GetNetworkPortFromAddress(_connectionParameters, 80);
            string url = BuildUrl(address, port, path, ConnectionParametersExtensions.IsSecureConnectionEnabled(_connectionParameters));
            System.Uri uri = new System.Uri(url);
            // Any exception thrown while requesting or reading yields an empty string, and a null
            // response stream does too, so callers cannot tell a failure from an empty page.
            try
            {
                using (System.Net.HttpWebResponse response = digestClient.GetResponse(uri, method))
                {
                    using (System.IO.Stream stream = response.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            return result;
                        }
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
            return result;
        }
        private static string BuildUrl(string address, int port, string path, bool secure)
        {
            string scheme = secure ? "https" : "http";
            string baseUrl = string.Format("{0}://{1}:{2}", (object)scheme, (object)address, (object)port);
            return NetworkAddressHelper.CombineUrl(baseUrl, path);
        }
    }
