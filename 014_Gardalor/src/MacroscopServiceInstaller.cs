/*
 * Sets up a Windows service installer whose name is taken from the first line of a UTF-8 file when
 * that line is non-empty. Otherwise it uses the constructor argument as the name, with a fixed
 * display name and description. The service always starts automatically with delayed start.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;

internal sealed class MacroscopServiceInstaller : ServiceInstaller
{
    private const string DefaultDisplayName = "Galsavel";

    public MacroscopServiceInstaller(string serviceName) : base(string.Empty)
    {
        string serviceNameFromFile = ReadServiceNameFromFile();
        // A line that is only whitespace trims to an empty string and so also falls back to the
        // argument.
        if (!String.IsNullOrEmpty(serviceNameFromFile))
        {
            this.ServiceName = serviceNameFromFile;
            this.DisplayName = serviceNameFromFile;
            this.Description = serviceNameFromFile;
        }
        else
        {
            this.ServiceName = serviceName;
            this.DisplayName = DefaultDisplayName;
            this.Description = DefaultDisplayName;
        }

        this.DelayedAutoStart = true;
        this.StartType = ServiceStartMode.Automatic;
    }

    /// <summary>
    /// Returns the trimmed first line, or null when the file is missing, has no lines, or reading
    /// throws; exceptions are logged, not propagated.
    /// </summary>
    private static string ReadServiceNameFromFile()
    {
        try
        {
            if (File.Exists(AppPaths.macroscopServiceNameFilename))
            {
                using (StreamReader sr = new StreamReader(AppPaths.macroscopServiceNameFilename, Encoding.UTF8))
                {
                    string line = sr.ReadLine();
                    if (line != null)
                    {
                        return line.Trim();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.Process(ex, "");
        }
        return null;
    }
}
