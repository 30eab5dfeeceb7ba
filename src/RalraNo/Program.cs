/*
 * Entry point: builds the watchdog constructor with a logger named RalraNo, wraps the process
 * command-line arguments in CommandLineOptions, then runs RalraNoModule as a console application
 * through Factory and handles the returned result.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using Localization;

namespace RalraNo
{
    internal class Program
    {
        static void Main()
        {
            var moduleConstructor = new RalraNoConstructor(ErrorLogger.GetLogger("RalraNo"));
            var loggingUsageIsOnline = new CommandLineOptions(System.Environment.GetCommandLineArgs(), true);
            Factory.ExecConsoleAppWithResultHandling<RalraNoModule>(moduleConstructor, loggingUsageIsOnline).HandleResult();
        }
    }
}
