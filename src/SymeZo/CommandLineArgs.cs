/*
 * Builds the startup options from the process's own command line: a serialized GatewaySettings
 * follows "-settings" and a Guid follows "-serverid". Create returns null when only the executable
 * path is present. A malformed value logs the full command line and exits the process with code 0.
 */
using System;
using Gardalor;
using Gardalor.Util;
using Gardalor.Config;

namespace SymeZo
{
    public class CommandLineArgs
    {
        public GatewaySettings Settings = null;
        public Guid ServerId;

        public static CommandLineArgs Create()
        {
            CommandLineArgs cl = null;
            // Index 0 is the executable path, so the scan starts at 1.
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                cl = new CommandLineArgs();
                try
                {
                    for (int i = 1; i < Environment.GetCommandLineArgs().Length; i++)
                    {
                        var arg = Environment.GetCommandLineArgs()[i];
                        if (String.Compare(arg, "-settings", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The ++i consumes the value, so a flag given as the last argument
                            // throws and lands in the catch below. A decoded object that is not a
                            // GatewaySettings leaves Settings null.
                            cl.Settings = BinarySerializer.TryDeserializeFromBase64(Environment.GetCommandLineArgs()[++i]) as GatewaySettings;
                        }
                        if (String.Compare(Environment.GetCommandLineArgs()[i], "-serverid", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            cl.ServerId = Guid.Parse(Environment.GetCommandLineArgs()[++i]);
                        }
                    }                   

                }
                catch (Exception e)
                {
                    LogManager.LogEr(e, $"Некорректные параметры коммандной строки: {Environment.CommandLine}");
                    Environment.Exit(0);
                }

            }

            return cl;
        }
    }
}
