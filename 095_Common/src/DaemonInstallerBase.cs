/*
 * Installs a Windows service whose name, display name, description, start type and
 * start-after-install flag come from the static Settings, which must be assigned before any
 * subclass is constructed. InitializeComponent builds a process installer that runs as LocalSystem
 * and a service installer; the constructor then overwrites their defaults from Settings. After the
 * service is installed, OnAfterInstall runs sc.exe to set restart-on-failure and, if requested, to
 * start the service.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using Gardalor;

using ServiceProcessInstaller = System.ServiceProcess.ServiceProcessInstaller;
using SystemServiceInstaller = System.ServiceProcess.ServiceInstaller;

[RunInstaller(true)]
public abstract class DaemonInstallerBase : Installer
{
    /// <summary>
    /// Shared by all instances and assigned by DaemonServiceHost.Construct, so that an installer
    /// created without arguments can still read the service parameters.
    /// </summary>
    private static DaemonSettings _settings;
    private readonly bool _startAfterInstall;
    private System.ComponentModel.IContainer _components;
    private global::System.ServiceProcess.ServiceProcessInstaller _processInstaller;
    private global::System.ServiceProcess.ServiceInstaller _serviceInstaller;
    internal static DaemonSettings Settings { get { return _settings; } set { _settings = value; } }

    protected DaemonInstallerBase()
    {
        // Must run first, because the child installers are null until it creates them.
        InitializeComponent();
        if (Settings == null) throw new GardalorException("Не заданы параметры службы, в конструкторе инсталятора.");
        _serviceInstaller.ServiceName = Settings.GetServiceName();   
        _serviceInstaller.DisplayName = Settings.GetDisplayName();
        _serviceInstaller.Description = Settings.GetDescription();
        _serviceInstaller.StartType = Settings.GetStartType();
        _startAfterInstall = Settings.GetStartAfterInstall();

        if (Environment.OSVersion.Version.Major == 5) _serviceInstaller.ServicesDependedOn = new[] { "HTTPFilter" };
    }

    private string GetQuotedServiceName()
    {
        // Strips embedded quotes and wraps the name in quotes for the sc.exe command line, so
        // My"Svc becomes "MySvc" and a null name becomes an empty quoted pair.
        return "\"" + (_serviceInstaller.ServiceName ?? String.Empty).Replace("\"", String.Empty) + "\"";
    }

    private void ConfigureServiceRecovery()
    {
        var process = new Process
        {
            StartInfo =
                     {
                         CreateNoWindow = true,
                         UseShellExecute = true,
                         WindowStyle = ProcessWindowStyle.Minimized,
                         FileName = "sc.exe",
                         Arguments = String.Format("failure {0} reset= 86400 actions= restart/5000", GetQuotedServiceName())
                     }
        };

        process.Start();
        process.WaitForExit();
        process.Dispose();
    }

    private void StartService()
    {       
        var process = new Process
        {
            StartInfo =
                     {
                         CreateNoWindow = true,
                         UseShellExecute = true,
                         WindowStyle = ProcessWindowStyle.Minimized,
                         FileName = "sc.exe",
                         Arguments = String.Format("start {0}", GetQuotedServiceName())
                     }
        };

        process.Start();
        process.WaitForExit();
        process.Dispose();
    }

    private void OnAfterInstall(object sender, InstallEventArgs e)
    {
        try
        {
            ConfigureServiceRecovery();
            if (_startAfterInstall) StartService();
        }
        catch (Exception ex) { AppLog.Error(ex, ""); }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null) { _components.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _processInstaller = new ServiceProcessInstaller();
        _serviceInstaller = new SystemServiceInstaller();
        _processInstaller.Account = ServiceAccount.LocalSystem;
        _processInstaller.Password = null;
        _processInstaller.Username = null;
        _serviceInstaller.StartType = ServiceStartMode.Automatic;
        _serviceInstaller.AfterInstall += OnAfterInstall;
        Installers.AddRange(new Installer[] { _processInstaller, _serviceInstaller });
    }
}
