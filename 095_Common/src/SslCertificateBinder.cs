using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Gardalor;
using Gardalor.PlatformDependent.Network.Exceptions;

    internal class SslCertificateBinder : IService, ICertificateBinder
    {
        private static readonly Guid AppId = new Guid("{D7B4F85B-7DCE-4075-BC4F-73D9AC0B9064}");

        public void BindCertificate(int port, X509Certificate2 cert)
        {
            try
            {
                // A failed delete is only logged, because no earlier binding may exist for the
                // port; the add step still runs.
                var deleteCmdText = String.Format("http delete sslcert ipport=0.0.0.0:{0}", port);
                ExecuteCmd("netsh.exe", deleteCmdText, 120000);               
            }
            catch (Exception ex)
            {
                AppLog.LogException(ex, "Ошибка удаления сертификата");
            }

            try
            {
                var addCmdText = String.Format(
                    "http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}}", port,
                    cert.GetCertHashString(), AppId.ToString("D"));

                ExecuteCmd("netsh.exe", addCmdText, 120000);
            }
            catch (Exception ex)
            {
                throw new HttpListenerCertificateBindException("Ошибка при привязке сертификата к порту", ex);
            }
        }

        /// <summary>
        /// Waits up to the given number of milliseconds, then reads both redirected streams in
        /// full. On a nonzero exit code, both outputs go into the exception message.
        /// </summary>
        private static void ExecuteCmd(string processName, string arguments, int waitForExitMilliseconds)
        {
            using (var process = new Process())
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

                process.StartInfo.FileName = processName;
                process.StartInfo.Arguments = arguments;

                process.Start();

                process.WaitForExit(waitForExitMilliseconds);

                string output = process.StandardOutput.ReadToEnd();
                string errorOutput = process.StandardError.ReadToEnd();
                if (process.ExitCode != 0)
                    throw new Exception(string.Format("Команда {0} {1} выполнилась некорректно. ExitCode = {2}, output = {3}, errorOutput = {4}", processName, arguments, process.ExitCode, output, errorOutput));
            }
        }
    }
