/*
 * Base for the central-server workers. Run executes PrepareWork, DoWork and AfterWork in that
 * order and turns their results and exceptions into one exit code. The static helpers find and
 * parse the numbered revert folders under SysPaths.RevertVersionInstallerPath, whose names have
 * four underscore-separated parts beginning with a four-digit number. The protected wrappers give
 * subclasses access to these helpers.
 */
using System;
using System.IO;
using System.Linq;

namespace PelsaTro.CentralServerUpdate
{
	using UpdaterCommon;
	internal abstract class CasWorker
	{
        protected readonly IProcessService ProcessService;
        protected readonly IAppKiller AppKiller;
        protected abstract int PrepareWork();
        protected abstract int DoWork();
        protected abstract void AfterWork(int workExitCode);

        /// <summary>
        /// In milliseconds: 60 * 60 * 1000 = 3,600,000. CasUpdater waits for installers and the
        /// port file with it or a fraction of it, and it can be changed before Run.
        /// </summary>
        internal int DefaultTimeout { get; set; } = 60 * 60 * 1000; //1 hour

        protected CasWorker(IProcessService processService, IAppKiller appKiller)
        {
            ProcessService = processService;
            AppKiller = appKiller;
        }

		/// <summary>
		/// A non-zero PrepareWork result is returned as is and the other steps are skipped.
		/// Exceptions in the three steps map to 7, 8 and 9. A DoWork result of 17 is returned
		/// without AfterWork. Any other result, zero or not, is passed to AfterWork and returned
		/// unless AfterWork throws.
		/// </summary>
		public int Run()
		{
		    try
		    {
                var prepareRes = PrepareWork();
		        if (prepareRes != 0)
		        {
		            Logger.LogError(string.Format("Подготовка к работе ЦАС воркера прошла неуспешно. Код выхода = {0}", prepareRes));
		            return prepareRes;
		        }
		    }
		    catch (Exception ex)
		    {
		        Logger.LogError(ex, "Ошибка во время подготовки к работе ЦАС воркера.");
			    return 7;
		    }

            int workRes;
            try
            {
                workRes = DoWork();
                if (workRes != 0)
                {
                    Logger.LogError(string.Format("Работа ЦАС воркера прошла неуспешно. Код выхода = {0}. Запускаем последующие действия.", workRes));
                    if (workRes == 17)
                    {
                        Logger.WriteToLog("Возвращаем код - нид то ребут.");
                        return workRes;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Ошибка во время работы ЦАС воркера.");
                return 8;
            }

            Logger.WriteToLog(string.Format("Запускаем последующие действия ЦАС воркера с входным кодом {0}.", workRes));
		    try
		    {
		        AfterWork(workRes);
		    }
		    catch (Exception ex)
		    {
                Logger.LogError(ex, "Ошибка во время действий после работы ЦАС воркера.");
			    return 9;
		    }
		    
			return workRes;
		}

		#region Reverts methods

		/// <summary>
		/// Returns null when the reverts folder is missing or holds no versioned folder. Otherwise
		/// it starts from the first versioned folder and swaps in each one whose prefix compares
		/// greater, so prefix 0012 beats 0003 and the highest prefix is returned.
		/// </summary>
		internal static string FindLastFolderInReverts()
		{
			string revertsPath = SysPaths.RevertVersionInstallerPath;
			if (!Directory.Exists(revertsPath))
			{
				return null;
			}
			string[] dirs = Directory.GetDirectories(revertsPath);
			string lastFolder = dirs.FirstOrDefault(IsVersionedRevertFolder);
			if (string.IsNullOrWhiteSpace(lastFolder))
			{
				return null;
			}

			foreach (var dir in dirs)
			{
				if (!IsVersionedRevertFolder(dir) || !IsVersionedFolderOlder(dir, lastFolder))
				{
					continue;
				}
				lastFolder = dir;
			}

			return Path.Combine(revertsPath, lastFolder);
		}

		/// <summary>
		/// Only the part count is checked: any name with exactly three underscores passes, whatever
		/// the parts contain.
		/// </summary>
		internal static bool IsVersionedRevertFolder(string folderPath)
		{
			string folderName = Path.GetFileName(folderPath);
			if (string.IsNullOrWhiteSpace(folderName))
			{
				return false;
			}

			string[] parts = folderName.Split('_');
			return parts.Length == 4;
		}

		/// <summary>
		/// True when path1's first name segment sorts after path2's by ordinal comparison. Because
		/// numbers are padded to four digits, this matches numeric order, e.g. 0012 over 0009,
		/// while numbers stay below 10000.
		/// </summary>
		internal static bool IsVersionedFolderOlder(string path1, string path2)
		{
			string folderName1 = Path.GetFileName(path1);
			string folderName2 = Path.GetFileName(path2);
			if (string.IsNullOrWhiteSpace(folderName1) || string.IsNullOrWhiteSpace(folderName2))
			{
				return false;
			}

			string folderNumber1 = folderName1.Split('_').First();
			string folderNumber2 = folderName2.Split('_').First();
            return string.Compare(folderNumber1, folderNumber2, StringComparison.OrdinalIgnoreCase) > 0;
		}

		protected string FindLastFolderInRevertsInternal()
		{
			return FindLastFolderInReverts();
		}

		/// <summary>
		/// Parses the segment before the first underscore, so 0008 gives 8. Throws when the name is
		/// empty or that segment is not an integer.
		/// </summary>
		protected int GetNumberOfVersionedRevertFolder(string folderPath)
		{
			string folderName = Path.GetFileName(folderPath);
			if (string.IsNullOrWhiteSpace(folderName))
			{
				throw new Exception("Неверное имя версионной папки отката.");
			}

			string[] parts = folderName.Split('_');
			if (parts.Length < 1)
			{
				throw new Exception("Неверное имя версионной папки отката.");
			}

			int number;
			if (!int.TryParse(parts.First(), out number))
			{
				throw new Exception("Неверное имя версионной папки отката.");
			}

			return number;
		}

		protected bool IsVersionedRevertFolderInternal(string folderPath)
		{
			return IsVersionedRevertFolder(folderPath);
		}

		/// <summary>
		/// Builds number_version_date_time in local time, with the number padded to four digits and
		/// the date and time parts unpadded. The version must contain no underscore, or the name
		/// will not have the four parts IsVersionedRevertFolder expects.
		/// </summary>
		protected string GetVersionedRevertFolderNameByNumber(int number, string version)
		{
			DateTime date = DateTime.Now;
			string n = number.ToString("0000");
			string d = string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day);
			string t = string.Format("{0}-{1}-{2}", date.Hour, date.Minute, date.Second);
			return string.Join("_", new[] { n, version, d, t });
		}

		protected bool IsVersionedFolderOlderInternal(string path1, string path2)
		{
			return IsVersionedFolderOlder(path1, path2);
		}

		/// <summary>
		/// The Backup paths below are built from this field, so it must stay declared above them
		/// for static initialization to see its value.
		/// </summary>
		protected static string BackupFolderName = Path.Combine(SysPaths.ExecutablePath, "Backup");
		protected static readonly string BackupBinariesFolderName = Path.Combine(BackupFolderName, "Binaries");
		protected static readonly string BackupRegistryFolderName = Path.Combine(BackupFolderName, "Registry");
		protected static readonly string BackupShortcutsFolderName = Path.Combine(BackupFolderName, "Shortcuts");
		protected static readonly string BackupConfigsFolderName = Path.Combine(BackupFolderName, "Configs");

		#endregion
	}
}
