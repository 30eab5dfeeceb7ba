/*
 * Launches the client executable against a local server. TryStartClient builds a loopback endpoint
 * string for the given port and authenticates through a freshly created service, passing itself
 * twice along with a credentials searcher. Only on success does it hand the returned credentials
 * to StartClient. StartClient assembles a command line of server, port, quoted user name, user
 * type and, when a password is present, a password argument, then starts the process. TryAuthorize
 * returns true for any credentials.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Gardalor.MicroServicesFramework.Utils;
using DordeTec.Utils.Auth;
using ClientCredentialsAndContextInfo = Gardalor.Configurator.UserCredentials;
using IssueResolvingHandler = Gardalor.SelfDiagnostics.Issues.IssueEventHandler;

namespace DordeTec.Utils
{
    public class ExternalClientLauncher : IExternalClientLauncher, IClientAuthorizationService
    {
        public event IssueResolvingHandler IssueHasBeenDetected;
        public event IssueResolvingHandler IssueHasBeenResolvedItself;

        public bool TryStartClient(int serverPort)
        {
            string serverIpString = TcpIpHelper.CreateEndPointString("127.0.0.1", serverPort);

            ClientCredentialsAndContextInfo credentials;
            var authService = Gardalor.GUI.Authentication.AuthenticationServiceFactory.Create();
            var credentialsSearcher = new ClientCredentialsAndContextInfoSearcher(Localization.Strings.Configurator.ConfigStorage.ClientName, serverIpString);

            // The credentials are used only when isSuccess is true; the service is disposed before
            // the check, so a failed attempt releases it too.
            bool isSuccess = authService.Authenticate(this, this, credentialsSearcher, out credentials);
            ((IDisposable)authService).Dispose();
            if (!isSuccess)
                return false;

            StartClient(credentials);
            return true;
        }

        public void StartClient(ClientCredentialsAndContextInfo credentials, string additionalCommandLineArguments = "")
        {
            // Disposing the Process object after Start releases only its handle; the started
            // client keeps running.
            using (Process process = new Process())
            {
                process.StartInfo.FileName = Path.Combine(Gardalor.ApplicationInfo.GetAppRoot(), ProcessNames.ClientProcessName + ".exe");
                // Arguments starts empty, so the command line begins with a leading space, as in "
                // -server <ServerInfo> -port <ServerPort> -user "name" -usertype <type>".
                process.StartInfo.Arguments += " -server ";
                process.StartInfo.Arguments += credentials.ServerInfo;

                process.StartInfo.Arguments += " -port ";
                process.StartInfo.Arguments += credentials.ServerPort;

                process.StartInfo.Arguments += " -user ";
                // Only the user name goes through QuoteArgument; server, port and user type are
                // appended unquoted.
                process.StartInfo.Arguments += QuoteArgument(credentials.ClientCredentials.UserName);

                string userTypeString = Gardalor.CommandLineArgs.GetUserTypeString(credentials.ClientCredentials);
                process.StartInfo.Arguments += " -usertype ";
                process.StartInfo.Arguments += userTypeString;
                if (!string.IsNullOrEmpty(credentials.ClientCredentials.Password))
                {
                    process.StartInfo.Arguments += " -ph ";
                    process.StartInfo.Arguments += Gardalor.CommandLineArgs.GetUserPasswordString(credentials.ClientCredentials);
                }

                // A space is always appended, so the default empty value leaves a trailing space.
                process.StartInfo.Arguments += string.Format(" {0}", additionalCommandLineArguments);

                process.Start();
            }
        }

        public bool TryAuthorize(ClientCredentialsAndContextInfo credentials)
        {
            return true;
        }

        /// <summary>
        /// Backslashes before a quote are doubled and the quote is escaped, so a\"b becomes a\\\"b;
        /// trailing backslashes are doubled so dir\ becomes "dir\\" and does not escape the closing
        /// quote; null yields "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
