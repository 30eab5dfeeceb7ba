using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelsaTro.CentralServerUpdate;
using PelsaTro.Updaters;
using UpdaterCommon.Updaters;
using System.IO;

namespace PelsaTro
{
    using UpdaterCommon;
    /// <summary>
    /// Entry point. Routes in this order: NVR mode, then centralized update, then server or client
    /// update. Exit code 0 means success and 1 means any exception.
    /// </summary>
    public static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Logger.WriteToLog("Трансформируем аргументы: " + string.Join(" ", args));
            // The args from the runtime are replaced by a re-parse of the raw command line,
            // because the default quote handling breaks the quoted arguments this updater
            // receives.
            args = ParseArgs(Environment.CommandLine);
            Logger.WriteToLog("Получили: " + string.Join(" ", args));
            try
            {
                //проверяем наличие обязательного аргумента
                if (args == null || args.Length == 0)
                    throw new ArgumentException("args");

                //Если не nvr, то проверяем запущен ли updater
                MutexHelper.CheckMutex(args.Contains(@"-nvrmode") ? string.Empty : args[0]);

                // The mutex is checked before the logger is initialised with args[0]; in NVR mode
                // an empty name is passed to CheckMutex instead.
                Logger.Initialize(args[0]);

                Logger.WriteToLog(@"Запуск обновления");
                Logger.WriteToLog(@"Все параметры: " + string.Join(" ", args));
                Logger.WriteToLog(@"Первый параметр: " + args[0]);

                var processService = new ProcessServiceWindows();

                // В этом месте происходит условный роутинг: обновление nvr, централизованное обновление серверов, обновление сервера или клиента
                if (args.Contains("-nvrmode"))
                {
                    Logger.WriteToLog(@"Уходим в ветку обновления nvr");
                    return new NvrServerUpdaterWindows(args, processService).UpdateNvrServer();
                }

                //если аргументы требуют централизованного обновления серверов, фабрика вернет исполнителя
                var casWorker = CasWorkersFactory.Create(args);

                if (casWorker != null)
                {
                    Logger.WriteToLog(@"Уходим в ветку централизованного обновления серверов");
                    int result = casWorker.Run();

                    if (result != 0)
                        Logger.WriteToLog(string.Format("FAILED! ЦАС завершилось с ошибкой. Код ошибки - {0}", result));
                    else
                        Logger.WriteToLog("SUCCESS! ЦАС завершено успешно");

                    // Код результата выполнения обновления записываем в файл конфигурации, чтобы получить его в сервере.
                    File.WriteAllText(SysPaths.UpdaterExitCodeFilePath, result.ToString());
                    // The exit code is saved to a file before returning, so the server can read
                    // the centralized update result after this process ends.
                    return result;
                }

                CommonUpdater updater = CreateUpdater(args);
                if (updater != null)
                {
                    updater.Update();
                    return 0;
                }


                // запуск с параметрами
                for (int i = 0; i < args.Length; i++)
                {
                    // External args are read and then discarded, and every path out of this loop
                    // ends in the exception below, so a command line with no route key always
                    // returns 1.
                    if (args[i] == @"-externalargs")
                    {
                        i++;
                        if (i >= args.Length)
                            break;

                        var externalArgs = ReadExternalArgs(args[i]);
                        if (externalArgs == null)
                            break;

                        break;
                    }
                }

                throw new Exception("Обнаружен недостяжимый код.");
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("ERROR: Произошла неизвестная ошибка при обновлении: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Отдельный разбор аргументов командной строки, так как из-за спец обработки 
        /// кавычек они портят всю цепочку (передаем каждый аргумент в кавычках).
        /// Данные передаются в кавычках, без них может отвалиться первое слово
        /// после запятой. Сделано в виду того, что в разных ОС может быть
        /// разная настройка кавычек.
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <returns></returns>
        private static string[] ParseArgs(string cmdLine)
        {
            var res = new List<string>();
            // After splitting on quotes, even indexes are the text outside quotes and odd indexes
            // are quoted text. Example: `"a.exe" -x "b c"` gives ["", "a.exe", " -x ", "b c", ""].
            // Index 1 (the quoted program path) is skipped when index 0 is blank, -x is split on spaces, and "b c" is
            // kept whole.
            var quotSplit = cmdLine.Split('"');
            var len = quotSplit.Length;
            for(int i = 0; i < len; i++)
            {
                // первый аргумент — исполняемая программа (PelsaTro.exe), если она в кавычках
                if (i == 1 && string.IsNullOrWhiteSpace(quotSplit[0]))
                    continue;
                
                var split = quotSplit[i];
                if (string.IsNullOrWhiteSpace(split))
                    continue;

                // If the program path on the command line is not quoted, index 0 holds the
                // executable name and it is added as the first argument.
                if (i % 2 == 0)
                    res.AddRange(split.Split(' ').Where(s => !string.IsNullOrWhiteSpace(s)));
                else
                    res.Add(split);
            }

            return res.ToArray();
        }

        /// <summary>
        /// Чтение параметров командной строки из внешнего файла
        /// </summary>
        private static string[] ReadExternalArgs(string fileWithExternalArgs)
        {
            Logger.WriteToLog(string.Format("Переданы внешние аргументы командной строки в файле: '{0}'", fileWithExternalArgs));
            try
            {
                string[] externalArgs = File.ReadAllLines(fileWithExternalArgs);
                return externalArgs;
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Произошла ошибка при чтении аргументов из внешнего файла. Будут использованы обычные аргументы." + ex);
            }
            return null;
        }

        /// <summary>
        /// Создание апдейтера, если возвращается null - ключ обновления сервера или клиента не передан
        /// </summary>
        private static CommonUpdater CreateUpdater(string[] args)
        {
            // Unlike the other routes, a client update without -version gets the mutex.
            ProcessServiceWindows processService = new ProcessServiceWindows();
            Mutex mutex = MutexHelper.GetMutex();
            if (args.Contains(@"-serverupdate"))
            {
                Logger.WriteToLog(@"Уходим в ветку обновления сервера");
                return new ServerUpdater(args, processService);
            }

            if (args.Contains(@"-clientupdate"))
            {
                Logger.WriteToLog(@"Уходим в ветку обновления клиента");
                if (args.Contains("-version"))
                    return new ClientUpdater110(args, processService);
                return new ClientUpdater109(args, mutex, processService);
            }

            return null;
        }
    }
}
