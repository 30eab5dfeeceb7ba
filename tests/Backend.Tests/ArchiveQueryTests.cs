using System;
using System.IO;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;
using Gardalor.Archiving;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveQueryTests
    {
        static readonly Assembly Backend = typeof(ArchiveConfig).Assembly;
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(Backend.GetType(type, true), Any, null, args, null);
        }

        // Needs the Firebird 3 server on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD) and its nbackup tool
        // on PATH; .ci/run installs firebird3.0-server, which holds both.
        [Fact]
        public void DamagedEventDatabaseIsRestoredFromItsNbackupCopy()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-restore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The server process writes there, and opens the files nbackup (run by this process) makes: they take the
                // server's group from the folder.
                System.Diagnostics.Process.Start("chgrp", "firebird " + dir).WaitForExit();
                System.Diagnostics.Process.Start("chmod", "2777 " + dir).WaitForExit();
            }
            var dbPath = Path.Combine(dir, "events.FDB0");
            var path = Environment.GetEnvironmentVariable("PATH");
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The server's own account runs the tool, as on a server where both run as one service: the files it
                // makes must be writable by the server.
                var tools = Path.Combine(dir, "tools");
                Directory.CreateDirectory(tools);
                File.WriteAllText(Path.Combine(tools, "nbackup"), "#!/bin/sh\nexec runuser -u firebird -- /usr/bin/nbackup \"$@\"\n");
                System.Diagnostics.Process.Start("chmod", "755 " + tools + " " + Path.Combine(tools, "nbackup")).WaitForExit();
                Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + path);
            }
            var password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA", Password = password,
                Database = dbPath, Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "CREATE TABLE fragments (ID INTEGER)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "INSERT INTO fragments (ID) VALUES (@id)";
                        cmd.Parameters.AddWithValue("@id", 42);
                        cmd.ExecuteNonQuery();
                    }
                }

                var config = new ArchiveConfig();
                config.FirebirdConfig.User = "SYSDBA";
                config.FirebirdConfig.Password = password;
                config.FirebirdConfig.Pooling = false;
                var handler = New("FirebirdBackupHandler", null, config, new ArchiveDrivesService());
                var file = New("DatabaseFile", dbPath);

                // The backup routine's level-0 copy, then the file is damaged.
                handler.GetType().GetMethod("BackupFile").Invoke(handler, new[] { file, 60000 });
                Assert.True(File.Exists(dbPath + ".BKP0"));
                File.WriteAllBytes(dbPath, new byte[16384]);

                var task = New("DatabaseRestoreTask", file, handler);
                task.GetType().GetMethod("PerformBackup").Invoke(task, new object[] { 120000 });

                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT ID FROM fragments";
                        Assert.Equal(42, Convert.ToInt32(cmd.ExecuteScalar()));
                    }
                }
                Assert.False(File.Exists(dbPath + ".CRPT")); // the damaged copy goes once the restored file opens
                Assert.False(File.Exists(dbPath + ".RST"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                FbConnection.ClearAllPools();
                Directory.Delete(dir, true);
            }
        }
    }
}
