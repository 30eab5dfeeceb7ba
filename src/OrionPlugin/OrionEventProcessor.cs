/*
 * Polls a SQL Server table on a background thread and raises an OrionRecognizedEvent for each row
 * whose GUID has not been seen. Initialize loads the GUID-to-time map from a binary file, then
 * starts the worker. Each cycle reads rows from the last five minutes, raises the unseen ones,
 * saves the map and drops entries older than ten minutes. EditSettings edits the connection values
 * in a modal dialog, and Dispose sets a volatile flag that stops the worker loops.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using GUISDK.Controls;
using Localization;

namespace OrionPlugin
{

    [PluginHasSettings]
    [PluginGUILocalizedName("OrionPlugin.EventGenerator")]
    [Guid("BBC8E094-EBDD-41D0-8646-2A43ED894A5B")]
    public class OrionEventProcessor : EventProcessor
    {
        /// <summary>
        /// Maps each raised row's GUID to its TimeVal so later polls skip it; SaveOldEventsToFile
        /// persists it in its own binary format.
        /// </summary>
        [GardalorSerializable]
        [Serializable]
        private class OrionEvents
        {
            private readonly Dictionary<System.Guid, DateTime> _events = new Dictionary<System.Guid, DateTime>();
            public Dictionary<System.Guid, DateTime> Events => _events;
        }
        private readonly string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        private const string ConfigName = "OrionProConfig";
        private const string DirectoryForConfigs = "MACROSCOPConfig";
        /// <summary>
        /// Seen-events file in a fixed subfolder under the machine-wide application data folder.
        /// </summary>
        private string FileName
        {
            get { return Path.Combine(_appDataPath, DirectoryForConfigs, ConfigName); }
        }

        private OrionEvents _orionEvents = new OrionEvents();
        /// <summary>
        /// Written by Dispose from another thread; volatile so the worker loops see the change.
        /// </summary>
        private volatile bool _terminated;
        private WindowPluginViewModel _windowPluginVm;
        private ThreadWrapper _workThread;

        /// <summary>
        /// May block here until the host file manager exists, then starts the worker with the
        /// settings as its parameter.
        /// </summary>
        public override void Initialize(PluginSettings settings)
        {
            GetOldEventsFromFile();
            _workThread = ThreadWrapper.RunWithParameter(settings, GenerateOrionEventsWorkFunc, "OrionEventsProcessor", SDKCommon.DefaultPluginThreadPriority);
        }

        /// <summary>
        /// Missing or wrongly typed stored settings fall back to defaults; settings change only
        /// when the dialog closes with a true result.
        /// </summary>
        public override PluginSettings EditSettings(PluginSettings settings)
        {
            var view = new WindowPluginView();
            var orionSettings = new OrionSettings();
            if (settings.channelSpecificSettings != null)
                orionSettings = settings.channelSpecificSettings as OrionSettings ?? new OrionSettings();
            _windowPluginVm = new WindowPluginViewModel(orionSettings);
            view.DataContext = _windowPluginVm;
            view.ShowDialog();
            if (view.DialogResult == true)
                settings.channelSpecificSettings = _windowPluginVm.GetOrionSettings();
            return settings;
        }

        /// <summary>
        /// Waits in 5-second steps until OrionPluginDefinition.Initialize sets the file manager.
        /// Format: an Int32 count, then per entry 16 GUID bytes and an Int64 from
        /// DateTime.ToBinary. The new map replaces the current one only after a full read. A
        /// missing file keeps the current map, and any read error, such as a truncated file, leaves
        /// an empty one.
        /// </summary>
        private void GetOldEventsFromFile()
        {
            while (FileTransactionManager.TransactionManager == null)
            {
                System.Threading.Thread.Sleep(5 * 1000);
            }
            try
            {
                if (FileTransactionManager.TransactionManager.FileExists(FileName))
                {
                    using (var memoryStream = new MemoryStream(FileTransactionManager.TransactionManager.ReadAllBytes(FileName)))
                    using (var binaryReader = new BinaryReader(memoryStream))
                    {
                        var orionEvents = new OrionEvents();
                        var count = binaryReader.ReadInt32();
                        for (var i = 0; i < count; i++)
                        {
                            var guid = new System.Guid(binaryReader.ReadBytes(16));
                            // Indexer, so a repeated GUID overwrites instead of throwing.
                            orionEvents.Events[guid] = DateTime.FromBinary(binaryReader.ReadInt64());
                        }
                        _orionEvents = orionEvents;
                    }
                }
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogError("Failed to count the data on old events from the disk " + ex);
                _orionEvents = new OrionEvents();
            }
        }

        /// <summary>
        /// Builds the bytes in memory and writes them in one call; two entries give 4 + 2 × (16 +
        /// 8) = 52 bytes. On failure the in-memory map is kept.
        /// </summary>
        private void SaveOldEventsToFile()
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.Write(_orionEvents.Events.Count);
                    foreach (var pair in _orionEvents.Events)
                    {
                        binaryWriter.Write(pair.Key.ToByteArray());
                        binaryWriter.Write(pair.Value.ToBinary());
                    }
                    binaryWriter.Flush();
                    FileTransactionManager.TransactionManager.WriteAllBytes(FileName, memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogError("Failed to save data on old events " + ex);
            }
        }

        /// <summary>
        /// Returns -1 for non-integer text. A NULL column renders as "", so it also yields -1,
        /// while "12" yields 12; a stored -1 looks the same.
        /// </summary>
        private int FromBDToInt(string s)
        { 
            var b = 0;
            if (int.TryParse(s, out b))
            { 
              return b;
            }
            return -1;
        }

        /// <summary>
        /// Column indices follow the SELECT list in ReadFromBd. The event ID uses int.Parse and
        /// GUID and TimeVal use direct casts, so a non-numeric ID or a NULL there throws and aborts
        /// the cycle; the other integers fall back to -1.
        /// </summary>
        private void GenerateOrionEvent(SqlDataReader db)
        {
            var pid = int.Parse(db.GetValue(0).ToString());
            var remark = db.GetValue(1).ToString();
            var timeEvent = (DateTime)db.GetValue(2);
            var guid = (System.Guid)db.GetValue(3);
            var idcomp = FromBDToInt(db.GetValue(5).ToString());
            var par1 = FromBDToInt(db.GetValue(6).ToString());
            var par2 = FromBDToInt(db.GetValue(7).ToString());
            var par3 = FromBDToInt(db.GetValue(8).ToString());
            var par4 = FromBDToInt(db.GetValue(9).ToString());
            var zoneIndex = FromBDToInt(db.GetValue(4).ToString());
            var doorIndex = FromBDToInt(db.GetValue(10).ToString());
            var razdindex = FromBDToInt(db.GetValue(11).ToString());
            var hozorgan = FromBDToInt(db.GetValue(12).ToString());
            var hozguest = FromBDToInt(db.GetValue(13).ToString());
            var mode = FromBDToInt(db.GetValue(14).ToString());
            var readerIndex = FromBDToInt(db.GetValue(15).ToString());

            // EventTime is converted to UTC, treating the unspecified-kind database value as local
            // time; the map keeps the local value for pruning.
            var orionEvent = new OrionRecognizedEvent(
                id: pid,
                zone: zoneIndex,
                idcomp: idcomp,
                par1: par1,
                par2: par2,
                par3: par3,
                par4: par4,
                doorindex: doorIndex,
                razdindex: razdindex,
                hozorgan: hozorgan,
                hozguest: hozguest,
                mode: mode,
                readerindex: readerIndex)
            {
                Comment = remark,
                EventTime = timeEvent.ToUniversalTime()
            };
            // Recorded before raising; Add relies on the caller's ContainsKey check.
            _orionEvents.Events.Add(guid, timeEvent);
            GenerateEvent(orionEvent, false);
        }

        /// <summary>
        /// Example: a cycle starting at 12:00 selects rows after 11:55. A row stamped 11:56 is
        /// raised and kept until a cycle starting after 12:06 prunes it; by then the query no
        /// longer returns that row, so it is not raised again. Saving and pruning happen only when
        /// the query returns rows.
        /// </summary>
        private void ReadFromBd(SqlConnection conn)
        {
            var selectRemarks = new SqlCommand("SELECT Event, Remark, TimeVal, GUID, ZoneIndex, IDComp, Par1, Par2, Par3, Par4, DoorIndex, RazdIndex, HozOrgan, HozGuest, Mode, ReaderIndex FROM dbo.pLogData WHERE TimeVal > @TimeValue ORDER BY TimeVal", conn);
            var startTimeLocal = DateTime.Now;
            var targetTime = startTimeLocal.AddMinutes(-5);
            var timeValue = new SqlParameter("@TimeValue", System.Data.SqlDbType.DateTime) { Value = targetTime };
            selectRemarks.Parameters.Add(timeValue);
            using (var reader = selectRemarks.ExecuteReader())
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var guid = (System.Guid)reader.GetValue(3);
                        if (!_orionEvents.Events.ContainsKey(guid))
                            GenerateOrionEvent(reader);
                    }
                    // Saved before pruning, so the file still holds entries this cycle removes.
                    SaveOldEventsToFile();
                    // Entries more than 10 minutes old are removed.
                    _orionEvents.Events.ToList()
                        .Where(
                            pair =>
                                ((startTimeLocal - pair.Value).TotalMinutes > 10))
                        .ToList()
                        .ForEach(pair => _orionEvents.Events.Remove(pair.Key));
                }
            }
        }

        /// <summary>
        /// Connection values are read once at thread start, so later edits do not reach this loop.
        /// Each inner pass opens, reads, closes and sleeps 5 seconds, or 20 seconds in total after
        /// a failure.
        /// </summary>
        private void GenerateOrionEventsWorkFunc(ThreadArgs threadArgs)
        {
            try
            {
                var orionSettings = new OrionSettings();
                // Any parameter that is not a boxed PluginSettings yields the default value, whose
                // channel settings are null.
                var pluginSettings = (threadArgs.Parameter as PluginSettings?).GetValueOrDefault();
                if (pluginSettings.channelSpecificSettings != null)
                    orionSettings = pluginSettings.channelSpecificSettings as OrionSettings ?? new OrionSettings();
                GetOldEventsFromFile();
                var connectionString = new SqlConnectionStringBuilder();
                connectionString.DataSource = orionSettings.Server;
                connectionString.InitialCatalog = orionSettings.DataBase;
                connectionString.UserID = orionSettings.User;
                connectionString.Password = orionSettings.Password;

                while (!_terminated)
                {

                    using (SqlConnection conn = new SqlConnection(connectionString.ConnectionString))
                    {
                        AlrLogMgr.LogInfo($"Connection to database Orion Login: {orionSettings.Server}, bd: {orionSettings.DataBase}, user: {orionSettings.User}");
                        // Close leaves the state Closed, so the same connection object is reopened
                        // on every pass.
                        while (!_terminated && conn.State != System.Data.ConnectionState.Connecting)
                        {
                            try
                            {
                                conn.Open();
                                ReadFromBd(conn);
                            }
                            catch (Exception ex)
                            {
                                AlrLogMgr.LogError("Could not connect to the database " + ex);
                                System.Threading.Thread.Sleep(15 * 1000);
                            }
                            finally
                            {
                                conn.Close();
                                System.Threading.Thread.Sleep(5 * 1000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors escaping the inner handler end the worker after logging.
                AlrLogMgr.LogError("Error configuring Orion " + ex);
            }
        }

        /// <summary>
        /// The flag is set first, so both loops exit at their next check.
        /// </summary>
        public override void Dispose()
        {
            _terminated = true;
            _workThread.InterruptAndStop();
        }
    }
}
