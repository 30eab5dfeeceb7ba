/*
 * Polls the pLogData table of an Orion SQL Server database and raises one OrionRecognizedEvent for
 * each row not seen before. Initialize loads the remembered row GUIDs from a binary file and
 * starts a worker thread. The worker reconnects, reads rows from the last five minutes, emits the
 * new ones, saves the GUID map and prunes it, then repeats every few seconds until Dispose sets
 * _terminated. SetSettings edits connection settings through a modal WindowPluginViewModel dialog.
 * The GUID-to-time map is shared by the file load, the save and the read steps, all of which run
 * on the worker thread after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Localization;
using Localization.Strings;
using Timer = System.Timers.Timer;

namespace OrionPlugin
{
    /// <summary>
    /// Event processor registered under this Guid; its PluginSettings carry an OrionSettings object
    /// as channel-specific settings.
    /// </summary>
    [PluginGUILocalizedName("OrionPlugin.EventGenerator")]
    [PluginHasSettings]
    [Guid("BBC8E094-EBDD-41D0-8646-2A43ED894A5B")]
    public class OrionEventProcessor : EventProcessor
    {
        /// <summary>
        /// Maps the GUID of each emitted pLogData row to the row's TimeVal, so a row returned again
        /// by the overlapping five-minute query is skipped.
        /// </summary>
        [GardalorSerializable]
        [Serializable]
        private class OrionEvents
        {
            private readonly Dictionary<Guid, DateTime> _events = new Dictionary<Guid, DateTime>();

            public Dictionary<Guid, DateTime> Events => _events;
        }

        /// <summary>
        /// Replaced as a whole when the file is loaded; otherwise it is mutated in place by the
        /// read loop.
        /// </summary>
        private OrionEvents _orionEvents = new OrionEvents();

        private readonly string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private const string ConfigName = "OrionProConfig";
        private const string DirectoryForConfigs = @"MACROSCOPConfig";

        /// <summary>
        /// Recomputed on every access by combining the common application-data folder with the
        /// directory and file-name constants.
        /// </summary>
        private string FileName
        {
            get
            {
                var pathFile = Path.Combine(_appDataPath, DirectoryForConfigs, ConfigName);
                return pathFile;
            }
        }

        /// <summary>
        /// Blocks until the host's file transaction manager is available, then starts the worker
        /// with the settings passed as its thread parameter.
        /// </summary>
        public override void Initialize(PluginSettings settings)
        {
            GetOldEventsFromFile();
            _workThread = ThreadWrapper.RunWithParameter(settings, GenerateOrionEventsWorkFunc, "OrionEventsProcessor", SDKCommon.DefaultPluginThreadPriority);
        }

        /// <summary>
        /// Shows the dialog modally. Channel settings that are missing or not an OrionSettings
        /// start the dialog with empty defaults. Only a true DialogResult replaces the channel
        /// settings; cancelling returns the settings unchanged.
        /// </summary>
        public override PluginSettings SetSettings(PluginSettings settings)
        {
            var wnd = new WindowPluginView();

            OrionSettings orionSettings = new OrionSettings();
            if (settings.channelSpecificSettings != null) orionSettings = settings.channelSpecificSettings as OrionSettings ?? new OrionSettings();

            _windowPluginVm = new WindowPluginViewModel(orionSettings);
            wnd.DataContext = _windowPluginVm;
            wnd.ShowDialog();
            if (wnd.DialogResult == true)
            {
                settings.channelSpecificSettings = _windowPluginVm.GetOrionSettings();
            }

            return settings;
        }

        private void GetOldEventsFromFile()
        {
            // Polls every 5 seconds, because OrionPluginDefinition.Initialize assigns the manager
            // and this method cannot read the file without it.
            while (FileTransactionManager.TransactionManager == null)
            {
                Thread.Sleep(5000);
            }

            try
            {
                if (FileTransactionManager.TransactionManager.FileExists(FileName))
                {
                    using var stream = new MemoryStream(FileTransactionManager.TransactionManager.ReadAllBytes(FileName));
                    using var reader = new BinaryReader(stream);
                    var oldEvents = new OrionEvents();
                    // The file format is an Int32 count followed by one entry per event: the 16
                    // GUID bytes, then the Int64 from DateTime.ToBinary. SaveOldEventsToFile
                    // writes the same layout.
                    var count = reader.ReadInt32();
                    for (var i = 0; i < count; i++)
                    {
                        var key = new Guid(reader.ReadBytes(16));
                        var time = DateTime.FromBinary(reader.ReadInt64());
                        oldEvents.Events[key] = time;
                    }
                    // Assigned only after the whole file has parsed, so a partial read never
                    // leaves half a map in place.
                    _orionEvents = oldEvents;
                }

            }
            catch (Exception ex)
            {
                AlrLogMgr.LogError($"Не удалось считать с диска данные о старых событиях {ex}");
                // A truncated or unreadable file resets the map to empty. Rows from the last five
                // minutes can then be emitted again.
                _orionEvents = new OrionEvents();
            }
        }


        /// <summary>
        /// Serializes the whole map in the layout GetOldEventsFromFile expects. A failure is only
        /// logged, and the in-memory map stays intact.
        /// </summary>
        private void SaveOldEventsToFile()
        {
            try
            {
                using var stream = new MemoryStream();
                using var writer = new BinaryWriter(stream);
                writer.Write(_orionEvents.Events.Count);
                foreach (var pair in _orionEvents.Events)
                {
                    writer.Write(pair.Key.ToByteArray());
                    writer.Write(pair.Value.ToBinary());
                }
                writer.Flush();
                FileTransactionManager.TransactionManager.WriteAllBytes(FileName, stream.ToArray());
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogError($"Не удалось сохранить данные о старых событиях {ex}");
            }


        }

        /// <summary>
        /// Returns -1 when the text is not an integer. A NULL column becomes an empty string
        /// through DBNull.ToString(), so it also yields -1.
        /// </summary>
        private int FromBDToInt(string s)
        {
            if (int.TryParse(s, out var val))
            {
                return val;
            }

            return -1;
        }

        /// <summary>
        /// Column indexes follow the SELECT list in ReadFromBd; changing one requires changing the
        /// other.
        /// </summary>
        private void GenerateOrionEvent(SqlDataReader db)
        {
            // Unlike the other integer columns, Event is parsed strictly. A non-numeric value
            // throws into the worker loop's catch, which logs it and retries after a delay.
            var id = int.Parse(db.GetValue(0).ToString());
            var remark = db.GetValue(1).ToString();
            var eventTime = (DateTime)db.GetValue(2);
            var valueGuid = (Guid)db.GetValue(3);
            var zoneIndex = FromBDToInt(db.GetValue(4).ToString());
            var idComp = FromBDToInt(db.GetValue(5).ToString());
            var par1 = FromBDToInt(db.GetValue(6).ToString());
            var par2 = FromBDToInt(db.GetValue(7).ToString());
            var par3 = FromBDToInt(db.GetValue(8).ToString());
            var par4 = FromBDToInt(db.GetValue(9).ToString());
            var doorIndex = FromBDToInt(db.GetValue(10).ToString());
            var razdIndex = FromBDToInt(db.GetValue(11).ToString());
            var hozOrgan = FromBDToInt(db.GetValue(12).ToString());
            var hozGuest = FromBDToInt(db.GetValue(13).ToString());
            var mode = FromBDToInt(db.GetValue(14).ToString());
            var readerIndex = FromBDToInt(db.GetValue(15).ToString());

            // The raised event carries the time in UTC, while the map keeps the raw database time
            // that pruning compares against local DateTime.Now.
            OrionRecognizedEvent rawEvent = new OrionRecognizedEvent(id, zoneIndex, idComp, par1, par2, par3, par4, doorIndex, razdIndex, hozOrgan, hozGuest, mode, readerIndex)
            {
                Comment = remark,
                EventTime = eventTime.ToUniversalTime()
            };
            // Dictionary.Add throws on a duplicate key. ReadFromBd checks ContainsKey before
            // calling, and the GUID is recorded before the event is raised.
            _orionEvents.Events.Add(valueGuid, eventTime);
            GenerateEvent.Invoke(rawEvent, false);
        }

        /// <summary>
        /// Each pass re-reads every row newer than five minutes before the local start time. The
        /// GUID map turns these overlapping reads into exactly one event per row.
        /// </summary>
        private void ReadFromBd(SqlConnection conn)
        {
            var command = new SqlCommand("SELECT Event, Remark, TimeVal, GUID, ZoneIndex, IDComp, Par1, Par2, Par3, Par4, DoorIndex, RazdIndex, HozOrgan, HozGuest, Mode, ReaderIndex FROM dbo.pLogData WHERE TimeVal > @TimeValue ORDER BY TimeVal", conn);
            var beginReadTimeLocal = DateTime.Now;
            // For example, a pass starting at 12:00 queries rows with TimeVal after 11:55.
            var readDate = beginReadTimeLocal.AddMinutes(-5);
            var param = new SqlParameter("@TimeValue", SqlDbType.DateTime)
            {
                Value = readDate
            };
            command.Parameters.Add(param);
            using var db = command.ExecuteReader();

            // With no rows, nothing is saved or pruned on this pass.
            if (db.HasRows)
            {
                while (db.Read())
                {
                    var guid = (Guid)db.GetValue(3);
                    if (_orionEvents.Events.ContainsKey(guid) == false)
                    {
                        GenerateOrionEvent(db);
                    }

                }
                // The map is saved before pruning, so the file may still hold entries that are
                // dropped from memory just afterwards.
                SaveOldEventsToFile();
                /// отфильтровываем старые события, для уменьшения размера списка
                _orionEvents.Events.ToList().Where(pair => (beginReadTimeLocal - pair.Value).TotalMinutes > 10).ToList().ForEach(pair => _orionEvents.Events.Remove(pair.Key));
            }
            
        }

        private void GenerateOrionEventsWorkFunc(ThreadArgs threadArgs)
        {
            try
            {
                // A missing or non-PluginSettings thread parameter falls back to a default
                // instance with no Orion settings.
                PluginSettings settings = threadArgs.Parameter as PluginSettings? ?? new PluginSettings();
                OrionSettings orionSettings = new OrionSettings();
                if (settings.channelSpecificSettings != null) orionSettings = settings.channelSpecificSettings as OrionSettings ?? new OrionSettings();
                // Reloads the map from disk on the worker thread; any map Initialize already
                // loaded is replaced.
                GetOldEventsFromFile();
                // Установка строки подключения
                var connString = new SqlConnectionStringBuilder()
                {
                    DataSource = orionSettings.Server,
                    InitialCatalog = orionSettings.DataBase,
                    UserID = orionSettings.User,
                    Password = orionSettings.Password
                };

                // Outer loop recreates the connection object; the inner loop reuses it across
                // passes.
                while (!_terminated)
                {
                    using (SqlConnection conn = new SqlConnection(connString.ConnectionString))
                    {
                        AlrLogMgr.LogInfo($"Подключение к Бд Орион login: {orionSettings.Server}, bd: {orionSettings.DataBase}, user: {orionSettings.User}");
                        // After Close the state is Closed, so the inner loop keeps opening,
                        // reading and closing the same connection until termination.
                        while (!_terminated && conn.State != ConnectionState.Connecting)
                        {
                            // Управление подключением
                            try
                            {
                                // Открытие подключения
                                conn.Open();
                                ReadFromBd(conn);
                            }
                            // Обработка ошибок
                            catch (Exception e)
                            {
                                AlrLogMgr.LogError($"Не удалось подключиться к базе данных {e}");
                                // A failed pass waits 15 seconds here plus 5 seconds in finally,
                                // so 20 seconds in all; a successful pass waits only 5 seconds.
                                Thread.Sleep(15000);
                            }
                            // Закрытие подключения (если нужно - очистка ресурсов)
                            finally
                            {
                                conn.Close();
                                Thread.Sleep(5000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for exceptions outside the inner try, such as building the
                // connection. The worker then stops polling for good.
                AlrLogMgr.LogError($"Ошибка при настройке Ориона {ex}");
            }

        }

        /// <summary>
        /// Volatile so the worker thread sees the flag that Dispose sets on another thread.
        /// </summary>
        private volatile bool _terminated;
        private WindowPluginViewModel _windowPluginVm;
        private ThreadWrapper _workThread;

        /// <summary>
        /// Sets the flag before stopping the thread, so both loops exit on their next condition
        /// check.
        /// </summary>
        public override void Dispose()
        {
            _terminated = true;
            _workThread.InterruptAndStop();
        }
    }
}
