using System;
using System.IO;
using Gardalor.Util;

namespace LogPackUtil.SystemInfos
{
    class DxDiagInfoSaver
    {
        /// <summary>
        /// Runs dxdiag to write its text report into the pack folder; any failure is logged, not
        /// thrown.
        /// </summary>
        public void SaveInfo (string savingDirPath)
        {
            try
            {
                var dxDiagOutputFile = Path.Combine(savingDirPath, "dxdiagInfo.txt");
                var program = "dxdiag";
                // The output path is quoted because the pack folder may contain spaces.
                var programArgs = $"-t \"{dxDiagOutputFile}\"";
                // 90000 ms is 90 s, a margin above the roughly 70 s dxdiag normally needs.
                var executingTime = 90000;     //dxdiag calculates everything within about 70 seconds, so if for some reasons launching process hanged we kill it

                new PelsaTro.Updaters.ProcessServiceWindows().LaunchProgram(program, programArgs, true, executingTime);
            }
            catch (Exception e)
            {
                e.LogHandled("Error occured while exporting dxdiag info(6AFE760F-5D2A-4E45-B7B8-9DAE4783D0F8)");
            }
        }
    }
}
