/*
 * Runs one central-server update in three steps that the base Run calls in order. PrepareWork
 * finds the main installer and the optional client-update installer next to this program, then
 * asks the updater copy kept in the newest revert folder to make a backup. DoWork stops the
 * running applications, runs the installers silently with the same switches and waits for the port
 * file. AfterWork runs that old updater with -serverrevert after a failure. After success it
 * copies this updater and the metadata into a new numbered revert folder and deletes older ones.
 * The fields carry results between the steps, so each holds a value only after the step that sets
 * it has run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using PelsaTro.Utils;

namespace PelsaTro.CentralServerUpdate
{
    using UpdaterCommon;
    internal class CasUpdater : CasWorker
    {
        /// <summary>
        /// Set by PrepareWork from the top-level executables. The client path can stay null when no
        /// client package exists, and DoWork then skips that installer.
        /// </summary>
        private string _installatorFilePath;
        private string _clientUpdaterFilePath;
        /// <summary>
        /// Starts at 1, so the first revert folder is numbered 0001 when no earlier versioned
        /// folder exists. MakeNewBackupFolder replaces it with the last number plus one.
        /// </summary>
        private int _folderNumber = 1;

        /// <summary>
        /// Assigned only in MakeNewBackupFolder. AfterWork deletes this folder when it takes the
        /// revert branch.
        /// </summary>
        private string _newBackupFolderPath;
	    /// <summary>
	    /// Full path of the newest versioned revert folder found in PrepareWork. Its updater copy
	    /// does both the backup and the revert, and its number seeds the next folder number.
	    /// </summary>
	    private string _lastFolderInReverts;
        /// <summary>
        /// Empty means DoWork tries to read the installed application's language. If that also
        /// fails, the installer gets /skiplang.
        /// </summary>
        private string _language;
        private readonly bool _isRunFromCommonInstaller;
        private readonly string _installationPath;

        /// <summary>
        /// DoWork treats this file appearing after the install as the server being up.
        /// </summary>
        internal static string PortFilePath
        {
            get { return string.Format("{0}\\port", SysPaths.InstallationPath); }
        }

        /// <summary>
        /// Empty installationPath and language are allowed and mean no /DIR switch and language
        /// detection in DoWork. Only null is rejected.
        /// </summary>
        public CasUpdater(IProcessService processService,IAppKiller appKiller, string installationPath = "", string language = "", bool isRunFromCommonInstaller = false) : base(processService,appKiller)
        {
            if (installationPath == null)
            {
                throw new ArgumentNullException("installationPath");
            }

            if (language == null)
            {
                throw new ArgumentNullException("language");
            }

            _installationPath = installationPath;
            _language = language;
            _isRunFromCommonInstaller = isRunFromCommonInstaller;

            Logger.WriteToLog(string.Format("Запущен процесс обновления сервера. Параметры: installationPath=\"{0}\";language=\"{1}\"; isRunFromCommonInstaller=\"{2}\" ", installationPath, language, isRunFromCommonInstaller));
        }

        protected override int PrepareWork()
        {
            Logger.WriteToLog("Начинаем поиск инсталятора.");
            // Only top-level .exe files in this program's own folder are candidates, and each
            // match below is against the full path string.
            var fileNames = Directory.GetFiles(SysPaths.ExecutablePath, "*.exe", SearchOption.TopDirectoryOnly);

            var clientUpdateInstallerPattern = "BrirarelClientUpdate";
            // Optional: when no file matches, a warning is logged and the update goes on without
            // the client package.
            _clientUpdaterFilePath = fileNames.FirstOrDefault(x => x.Contains(clientUpdateInstallerPattern));
            if (!string.IsNullOrWhiteSpace(_clientUpdaterFilePath))
            {
                Logger.WriteToLog("Найден пакет автообновления клиента");
            }
            else
            {
                Logger.WriteToLog("!!! Пакет автообновления клиента не был найден! Возможно его посылка отключена");
            }

            // The main installer is the first executable that is neither this program nor the
            // client package. If several qualify, the one chosen depends on the order GetFiles
            // returns them.
            _installatorFilePath = fileNames.FirstOrDefault(x => !x.Contains(SysPaths.AppName) && !x.Contains(clientUpdateInstallerPattern));
            if (string.IsNullOrEmpty(_installatorFilePath))
            {
                Logger.LogError("Не найден инсталлятор");
                // Run returns this 6 as is and never calls DoWork or AfterWork.
                return 6;
            }

            Logger.WriteToLog("Инсталятор найден.");

            // Without an earlier revert folder there is no old updater to make a backup.
            // Preparation then succeeds with 0, and AfterWork later has nothing to revert with.
            var lastFolderInRevertsInt = FindLastFolderInRevertsInternal();
            if (string.IsNullOrWhiteSpace(lastFolderInRevertsInt))
            {
                Logger.WriteToLog("Прошлая папка не найдена. Апдейтер для бэкапа не был найден.");
                return 0;
            }

            Logger.WriteToLog(string.Format("Последняя папка найдена. {0}", lastFolderInRevertsInt));
            _lastFolderInReverts = lastFolderInRevertsInt;
            var lastBackupUpdaterFilePath = System.IO.Path.Combine(lastFolderInRevertsInt, SysPaths.AppName);
            if (!File.Exists(lastBackupUpdaterFilePath))
            {
                Logger.WriteToLog("Апдейтер для бэкапа не был найден в последней папке.");
                return 0;
            }

            Logger.WriteToLog("Апдейтер для бэкапа найден. Запускаем...");
            try
            {
                // The old updater gets a twentieth of DefaultTimeout: with the default, 3,600,000
                // / 20 = 180,000 ms, three minutes. The call waits for its exit code.
                var updaterResult = ProcessService.LaunchProgram(lastBackupUpdaterFilePath, "-serverbackup", true, DefaultTimeout/20);
                if (updaterResult != 0)
                {
                    // On code 15 the revert folder is deleted and preparation continues.
                    // _lastFolderInReverts still holds that path, so later numbering and the
                    // revert lookup still use it.
                    if (updaterResult == 15)
                    {
                        Logger.WriteToLog("Обнаружена старая папка для бэкапа, приложения которой не было установлено. Пробуем удалить.");
                        try
                        {
                            Directory.Delete(lastFolderInRevertsInt, true);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "Ошибка при попытке удалить версионную папку бэкапа неустановленного приложения.");
                        }
                    }
                    else
                    {
                        Logger.LogError("Апдейтер для бэкапа не отработал...");
                        // Under the common installer a failed backup is only logged. Otherwise the
                        // old updater's own exit code is returned and the update stops before
                        // DoWork.
                        if (!_isRunFromCommonInstaller)
                        {
                            return updaterResult;
                        }

                        Logger.WriteToLog("Так как запущены из коммон инсталятора, игнорируем ошибку создания бэкапа.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Ошибка во время запуска апдейтера для бэкапа.");
                if (!_isRunFromCommonInstaller)
                {
                    // 14 is returned only when launching the backup updater threw and this is not
                    // the common-installer run.
                    return 14;
                }

                Logger.WriteToLog("Так как запущены из коммон инсталятора, игнорируем ошибку создания бэкапа.");
            }

            Logger.WriteToLog("Апдейтер для бэкапа отработал.");
            return 0;
        }

        protected override int DoWork()
        {
            Logger.WriteToLog("Пытаемся остановить все что связано с макроскопом.");
            // If the applications cannot all be stopped, the common installer gets 17, which Run
            // returns without calling AfterWork. Otherwise AppKiller.RebootMachine receives this
            // process's command line, and if that call returns, the update continues.
            if (!AppKiller.KillAll())
            {
                if (_isRunFromCommonInstaller)
                {
                    return 17;
                }

                AppKiller.RebootMachine(Environment.CommandLine);
            }

            // Must run before the installers so the port-file wait below can only be satisfied by
            // a file written after this point. A delete failure throws, and Run turns that into 8.
            RemovePortFileIfNeed();

            Logger.WriteToLog("Подбираем параметры для запуска инсталлятора.");
            if (string.IsNullOrWhiteSpace(_language))
            {
                Logger.WriteToLog("Параметр идентифицирующий язык не был задан.");
                try
                {
                    Logger.WriteToLog("Пробуем определить язык установленного приложения.");
                    // If detection throws, _language stays empty and the installers are started
                    // with /skiplang.
                    _language = DetermineInstalledMcLanguage();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Ошибка при попытке определить язык установленного приложения.");
                }
            }

            var executablePath = Path.Combine(SysPaths.ExecutablePath, _installatorFilePath);
            // The folder is wrapped in quotes so a path with spaces stays one switch value.
            var installationPathArg = string.IsNullOrWhiteSpace(_installationPath) ? string.Empty : String.Format("/DIR=\"{0}\"", _installationPath);

            // For installationPath C:\Srv and language russian, the switches become /verysilent
            // /DIR="C:\Srv" /LANG=russian. With both empty they are /verysilent /skiplang. The
            // same string goes to both installers.
            var innoParametersForClient = "/verysilent";
            if (!string.IsNullOrWhiteSpace(installationPathArg))
            {
                innoParametersForClient += string.Format(" {0}", installationPathArg);
            }
            if (!string.IsNullOrWhiteSpace(_language))
            {
                innoParametersForClient += string.Format(" /LANG={0}", _language);
            }
            else
            {
                innoParametersForClient += " /skiplang";
            }

            if (!string.IsNullOrWhiteSpace(_clientUpdaterFilePath))
            {
                Logger.WriteToLog(string.Format("Запускаем инсталятор авообновления клиентов. Параметры: {0}.", innoParametersForClient));
                var clientUpdaterExecutablePath = Path.Combine(SysPaths.ExecutablePath, _clientUpdaterFilePath);
                // The client-update result is only logged. 0, 1641, 3010 and -1 count as success,
                // and any other code still lets the main installer run.
                switch (ProcessService.LaunchProgram(clientUpdaterExecutablePath, innoParametersForClient, true, DefaultTimeout))
                {
                    case 0:
                    case 1641:
                    case 3010:
                    case -1:
                        Logger.WriteToLog("Инсталлятор автообновления клиентов успешно отработал.");
                        break;
                    default:
                        Logger.LogError("Ошибка. Инсталлятор автообновления клиентов не отработал. " + clientUpdaterExecutablePath);
                        break;
                }
            }

            Logger.WriteToLog(string.Format("Запускаем инсталятор. Параметры: {0}.", innoParametersForClient));
            // Same success codes as above, but any other code ends the work with 11, which Run
            // passes to AfterWork so it reverts.
            switch (ProcessService.LaunchProgram(executablePath, innoParametersForClient, true, DefaultTimeout))
            {
                case 0:
                case 1641:
                case 3010:
                case -1:
                    Logger.WriteToLog("Инсталлятор успешно отработал.");
                    break;
                default:
                    Logger.LogError("Ошибка. Инсталлятор не отработал. " + executablePath);
                    return 11;
            }


            // Under the common installer the wait is skipped, and success is reported as soon as
            // the installer exits.
            if (!_isRunFromCommonInstaller)
            {
                Logger.WriteToLog("Начинаем ожидание появления порт файла. Таймаут 1 час.");
                var startTime = DateTime.Now;
                var portFileExists = false;
                // Polls every 500 ms until the file appears or DefaultTimeout elapses, up to about
                // 7,200 checks with the one-hour default. Exceptions from a check are swallowed,
                // so an error just leads to another poll.
                while (!portFileExists && (DateTime.Now - startTime).TotalMilliseconds < DefaultTimeout)
                {
                    try
                    {
                        Thread.Sleep(500);
                        portFileExists = File.Exists(PortFilePath);
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!portFileExists)
                {
                    Logger.LogError("Не дождались появления порт файла.");
                    // 12 reaches AfterWork as a failure, so a revert is attempted.
                    return 12;
                }
            }
            else
            {
                Logger.WriteToLog("Запущены из common инсталятора - не ожидаем появление порт файла.");
            }

            return 0;
        }

        /// <summary>
        /// Any non-zero code takes the revert branch; 17 never gets here because Run returns it
        /// first. Zero creates the new revert folder and prunes old ones.
        /// </summary>
        protected override void AfterWork(int workExitCode)
        {
            Logger.WriteToLog(string.Format("Апдейт вернул код ошибки = {0}", workExitCode));
            if (workExitCode != 0)
            {
                Logger.WriteToLog("Зашли в ветку реверта.");
	            // A new revert folder left from this run is removed first, so a failed update
	            // leaves no versioned folder under the next number.
	            if (string.IsNullOrWhiteSpace(_newBackupFolderPath))
	            {
					Logger.WriteToLog("Адрес папки нового бэкапа пуст. Удалять ничего не надо.");
		            
	            }
				else if (!Directory.Exists(_newBackupFolderPath))
				{
					Logger.LogError("Папки нового бэкапа не существует. Удалять ничего не надо.");
		            
	            }
	            else
	            {
		            try
		            {
			            Directory.Delete(_newBackupFolderPath, true);
		            }
		            catch (Exception ex)
		            {
			            Logger.LogError(ex, string.Format("Ошибка при удалении папки нового бэкапа {0}", _newBackupFolderPath));
		            }
	            }

	            // Revert needs the updater copy in the previous revert folder. Without it nothing
	            // is reverted and only the log records the failure.
	            if (string.IsNullOrWhiteSpace(_lastFolderInReverts))
                {
                    Logger.WriteToLog("Прошлая папка не найдена. Апдейтер для реверта не был найден.");
                    return;
                }

				string lastRevertUpdaterFilePath = Path.Combine(_lastFolderInReverts, SysPaths.AppName);
				if (!File.Exists(lastRevertUpdaterFilePath))
				{
                    Logger.LogError("Апдейтер для реверта не был найден в последней папке.");
                    return;
				}

				Logger.WriteToLog("Апдейтер для реверта найден. Запускаем...");
				try
				{
					// /COMMON is passed on, and CasWorkersFactory reads it back as the reverter's
					// common-installer flag. The revert gets the same three-minute limit as the
					// backup step.
					string parameters = _isRunFromCommonInstaller ? "-serverrevert /COMMON" : "-serverrevert";
					var updaterResult = ProcessService.LaunchProgram(lastRevertUpdaterFilePath, parameters, true, DefaultTimeout/20);
					// A failed or throwing revert is only logged. Run then returns the original
					// failing work code rather than 9.
					if (updaterResult != 0)
					{
                        Logger.LogError("Апдейтер для реверта не отработал...");
                        return;
					}
				}
				catch (Exception ex)
				{
                    Logger.LogError(ex, "Ошибка во время запуска апдейтера для реверта.");
                    return;
				}
				Logger.WriteToLog("Апдейтер для реверта отработал.");
                return;
            }

            Logger.WriteToLog("Создаем новую папку и загоняем туда себя.");
            // Runs only after success, so the new folder records the version that was just
            // installed, from the metadata next to this program.
            MakeNewBackupFolder();

            Logger.WriteToLog("Пробуем удалить старые папки если они есть.");
            // Pruning measures age against the number MakeNewBackupFolder just assigned, so it
            // must come after that call.
            RemoveOldVersionedRevertFolders(_folderNumber);
        }

        /// <summary>
        /// Throws when the installation folder is unset, is missing or has no language file. DoWork
        /// catches this and keeps the language empty.
        /// </summary>
        private string DetermineInstalledMcLanguage()
        {
            string brirarelInstallDir = SysPaths.InstallationPath;
            
            if (string.IsNullOrWhiteSpace(brirarelInstallDir))
            {
                throw new Exception("Приложение не установленно.");
            }

            if (!Directory.Exists(brirarelInstallDir))
            {
                throw new Exception("По пути в реестре не было найдено установленного приложения.");
            }

            var languageFilePath = Path.Combine(brirarelInstallDir, "language");
            if (!File.Exists(languageFilePath))
            {
                throw new Exception(string.Format("В папке с приложением не был найден файл: {0}.", languageFilePath));    
            }

            // The whole file text is compared exactly below, so any surrounding whitespace or
            // trailing newline makes it map to en.
            var mcLanguageKey = File.ReadAllText(languageFilePath);
            return ConvertMcLanguageKeyToInnoSetupLanguageKey(mcLanguageKey);
        }

        /// <summary>
        /// Maps eleven culture names to installer language keys, for example pl-PL to polish and
        /// nl-NL to nl. Any other text gives en.
        /// </summary>
        private string ConvertMcLanguageKeyToInnoSetupLanguageKey(string mcLanguageKey)
        {
            if (mcLanguageKey == "ru-RU")
            {
                return "russian";
            }
            if (mcLanguageKey == "fr-FR")
            {
                return "fr";
            }
            if (mcLanguageKey == "pl-PL")
            {
                return "polish";
            }
            if (mcLanguageKey == "tr-TR")
            {
                return "turkish";
            }
            if (mcLanguageKey == "sk-SK")
            {
                return "slovak";
            }
            if (mcLanguageKey == "es-ES")
            {
                return "spanish";
            }
            if (mcLanguageKey == "pt-PT")
            {
                return "portuguese";
            }
            if (mcLanguageKey == "uk-UA")
            {
                return "ukrainian";
            }
            if (mcLanguageKey == "cs-CZ")
            {
                return "czech";
            }
            if (mcLanguageKey == "nl-NL")
            {
                return "nl";
            }
            if (mcLanguageKey == "it-IT")
            {
                return "it";
            }
            return "en";
        }

        private void MakeNewBackupFolder()
        {
            // The new number is the newest folder's numeric prefix plus one, e.g. after 0007 comes
            // 0008. With no previous folder, _folderNumber keeps its initial 1.
            if (!string.IsNullOrWhiteSpace(_lastFolderInReverts))
            {
                var lastFolderNumber = GetNumberOfVersionedRevertFolder(_lastFolderInReverts);
                _folderNumber = lastFolderNumber + 1;
            }
            else
            {
                Logger.WriteToLog("Новая папка будет первой, так как прошлой папки нету.");
            }

            try
            {
                // If reading the version throws, the path stays unassigned. CreateDirectory below
                // then throws, the second catch only logs it, and no folder is made.
                _newBackupFolderPath = Path.Combine(SysPaths.RevertVersionInstallerPath, GetVersionedRevertFolderNameByNumber(_folderNumber, TryGetVersionFromMetaFiles(SysPaths.ExecutablePath)));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Произошла ошибка при вычислении имени для новой версионной папки отката.");
            }
            

            try
            {
                Logger.WriteToLog(string.Format("Создаем папку {0}.", _newBackupFolderPath));
                Directory.CreateDirectory(_newBackupFolderPath);
                // The running executable and the assembly at AssemblyInfo.AssemblyPath are copied
                // so this folder can later serve -serverbackup and -serverrevert. File.Copy does
                // not overwrite, so an existing file throws into the catch.
                File.Copy(SysPaths.ExecutablePathWithName, Path.Combine(_newBackupFolderPath, SysPaths.AppName));
                File.Copy(AssemblyInfo.AssemblyPath, Path.Combine(_newBackupFolderPath, Path.GetFileName(AssemblyInfo.AssemblyPath)));
                Logger.WriteToLog(string.Format("Успешно создали папку с номером {0} путем {1}, и загнали туда себя.", _folderNumber, _newBackupFolderPath));
                // Metadata is copied last. If it throws, the folder keeps the binaries without the
                // xml files and the error is only logged.
                CopyMetaFilesFromTo(SysPaths.ExecutablePath, _newBackupFolderPath);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, string.Format("Произошла ошибка при попытке создать новую версионную папку для реверта по пути '{0}'. Или скопировать туда ЦАС апдейтер из {1} в {2}", _newBackupFolderPath, SysPaths.ExecutablePathWithName, System.IO.Path.Combine(_newBackupFolderPath, SysPaths.AppName)));
            }
        }

        /// <summary>
        /// Попытка получить версию из файлов метаданных
        /// </summary>
        private string TryGetVersionFromMetaFiles(string searchPath)
        {
            // Only top-level .xml files count, and the first one returned is used. With none, this
            // throws.
            var files = Directory.GetFiles(searchPath, "*.xml", SearchOption.TopDirectoryOnly);
            if (files.Length < 1)
            {
                throw new Exception("Не удалось найти файл метаданных для определения устанавливаемой версии.");
            }

            var file = files.First();

            try
            {
                using (var dataStream = new StreamReader(file, true))
                {
                    var xDoc = XDocument.Load(dataStream);
                    if (xDoc.Root == null)
                    {
                        throw new Exception("Неверный формат xml файла метаданнх.");
                    }

                    // Takes the value of the root's first Version child element, e.g.
                    // <Version>1.2</Version> gives 1.2. Every failure inside the try is rethrown
                    // wrapped with the file name.
                    var ver = xDoc.Root.Elements("Version").FirstOrDefault();
                    if (ver == null)
                    {
                        throw new Exception("Неверный формат xml файла метаданнх. Не найден нужный атрибут.");
                    }
                    return ver.Value;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ошибка при извлечении версии из файла метаданных '{0}'.", file), ex);
            }
        }

        private void RemoveOldVersionedRevertFolders(int currentNumber)
        {
			// Subfolders that are not versioned revert folders are deleted. Versioned ones are
			// kept while their number is at most two below currentNumber: with 8, folders 6, 7 and
			// 8 stay and 5 and lower go. A folder whose prefix is not a number throws inside the
			// try, is logged and stays.
			var dirs = Directory.GetDirectories(SysPaths.RevertVersionInstallerPath);
			foreach (var dir in dirs)
			{
				try
				{
					if (!IsVersionedRevertFolderInternal(dir))
					{
						Directory.Delete(dir, true);
						Logger.WriteToLog(string.Format("Удалена папка '{0}'", dir));
						continue;
					}

					var number = GetNumberOfVersionedRevertFolder(dir);
					if (currentNumber - number <= 2)
					{
						continue;
					}
					Directory.Delete(dir, true);
					Logger.WriteToLog(string.Format("Удалена папка '{0}'", dir));
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, string.Format("Ошибка при обработке версионной папки для удаления '{0}'.", dir));
				}
			}
        }

        private void CopyMetaFilesFromTo(string fromPath, string toPath)
        {
            // Copies every top-level xml file without overwriting. An empty set is only logged,
            // but a copy error propagates to the caller.
            var filenames = Directory.GetFiles(fromPath, "*.xml", SearchOption.TopDirectoryOnly);
            if (filenames.Length != 0)
            {
                Logger.WriteToLog(String.Format("Найдены метаданные по пути {0}. Копируем их в {1}.", fromPath, toPath));
            }
            else
            {
                Logger.LogError(string.Format("Файлы метаданных не были найдены по пути: {0}.", fromPath));
                return;
            }

            foreach (var f in filenames)
            {
                if (string.IsNullOrWhiteSpace(f))
                {
                    continue;
                }

                var newFileName = Path.Combine(toPath, Path.GetFileName(f));
                Logger.WriteToLog(string.Format("Копируем файл метаданных {0} в {1}.", f, newFileName));
                File.Copy(f, newFileName);
            }

            Logger.WriteToLog("Метаданные успешно скопированы.");
        }

        private void RemovePortFileIfNeed()
        {
            // Without an installation path there is no port-file location, so nothing is removed.
            if (string.IsNullOrWhiteSpace(SysPaths.InstallationPath))
            {
                return;
            }
            if (!File.Exists(PortFilePath))
            {
                Logger.WriteToLog(String.Format("Порт файл не найден для удаления по пути {0}.", PortFilePath));
                return;
            }

            try
            {
                File.Delete(PortFilePath);
                Logger.WriteToLog(String.Format("Порт файл {0} удален.", PortFilePath));
            }
            catch (Exception ex)
            {
                // Rethrown wrapped, so DoWork stops before any installer runs.
                throw new Exception("Ошибка при попытке удалить порт файл.", ex);
            }
        }
    }
}
