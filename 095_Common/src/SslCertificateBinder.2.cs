using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;

class SslCertificateBinder : ISslCertificateBinder
{
    private const string PfxPassword = "PFX_PASSWORD_PLACEHOLDER";
    private readonly string _certificateName;
    private static readonly Guid AppId = new Guid("{D7B4F85B-7DCE-4075-BC4F-73D9AC0B9064}");

    public SslCertificateBinder()
    {
        // Example: on machine SRV1 the name is "Brirarel_SRV1_" followed by the value from
        // AppPaths.
        _certificateName = string.Format("{0}_{1}_{2}",
            "Brirarel", Environment.MachineName, AppPaths._ASrR9XBQasMLPS7sfbbnAEzjKDO());
    }

    public void BindCertificateToPort(int port)
    {
        CertificateStore store = new CertificateStore();
        X509Certificate2 existingCertificate = store.FindByCommonName(_certificateName);
        // An existing certificate is always replaced: the port binding goes first, then the
        // certificate. Failures here are only logged, so a new binding is still attempted.
        if (existingCertificate != null)
        {
            try
            {
                RunProcess("netsh.exe",
                string.Format("http delete sslcert ipport=0.0.0.0:{0}", port),
                120000);
                store.RemoveCertificate(existingCertificate);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, "Ошибка удаления сертификата");
            }
        }
        //Намеренное дублирование
        try
        {
            // If removal failed, the old certificate is still found here and is bound again
            // instead of adding a second one.
            existingCertificate = store.FindByCommonName(_certificateName);
            if (existingCertificate == null)
            {
                var newCertificate = new SelfSignedCertificate(_certificateName, "Brirarel", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(50), PfxPassword);
                existingCertificate = newCertificate.ToX509Certificate();
                store.AddCertificate(existingCertificate);
            }
            // The triple braces give appid={d7b4f85b-7dce-4075-bc4f-73d9ac0b9064}, with the Guid
            // in lowercase.
            string command = string.Format("http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}}",
                port, existingCertificate.GetCertHashString(), AppId);
            RunProcess("netsh.exe", command, 120000);

        }
        catch (Exception ex)
        {
            throw new Gardalor.PlatformDependent.Network.Exceptions.HttpListenerCertificateBindException("Ошибка при привязке сертификата к порту", ex);
        }
    }

    /// <summary>
    /// Timeout is in milliseconds; 120000 is two minutes. Output is not captured, and a non-zero
    /// exit code throws.
    /// </summary>
    private static void RunProcess(string filename, string arguments, int timeout)
    {

        using (Process process = new Process())
        {
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = arguments;
            process.Start();
            process.WaitForExit(timeout);
            if (process.ExitCode != 0)
            {
                throw new Exception(string.Format(
                    "Команда {0} {1} выполнилась некорректно. ExitCode = {2}",
                    filename,
                    arguments,
                    process.ExitCode));
            }
        }

    }
}
