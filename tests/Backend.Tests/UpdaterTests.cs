using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using PelsaTro;
using PelsaTro.CentralServerUpdate;
using PelsaTro.Updaters;
using Xunit;

namespace Backend.Tests
{
    // The updater's routes, as PelsaTro.Program joins them, on files made in temporary folders. The centralized
    // update runs in the code's own testing mode (SysPaths), set before anything reads its paths.
    public class UpdaterTests
    {
        static UpdaterTests()
        {
            SysPaths.IsTestingMode = true;
        }

        private static string NewTempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        // A program for ProcessServiceWindows to start: a shell script that notes its arguments and exits with a code.
        private static void WriteScript(string path, int exitCode, string command = "")
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" >> \"$0.args\"\n" + command + "\nexit " + exitCode + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        [Fact]
        public void ClientUpdateRestoresTheBackupAndRestartsTheClientWhenTheInstallerFails()
        {
            var clientPath = NewTempFolder();
            var installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test client installer.exe");
            try
            {
                WriteScript(Path.Combine(clientPath, "BrirarelClient.exe"), 0);
                File.WriteAllText(Path.Combine(clientPath, "settings.cfg"), "kept");
                // The installer breaks the client's settings and fails.
                WriteScript(installer, 3, "echo broken > '" + Path.Combine(clientPath, "settings.cfg") + "'");

                var updater = new ClientUpdater110(new[] { "-clientupdate", "-version", "2.3", "-clientpath", clientPath,
                    "-server", "127.0.0.1", "-port", "8080", "-user", "root", "-ph", "abc", "-usertype", "0" }, new ProcessServiceWindows());

                Assert.ThrowsAny<Exception>(() => updater.Update());
                Assert.Contains("/DIR=", File.ReadAllText(installer + ".args"));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(clientPath, "settings.cfg")));
                var clientArgs = Path.Combine(clientPath, "BrirarelClient.exe.args");
                for (var i = 0; i < 50 && !(File.Exists(clientArgs) && File.ReadAllText(clientArgs).EndsWith("\n")); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Contains("-server 127.0.0.1 -port 8080 -user root -ph abc -usertype 0 -noautoupdate -unsuccessfullUpdate", File.ReadAllText(clientArgs));
            }
            finally
            {
                File.Delete(installer);
                File.Delete(installer + ".args");
                Directory.Delete(clientPath, true);
                var backup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrirarelClientUpdaterBackup");
                if (Directory.Exists(backup))
                    Directory.Delete(backup, true);
            }
        }

        [Fact]
        public void NvrUpdateRegistersTheClientUpdatePackageOfTheServerFolder()
        {
            // The registry says .NET 4.6.1 or later is there (Mono's registry holds no such key), so no reboot is asked.
            using (var ndp = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                if (ndp.GetValue("Release") == null)
                    ndp.SetValue("Release", "528040");
            }
            var serverFolder = NewTempFolder();
            try
            {
                Directory.CreateDirectory(Path.Combine(serverFolder, "BrirarelClientUpdate"));

                var result = new NvrServerUpdaterWindows(new[] { "-nvrmode", "-dir", serverFolder }, new ProcessServiceWindows()).UpdateNvrServer();

                Assert.Equal(0, result);
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Brirarel\BrirarelClientUpdate"))
                    Assert.Equal(Path.Combine(serverFolder, "BrirarelClientUpdate"), key.GetValue("Path"));
            }
            finally
            {
                Directory.Delete(serverFolder, true);
            }
        }

        [Fact]
        public void ServerBackupCopiesTheInstalledBinariesAndWritesTheRevertScript()
        {
            var installed = NewTempFolder();
            try
            {
                // The installed version is read from Common.dll: any file version from 2.3 on will do.
                File.Copy(typeof(Newtonsoft.Json.JsonConvert).Assembly.Location, Path.Combine(installed, "Common.dll"));
                SysPaths.TestingInstallationPath = installed;
                Directory.CreateDirectory(SysPaths.SystemShortcutsPath);

                var worker = CasWorkersFactory.Create(new[] { "-SERVERBACKUP" });

                Assert.IsType<CasBackuper>(worker);
                Assert.Equal(0, worker.Run());
                Assert.True(File.Exists(Path.Combine(SysPaths.ExecutablePath, "Backup", "Binaries", "Common.dll")));
                Assert.Contains("-serverrevert", File.ReadAllText(Path.Combine(SysPaths.ExecutablePath, "RunRevert.bat")));
            }
            finally
            {
                Directory.Delete(installed, true);
            }
        }

        private sealed class Steps : CasWorker
        {
            private readonly Func<int> _prepare, _work;
            private readonly Action _after;
            public bool AfterRan;

            public Steps(Func<int> prepare, Func<int> work, Action after) : base(null, null)
            {
                _prepare = prepare;
                _work = work;
                _after = after;
            }

            protected override int PrepareWork() => _prepare();
            protected override int DoWork() => _work();
            protected override void AfterWork(int workExitCode) { AfterRan = true; _after(); }
        }

        [Fact]
        public void CentralizedUpdateMapsEachFailingStageToItsExitCode()
        {
            Assert.Equal(7, new Steps(() => throw new IOException(), () => 0, () => { }).Run());
            Assert.Equal(8, new Steps(() => 0, () => throw new IOException(), () => { }).Run());
            Assert.Equal(9, new Steps(() => 0, () => 0, () => throw new IOException()).Run());
            Assert.Equal(6, new Steps(() => 6, () => 0, () => { }).Run());

            var needReboot = new Steps(() => 0, () => 17, () => { });
            Assert.Equal(17, needReboot.Run());
            Assert.False(needReboot.AfterRan);
            var failed = new Steps(() => 0, () => 11, () => { });
            Assert.Equal(11, failed.Run());
            Assert.True(failed.AfterRan);
        }

        [Fact]
        public void EditionModulesRegisterTheUltraSettings()
        {
            var registry = new ServiceRegistry();
            new UpdaterModule().OnLoad(registry, new ModuleContext());
            Assert.Equal("1.3.404", Assert.IsType<ProductInfo>(registry.Resolve<IProductInfo>()).ProductVersion());
            Assert.Equal(@"SOFTWARE\Brirarel\BrirarelClientUpdate_Ultra", Assert.IsType<RegistryKeyProvider>(registry.Resolve<IRegistryKey>()).KeyPath);
            Assert.IsType<UpdateFlags>(registry.Resolve<IUpdateFlags>());

            new SetupModule().Register(registry, null);
            Assert.IsType<ProductVersionInfo>(registry.Resolve<IProductInfo>());
            Assert.Equal(@"SOFTWARE\Brirarel\BrirarelClientUpdate_Ultra", Assert.IsType<UpdateRegistryLocation>(registry.Resolve<IRegistryPathSource>()).RegistryPath);
            Assert.IsType<FeatureFlags>(registry.Resolve<IFeatureFlags>());
        }
    }
}
