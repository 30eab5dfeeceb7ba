/*
 * Updates the server by passing the *server *installer*.exe pattern, with no arguments, to
 * StartInstaller. A failure is logged with its details and rethrown. The completion message is
 * logged in every case, including after a failure.
 */
using System;
using Microsoft.Win32;
using UpdaterCommon;
using UpdaterCommon.Updaters;

namespace PelsaTro.Updaters
{
    public class ServerUpdater : CommonUpdater
    {
        public ServerUpdater(string[] args, IProcessService processService)
            : base(args, processService)
        {
        }

        private void StartServerInstaller()
        {
            StartInstaller("*server *installer*.exe", "");
        }

        public override void Update()
        {
            UpdateServer();
        }

        private void UpdateServer()
        {
            WriteToLog("Стартуем инсталлятор.");
            try
            {
                StartServerInstaller();
                WriteToLog("Инсталлятор успешно отработал.");
            }
            catch (Exception e)
            {
                WriteToLog("Инсталлятор не отработал. См. ошибку в логе ниже.");
                WriteToLog(e.ToString());
                throw;
            }
            finally
            {
                WriteToLog("Обновление завершено.");
            }
        }
    }
}
