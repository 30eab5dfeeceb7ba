using System;

namespace Gardalor
{
    /// <summary>
    /// The server's own switches on its command line: "-port N" runs it on another port than the
    /// configured one, "-nvrmode" runs it as the NVR edition; a malformed line ends the program. With no
    /// arguments Create gives null and the caller takes the defaults (no port of its own: -1).
    /// </summary>
    public class CommandLineArgs
    {
        public int ServerPort = -1;
        public bool NvrFlag;
        // The standalone server's switches: "-instance N" (one of several servers on the computer, N >= 0), "-hide"
        // (its status window hidden once shown), and the login its client is started with ("-server", "-user",
        // "-ph" the password's hash, "-usertype" as GetUserTypeString writes it, as the client's own command line).
        public int ServerInstance = -1;
        public bool HideStandaloneStatusWindow;
        public string ServerIp;
        public string UserName;
        public string PassHash;
        public bool IsExternalUser;

        // A client's "-name value" options, read by name (null when the line has none).
        private readonly System.Collections.Generic.Dictionary<string, string> _options = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArgs()
        {
        }

        public CommandLineArgs(string[] args, bool namedOptions)
        {
            for (var i = 0; args != null && i < args.Length; i++)
            {
                if (namedOptions && args[i].StartsWith("-") && i + 1 < args.Length)
                    _options[args[i].TrimStart('-')] = args[++i];
            }
        }

        public string this[string name]
        {
            get
            {
                string value;
                return _options.TryGetValue(name, out value) ? value : null;
            }
        }

        public static string GetUserTypeString(AuthInfo credentials)
        {
            return ((int)credentials.UserType).ToString();
        }

        public static string GetUserPasswordString(AuthInfo credentials)
        {
            return credentials.Password;
        }

        public static CommandLineArgs Create()
        {
            var args = Environment.GetCommandLineArgs();
            CommandLineArgs cl = null;
            if (args.Length > 1)
            {
                cl = new CommandLineArgs();
                try
                {
                    for (int i = 1; i < args.Length; i++)
                    {
                        if (string.Compare(args[i], "-port", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.ServerPort = int.Parse(args[++i]);
                        else if (string.Compare(args[i], "-nvrmode", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.NvrFlag = true;
                        else if (string.Compare(args[i], "-instance", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.ServerInstance = int.Parse(args[++i]);
                        else if (string.Compare(args[i], "-hide", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.HideStandaloneStatusWindow = true;
                        else if (string.Compare(args[i], "-server", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.ServerIp = args[++i];
                        else if (string.Compare(args[i], "-user", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.UserName = args[++i];
                        else if (string.Compare(args[i], "-ph", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.PassHash = args[++i];
                        else if (string.Compare(args[i], "-usertype", StringComparison.OrdinalIgnoreCase) == 0)
                            cl.IsExternalUser = int.Parse(args[++i]) == (int)UserType.External;
                    }
                }
                catch (Exception e)
                {
                    LoggerFactory.LogException(e, "Incorrect command line: " + Environment.CommandLine);
                    Environment.Exit(0);
                }
            }
            return cl;
        }
    }
}
