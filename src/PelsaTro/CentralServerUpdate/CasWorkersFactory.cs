/*
 * Chooses the worker to run from the command-line arguments and builds it with the Windows process
 * service and application killer. Flags are matched case-insensitively because every argument is
 * uppercased first. The helpers then pull the install folder, language and common-installer flag
 * out of the list.
 */
using System.Linq;
using PelsaTro.Updaters;

namespace PelsaTro.CentralServerUpdate
{
    internal class CasWorkersFactory
    {
        private const string CentralServerUpdateParameterName = "-safeserverupdate";
        private const string CentralServerReverParameterName = "-serverrevert";
        private const string CentralServerConfigBackupParameterName = "-serverbackup";

        /// <summary>
        /// Checks -safeserverupdate, then -serverrevert, then -serverbackup, so the first one
        /// present wins when several are given. With none it returns null, which the caller has to
        /// handle.
        /// </summary>
        public static CasWorker Create(string[] externalArgs)
        {
            var args = externalArgs.Select(s => s.ToUpperInvariant()).ToArray();
            CasWorker casWorker = null;
            var processService = new ProcessServiceWindows();
            var appKiller = new AppKillerWindows(processService);
            if (args.Contains(CentralServerUpdateParameterName.ToUpperInvariant()))
            {
                // Read from the original arguments so the folder path keeps its case, unlike the
                // language and flags.
                string installationPath = GetInstallationPathFromArgs(externalArgs);
                var language = GetLanguageFromArgs(args);
                var isCommon = GetIsCommonFromArgs(args);

                casWorker = new CasUpdater(processService, appKiller, installationPath, language, isCommon);
            }
            else if (args.Contains(CentralServerReverParameterName.ToUpperInvariant()))
            {
                var isCommon = GetIsCommonFromArgs(args);
                casWorker = new CasReverter(processService, appKiller, isCommon);
            }
            else if (args.Contains(CentralServerConfigBackupParameterName.ToUpperInvariant()))
            {
                casWorker = new CasBackuper(processService, appKiller);
            }

            return casWorker;
        }

        /// <summary>
        /// Uses the last argument containing /LANG and returns the text after its first '='.
        /// Because the arguments are already uppercased, /lang=russian yields RUSSIAN. No such
        /// argument, no '=' or nothing after it all give an empty string.
        /// </summary>
        private static string GetLanguageFromArgs(string[] args)
        {
            var paramIndex = -1;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].Contains("/LANG"))
                {
                    paramIndex = i;
                }
            }

            if (paramIndex < 0)
            {
                return string.Empty;
            }

            var languageParam = args[paramIndex];
            var idx = languageParam.IndexOf('=');
            if (idx < 0 || idx + 1 >= languageParam.Length)
            {
                return string.Empty;
            }
            return languageParam.Substring(idx + 1);
        }

        private static bool GetIsCommonFromArgs(string[] args)
        {
            return args.Any(t => t.ToUpperInvariant() == "/COMMON");
        }



        /// <summary>
        /// Takes the argument after the last -DIR, so -dir C:\Srv gives C:\Srv. A missing key, or
        /// -DIR as the final argument, gives empty, which CasUpdater treats as no /DIR.
        /// </summary>
        private static string GetInstallationPathFromArgs(string[] args)
        {
            var key = -1;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].ToUpperInvariant() == "-DIR")
                {
                    key = i;
                }
            }

            if (key < 0)
            {
                return string.Empty;
            }

            key++;
            if (key >= args.Length)
            {
                return string.Empty;
            }
            return args[key];
        }
    }
}
