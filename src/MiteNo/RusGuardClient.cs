/*
 * Builds and manages a WCF client for the RusGuard LNetworkService from general settings:
 * CreateClient normalizes the server path, picks transport security from its scheme, enlarges the
 * receive limit and attaches user-name credentials. TestConnectionAsync uses a short-lived client
 * on a task to classify one connect attempt as a ConnectionStatus. Dispose closes the channel,
 * aborting it instead when it is faulted, so clients can be used in using blocks.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Gardalor;
using CalraTec;

namespace MiteNo {
    class RusGuardClient : LNetworkServiceClient, IDisposable {
        public static RusGuardClient CreateClient(RusGuardGeneralSettings settings) {
            var url = GetServerPath(settings);
            var remoteAddress = new EndpointAddress(url);
            var basicHttpBinding = new BasicHttpBinding(GetSecurityMode(url)) { Name = "basicHttpBinding" };
            // The limit is raised to 10 MiB (10485760 bytes) only when the binding's value is
            // smaller, so larger responses are accepted.
            if (basicHttpBinding.MaxReceivedMessageSize < 1024 * 1024 * 10)
            {
                basicHttpBinding.MaxReceivedMessageSize = 1024 * 1024 * 10;
            }

            var result = new RusGuardClient(basicHttpBinding, remoteAddress);
            // Credentials are set on the new instance before it is returned, so callers need not
            // set them.
            result.ClientCredentials.UserName.UserName = settings.UserName;
            result.ClientCredentials.UserName.Password = settings.Password;
            return result;
        }

        /// <summary>
        /// Only a parsable absolute URI with scheme http gets no security; https and anything
        /// unparsable get TransportWithMessageCredential.
        /// </summary>
        private static BasicHttpSecurityMode GetSecurityMode(string serverPath)
        {
            Uri uri;
            if (!Uri.TryCreate(serverPath, UriKind.Absolute, out uri))
            {
                return BasicHttpSecurityMode.TransportWithMessageCredential;
            }
            if (uri.Scheme == "http")
            {
                return BasicHttpSecurityMode.None;
            }
            return BasicHttpSecurityMode.TransportWithMessageCredential;
        }

        private static string GetServerPath(RusGuardGeneralSettings settings)
        {
            var serverPath = settings.ServerPath;
            Uri uri;
            if (!Uri.TryCreate(serverPath, UriKind.Absolute, out uri))
            {
                serverPath = "https://" + serverPath;
            }

            // Parsed again because the https prefix may have just been added; if parsing still
            // fails, the path is returned unchanged.
            if (Uri.TryCreate(serverPath, UriKind.Absolute, out uri))
            {
                if (uri.AbsolutePath == "/")
                {
                    serverPath = serverPath.TrimEnd('/') + "/LNetworkServer/LNetworkService.svc";
                }
            }
            return serverPath;
        }

        private RusGuardClient(BasicHttpBinding settings, EndpointAddress remoteAddress)
            : base(settings, remoteAddress) {
        }

        /// <summary>
        /// Exceptions from creating or connecting the client are logged and turned into a status
        /// instead of faulting the returned task.
        /// </summary>
        public static Task<ConnectionStatus> TestConnectionAsync(
            RusGuardGeneralSettings settings,
            IMcLogger logger) {
            return Task.Factory.StartNew(
                () => {
                    // The three specific catches precede CommunicationException because they
                    // derive from it; placed after it, they would never run and every such failure
                    // would report WrongProtocol.
                    try {
                        // The using block disposes the client, aborting it if Connect left it
                        // faulted.
                        using (var client = CreateClient(settings)) {
                            client.Connect();
                        }
                        return ConnectionStatus.Ok;
                    }
                    catch (EndpointNotFoundException ex) {
                        logger.LogException(
                            ex,
                            $"Error testing connection to RusGuard server. Can't connect to {settings.ServerPath}");
                        return ConnectionStatus.CantConnect;
                    }
                    catch (System.ServiceModel.Security.MessageSecurityException ex) {
                        logger.LogException(
                            ex,
                            $"Error testing connection to RusGuard server {settings.ServerPath}. Wrong credentials.");
                        return ConnectionStatus.WrongCredentials;
                    }
                    catch (CommunicationObjectFaultedException ex) {
                        logger.LogException(
                            ex,
                            $"Error testing connection to RusGuard server {settings.ServerPath}. Wrong credentials.");
                        return ConnectionStatus.WrongCredentials;
                    }
                    catch (CommunicationException ex) {
                        logger.LogException(
                            ex,
                            $"Error testing connection to RusGuard server. Can't connect to {settings.ServerPath}");
                        return ConnectionStatus.WrongProtocol;
                    }
                    catch (Exception ex) {
                        logger.LogException(
                            ex,
                            $"Error testing connection to RusGuard server {settings.ServerPath}");
                    }
                    return ConnectionStatus.UnknownError;
                });
        }

        /// <summary>
        /// Fetches the subtype list from the server and builds, per subtype, a Description
        /// attribute line and an enum member line carrying its int value.
        /// </summary>
        public void GenerateEventSubTypes() {
            LogMessageSubtypeSlimInfo[] eventSubTypes = GetLogMessageSubtypes();

            var code = new System.Text.StringBuilder();

            foreach (var eventSubType in eventSubTypes) {
                string codeInt = $"[Description(\"Plugins.Integration.RusGuard.EventSubTypeCodes.{eventSubType.LogMessageSubtype}\")] \n";
                code.Append(codeInt);

                string codeEnum = $"{eventSubType.LogMessageSubtype} = {(int)eventSubType.LogMessageSubtype}, \n";
                code.Append(codeEnum);
            }

        }

        /// <summary>
        /// Fetches the subtype list and builds one LocalizationString XML element per subtype, with
        /// a new random GUID as Id and the subtype name as Name.
        /// </summary>
        public void GenerateEventSubTypesLocalization() {
            LogMessageSubtypeSlimInfo[] eventSubTypes = GetLogMessageSubtypes();

            var localization = new System.Text.StringBuilder();

            foreach (var eventSubType in eventSubTypes) {
                // Quotes are escaped as &quot; so the name stays valid inside the XML attribute.
                string name = eventSubType.Name.Replace("\"", "&quot;");
                string part1 =
                    $"<LocalizationString Id=\"{Guid.NewGuid()}\" Target=\"0\" Name=\"{eventSubType.LogMessageSubtype}\" Value=\"{name}\">";
                string part2 = $"{part1}\n  <Comments />\n</LocalizationString>\n";
                localization.Append(part2);
            }
        }

        #region IDisposable implementation

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose() {
            // Close on a faulted channel throws, so a faulted client is aborted instead.
            if (State == CommunicationState.Faulted) {
                Abort();
            }
            else {
                Close();
            }
        }

        #endregion
    }
}
