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
