/*
 * Main window of a read-only archive player. The user picks archive folders, and the code finds
 * two kinds of archive in them: old-format files (files with no extension and a readable header)
 * and new-format drives (folders with a "media" subfolder and an ArchiveLogicDrive.xml). Both
 * kinds are registered in one shared archive object. That object and the selected channel type
 * live in static fields with static getters, so other code can reach the loaded archive without a
 * window reference. Each folder change runs Clear, then LoadOldArchive, then LoadNewArchive, then
 * refills the channel list and the common channels config; selecting a channel moves the viewer to
 * it. Export and backup open separate windows fed from the same archive, and a 30-second timer
 * manages archive file handles until the window closes and the application terminates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.GUI.Common.ClientConfig;
using Gardalor.GUI.LocalViews;
using Gardalor.GUI.Security.DigitalSignature;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using AviConverter = Localization.Strings.GUI.AviConverter;
using MainWindow_Strings = Localization.Strings.SelvoTra.MainWindow;
using SelvoTra;
using ArchivePlayer.Controls;
using ArchivePlayer.New_Archive;
using Gardalor.GenericArchiveParsing;
using Gardalor.GUI.Converter;
using BrirarelArchive = ArchiveManager2;
using BrirarelArchiveFileDirect = ArchiveStore;
using AppTerminator = ApplicationTerminator;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using McArchivePlayerInitParams = Gardalor.GUI.ArchiveIntervalsAndFramesReceiver;

namespace ArchivePlayer
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Injected services are kept for the life of the window and passed on to the viewer,
        /// export and backup windows.
        /// </summary>
        private readonly IFrameDecodingService _frameDecodingService;
        private readonly IArchiveIntervalsProvider _archiveIntervalsProvider;
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly AppTerminator _appTerminator;
        private readonly ICommonConfigReader _commonConfigReader;
        private readonly IChannelsConfigReader _channelsConfigReader;
        private readonly IMultiServerConfigReader _multiServerConfigReader;
        private readonly IDigitalSignatureService _digitalSignatureService;
        private readonly IUserInteractiveService _userInteractiveService;
        /// <summary>
        /// Set by LoadOldArchive when at least one old-format file header is accepted, read by
        /// LoadNewArchive as forceHasOldArchive, and reset by Clear.
        /// </summary>
        private bool _hasOldArchive;
        /// <summary>
        /// Static, so the archive loaded by this window is what GetArchiveReader returns to any
        /// caller. It is null until the first folder scan creates it, and Clear sets it back to
        /// null before each rescan.
        /// </summary>
        private static BrirarelArchive _archive;
        /// <summary>
        /// Earliest and latest times seen across both archive formats; null means no time has been
        /// found yet. Both are shown through ToLocalTime.
        /// </summary>
        private DateTime? _startTime;
        private DateTime? _finishTime;
        /// <summary>
        /// Written only by the channel-type combo box handler. It filters which channels
        /// FillArchiveChannels and FillCommonConfig show and which archive type FindAction queries.
        /// </summary>
        private static ArchiveChannelType _selectedArchiveChannelType;

        /// <summary>
        /// Returns the shared archive as an ArchiveReader, or null when no folders are loaded.
        /// </summary>
        public static ArchiveReader GetArchiveReader()
        {
            return _archive;
        }

        public static ArchiveChannelType GetArchiveType()
        {
            return _selectedArchiveChannelType;
        }

        /// <summary>
        /// Folder candidates for SelectDefaultFoldersButton_Click. Each is combined with every
        /// drive root: the old-format folder is the default archive folder plus "files", and the
        /// new-format folder is the default folder itself.
        /// </summary>
        private readonly string _oldArchiveFolder = Path.Combine(ArchivePathDefaults.GetDefaultArchiveFolder(), "files");
        private readonly string _newArchiveFolder = ArchivePathDefaults.GetDefaultArchiveFolder();
        /// <summary>
        /// Ticks every 30 seconds from the constructor until Window_Closed stops it.
        /// </summary>
        private readonly DispatcherTimer _closeFiesTimer = new DispatcherTimer();

        /// <summary>
        /// Takes its services from the caller, builds the channel-type list and viewer settings,
        /// hooks the folder selector and starts the handle timer. InitializeComponent must run
        /// before any named control is touched.
        /// </summary>
        public MainWindow(IFrameDecodingService frameDecodingService,
            IArchiveIntervalsProvider archiveIntervalsProvider,
            IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            AppTerminator appTerminator,
            ICommonConfigReader commonConfigReader,
            IChannelsConfigReader channelsConfigReader,
            IMultiServerConfigReader multiServerConfigReader,
            IUserInteractiveService userInteractiveService)
        {
            // Rejects null for the decoding, intervals, frames-receiver and three config-reader
            // arguments before anything is stored or any control is built.
            if (frameDecodingService == null)
                throw new ArgumentNullException("frameDecodingService");

            if (archiveIntervalsProvider == null)
                throw new ArgumentNullException("archiveIntervalsProvider");

            if (archiveFramesReceiverFabric == null)
                throw new ArgumentNullException("archiveFramesReceiverFabric");

            if (commonConfigReader == null)
                throw new ArgumentNullException("commonConfigReader");

            if (channelsConfigReader == null)
                throw new ArgumentNullException("channelsConfigReader");

            if (multiServerConfigReader == null)
                throw new ArgumentNullException("multiServerConfigReader");

            _channelsConfigReader = channelsConfigReader;
            _multiServerConfigReader = multiServerConfigReader;

            _frameDecodingService = frameDecodingService;
            _archiveIntervalsProvider = archiveIntervalsProvider;
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _appTerminator = appTerminator;

            _commonConfigReader = commonConfigReader;

            _userInteractiveService = userInteractiveService;

            InitializeComponent();

            // Every exception that reaches the UI dispatcher is logged and marked handled, so a
            // failure in a handler does not end the player.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

            // The item order matters: ArchiveChannelsTypeComboBox_SelectionChanged maps indexes 0
            // to 3 to Main, Reserve, Sd and Dubl, and any other index to Other.
            ArchiveChannelsTypeComboBox.Items.Clear();
            ArchiveChannelsTypeComboBox.Items.Add(MainWindow_Strings.ChannelsTypeMain);
            ArchiveChannelsTypeComboBox.Items.Add(MainWindow_Strings.ChannelsTypeReserved);
            ArchiveChannelsTypeComboBox.Items.Add(MainWindow_Strings.ChannelsTypeSdCards);
            ArchiveChannelsTypeComboBox.Items.Add(MainWindow_Strings.ChannelsTypeDuplicate);
            ArchiveChannelsTypeComboBox.Items.Add(MainWindow_Strings.ChannelsTypeOthers);
            ArchiveChannelsTypeComboBox.SelectedIndex = 0;

            // The viewer shows one independent channel, has no timeline, and offers save, print
            // and a context menu. The frames-receiver factory and the config readers reach it
            // through the init params.
            ArchiveViewerSettings viewerSettings = new ArchiveViewerSettings(new McArchivePlayerInitParams(archiveFramesReceiverFabric, _channelsConfigReader, _multiServerConfigReader, null))
            {
                DisplayMode = ChannelDisplayModes.OneIndependent,
                NeedShowTimeline = false,
                IsSaveBtnVisible = true,
                IsPrintBtnVisible = true,
                UseContextMenu = true
            };

            ArcViewer.ApplySettings(viewerSettings);

            // The folder selector reports the new folder count, which drives a full clear and
            // reload in FoldersSelectionChanged.
            folderSelector.OnStatusChanged = FoldersSelectionChanged;

            _closeFiesTimer.Tick += closeFiesTimer_Tick;
            _closeFiesTimer.Interval = new TimeSpan(0, 0, 30);
            _closeFiesTimer.Start();

            // The signature service is built here with its own config provider and interaction
            // service, and is used only when the export dialog is created.
            _digitalSignatureService = new DigitalSignatureService(new DummyClientConfigProvider(), new UserInteractiveService());
        }

        /// <summary>
        /// Periodic upkeep of the shared archive's file handles. Any exception is logged and
        /// swallowed so the timer keeps firing.
        /// </summary>
        void closeFiesTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The archive may be null between Clear and the next load, so the call is skipped
                // then.
                if (_archive != null)
                    _archive.ManageArchiveFileHandles(false);
            }
            catch (Exception exc)
            {
                Log.HandleException(exc);
            }
        }

        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.HandleException(e.Exception);
            // Setting Handled stops WPF from shutting the application down after the exception is
            // logged.
            e.Handled = true;
        }

        private void ArchiveChannelsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FindAction();
        }

        /// <summary>
        /// Resets every display field and the loaded state. Because _archive becomes null, the next
        /// load builds a fresh archive object instead of adding to the previous one.
        /// </summary>
        private void Clear()
        {
            ArchiveChannelsComboBox.Items.Clear();
            FromTimeFileTextBox.Text = "";
            ToTimeFileTextBox.Text = "";
            FromTimeTextBox.Text = "";
            ToTimeTextBox.Text = "";
            ArcViewer.ClearViewer();
            _startTime = null;
            _finishTime = null;
            // This also clears the value that the static GetArchiveReader returns to other
            // callers.
            _archive = null;
            _hasOldArchive = false;
        }

        /// <summary>
        /// Full reload after the folder selection changes: clear, load both formats, show the file
        /// time range, then always refill the channel lists.
        /// </summary>
        private void FoldersSelectionChanged(int foldersCount)
        {
            try
            {
                Clear();
                // With no folders, the method returns, but the finally block still runs. It
                // empties the channel list and strips the secure channels from the common config.
                if (foldersCount < 1)
                    return;

                // LoadArchive fills _startTime, _finishTime and _archive as side effects; the
                // lines below only read them.
                LoadArchive();

                // Example: a start time whose local value is 14:05:09.250 on the 3rd of the month
                // is shown as "03.MM.yyyy 14:05:09.250" with the month and year filled in.
                if (_startTime != null)
                    FromTimeFileTextBox.Text = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", _startTime.Value.ToLocalTime());

                if (_finishTime != null)
                    ToTimeFileTextBox.Text = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", _finishTime.Value.ToLocalTime());

                // InitializeArchiveCommon runs only after both formats have subscribed their
                // channels.
                if (_archive != null)
                    _archive.ArchiveInfoHolder.InitializeArchiveCommon();
            }
            catch (Exception ex)
            {
                Log.HandleException(ex);
            }
            finally
            {
                // The finally block runs even when loading threw, so the lists show whatever was
                // registered before the failure.
                FillArchiveChannels();
                FillCommonConfig();
            }
        }

        /// <summary>
        /// The order is required. LoadOldArchive may create _archive and sets _hasOldArchive, and
        /// LoadNewArchive reuses that instance and passes the flag on.
        /// </summary>
        private void LoadArchive()
        {
            LoadOldArchive();
            LoadNewArchive();
        }

        /// <summary>
        /// Builds one drive description per selected folder that holds a "media" subfolder. It then
        /// initializes the new-format archive read-only over those drives, subscribes each source
        /// found, and widens the overall time range.
        /// </summary>
        private void LoadNewArchive()
        {
            List<string> archPathsList = new List<string>();

            // составление списка папок с архивом (тестирование - есть ли хотя бы 1 папка media)
            foreach (string pathArch in folderSelector.Folders)
            {
                // A folder without a "media" subfolder is not treated as a new-format archive and
                // gets no drive entry.
                if (Directory.Exists(Path.Combine(pathArch, "media")))
                {
                    archPathsList.Add(pathArch);
                }
            }

            List<ArchiveDriveSettings> archiveDrives = new List<ArchiveDriveSettings>();
            // Формирование ArchiveDriveSettings для всех drives
            if (archPathsList.Count > 0)
            {
                foreach (string archPath in archPathsList)
                {
                    // Declared outside the try so the catch can name the config path in its log
                    // message.
                    string pathConfig = string.Empty;
                    try
                    {
                        pathConfig = Path.Combine(archPath, "ArchiveLogicDrive.xml");
                        // A missing or unreadable ArchiveLogicDrive.xml is logged in the catch,
                        // and only this folder is skipped.
                        ArchiveLogicDriveConfig archLogicDriveConf = ArchiveLogicDriveConfig.Deserialize(pathConfig, pathConfig);
                        // Path drops the first three characters of the folder, which is the root
                        // of a drive-letter path; for example "D:\Archive" gives DriveName "D:\"
                        // and Path "Archive".
                        ArchiveDriveSettings ads = new ArchiveDriveSettings
                                                       {
                                                           DriveId = archLogicDriveConf.ArchiveLogicDriveId,
                                                           DriveName = Path.GetPathRoot(pathConfig),
                                                           Path = archPath.Substring(3),
                                                           DriveStatus = ArchiveDriveStatus.Alive,
                                                           DriveType = DriveType.Fixed,
                                                           EmergencyDrive = false,
                                                           EnableDatabaseOnDrive = false,
                                                           EnableArchiveOnDrive = true,
                                                           MaxArchiveSize = 0,
                                                           MinFreeSpace = 0
                                                       };
                        archiveDrives.Add(ads);
                    }
                    catch (Exception ex)
                    {
                        Log.HandleException(ex, string.Format("Неудачная попытка чтения конфигурации {0}", pathConfig));
                    }
                }
            }

            // Creates _archive if the old-format scan did not. Each call returns a new
            // ArchiveConfig, which both the resolver and InitializeNewArchive use.
            ArchiveConfig conf = InitializeLocalArchive();

            var maxHoleResolver = new ArchivePlayerMaxHoleResolver(conf);

            // This runs even when archiveDrives is empty, so the archive is always initialized
            // once _archive exists; readonlyMode keeps the player from writing.
            _archive.InitializeNewArchive(conf, archiveDrives, maxHoleResolver, 16777216L, readonlyMode: true, forceHasOldArchive: _hasOldArchive);

            // Every file info's source is subscribed under its archive type mapped to a channel
            // type. Its name comes from GetChannelNameNewArchvie, which falls back to the GUID
            // text.
            foreach (ArchiveFileInfo afi in _archive.GetArchiveFileInfoHolder().GetArchiveFileInfos())
            {
                Guid srcId = afi.SrcId;

                string channelName = GetChannelNameNewArchvie(srcId);

                _archive.ArchiveInfoHolder.SubscribeToChannel(srcId, channelName, ConvertArchiveTypeToArchiveChannelType(afi.ArchiveType));
            }

            DateTime? minDate = _archive.GetArchiveFileInfoHolder().GetMinDateTime();
            // && binds tighter than ||. With no start time yet, any minDate is taken, even
            // DateTime.MinValue; otherwise it replaces the start only when it is earlier and not
            // MinValue. Example: a start at 10:00 and a minDate at 09:00 gives 09:00.
            if (minDate.HasValue && (_startTime == null || _startTime > minDate.Value && minDate != DateTime.MinValue))
                _startTime = minDate.Value;

            DateTime? maxDate = _archive.GetArchiveFileInfoHolder().GetMaxDateTime();
            // Mirror of the start rule. With no finish time any maxDate is taken; otherwise it is
            // taken only when it is later and not DateTime.MaxValue.
            if (maxDate.HasValue && (_finishTime == null || _finishTime < maxDate.Value && maxDate != DateTime.MaxValue))
                _finishTime = maxDate.Value;
        }

        /// <summary>
        /// Maps the new-format archive type to the channel type used by the UI filter; any type not
        /// listed becomes Other.
        /// </summary>
        public static ArchiveChannelType ConvertArchiveTypeToArchiveChannelType(ArchiveTypes archiveType)
        {
            if (archiveType == ArchiveTypes.MainArchive)
                return ArchiveChannelType.Main;

            if (archiveType == ArchiveTypes.Reserve)
                return ArchiveChannelType.Reserve;

            if (archiveType == ArchiveTypes.DeviceArchive)
                return ArchiveChannelType.Sd;

            if (archiveType == ArchiveTypes.Duplicate)
                return ArchiveChannelType.Dubl;

            return ArchiveChannelType.Other;
        }

        /// <summary>
        /// Reverse mapping used by FindAction to query the new-format archive. It is not a full
        /// inverse of the method above.
        /// </summary>
        public static ArchiveTypes ConvertArchiveChannelTypeToArchiveType(ArchiveChannelType archiveType)
        {
            if (archiveType == ArchiveChannelType.Main)
                return ArchiveTypes.MainArchive;

            if (archiveType == ArchiveChannelType.Reserve)
                return ArchiveTypes.Reserve;

            if (archiveType == ArchiveChannelType.Sd)
                return ArchiveTypes.DeviceArchive;

            if (archiveType == ArchiveChannelType.Dubl)
                return ArchiveTypes.Duplicate;

            // Other, and any unlisted value, maps to MainArchive.
            return ArchiveTypes.MainArchive;
        }

        /// <summary>
        /// Creates the shared archive on first use only and returns a fresh config every time. Both
        /// loaders call it, so whichever runs first creates the instance.
        /// </summary>
        private ArchiveConfig InitializeLocalArchive()
        {
            // The config has an empty string and a new random GUID on every call.
            ArchiveConfig conf = new ArchiveConfig("", Guid.NewGuid());

            if (_archive == null)
            {
                _archive = new BrirarelArchive(conf, false, AppDataLocator.GetAppDataPath(), _frameDecodingService, _commonConfigReader);
                // Right after construction, the main ring's file handles are managed with false,
                // the same flag the periodic timer passes.
                _archive.ManageArchiveFileHandles(BrirarelArchive.MainArchiveRingId, false);
            }
            return conf;
        }

        /// <summary>
        /// Scans every selected folder for old-format archive files and registers their channels,
        /// date caches, logic drives and files in the shared archive. Folder, file and channel
        /// steps each have their own try, so one bad item is logged and the rest still load.
        /// </summary>
        private void LoadOldArchive()
        {
            Guid archId;
            long? firstFilePositiion;
            ArchiveFileHeader archFileHeader;


            foreach (string pathArch in folderSelector.Folders)
            {
                try
                {
                    // Only files directly in the folder are examined; subfolders are not searched.
                    string[] filesPath = Directory.GetFiles(pathArch);

                    foreach (string filePath in filesPath)
                    {
                        try
                        {
                            // Old-format archive files have no extension, so any file with one is
                            // skipped.
                            if (!string.IsNullOrEmpty(Path.GetExtension(filePath)))
                                continue;

                            // A header is accepted only if it reads and has a non-empty archive
                            // id, a first file position and a header object.
                            if (BrirarelArchiveFileDirect.TryReadHeader(filePath, out archId, out firstFilePositiion, out archFileHeader)
                                    && archId != Guid.Empty && firstFilePositiion != null && archFileHeader != null)
                            {
                                // A header without a minimum time carries no usable range, and the
                                // file is skipped before any registration.
                                if (!archFileHeader.MinDateTime.HasValue)
                                    continue;

                                // Widens the overall range: the earliest minimum and the latest
                                // maximum across all accepted files.
                                if (_startTime == null || _startTime > archFileHeader.MinDateTime)
                                    _startTime = archFileHeader.MinDateTime;

                                if (_finishTime == null || _finishTime < archFileHeader.MaxDateTime)
                                    _finishTime = archFileHeader.MaxDateTime;

                                // The archive is created on the first accepted file, so folders
                                // with only new-format data leave it null until LoadNewArchive.
                                if (_archive == null)
                                    InitializeLocalArchive();

                                _hasOldArchive = true;

                                foreach (Guid id in archFileHeader.ChannelsGuids)
                                {
                                    try
                                    {
                                        ArchiveFileHeaderItem fhi = archFileHeader.GetHeaderItem_THREAD_UNSAFE(id);
                                        if (fhi == null)
                                            continue;

                                        // An item with an empty source id takes the key it was
                                        // listed under. This changes the header item itself, and
                                        // later calls see the new id.
                                        if (fhi.SrcId == Guid.Empty)
                                            fhi.SrcId = id;

                                        // A channel without a name in the header is listed under
                                        // the localized unknown-channel name.
                                        _archive.ArchiveInfoHolder.SubscribeToChannel(fhi.SrcId,
                                                                                      string.IsNullOrEmpty(fhi.ChName) ?
                                                                                      MainWindow_Strings.UnknownChannelName :
                                                                                      fhi.ChName,
                                                                                      fhi.ArchiveChannelType);

                                        // The last Image frame time is cached under
                                        // FrameTypes.Video, and sound is cached under Sound below.
                                        DateTime? frameTime = archFileHeader.GetLastFrameDateTime(fhi.SrcId, FrameTypes.Image);
                                        if (frameTime != null)
                                            _archive.ArchiveInfoHolder.SetDateCache(fhi.SrcId, frameTime.Value, archId, FrameTypes.Video);

                                        frameTime = archFileHeader.GetLastFrameDateTime(fhi.SrcId, FrameTypes.Sound);
                                        if (frameTime != null)
                                            _archive.ArchiveInfoHolder.SetDateCache(fhi.SrcId, frameTime.Value, archId, FrameTypes.Sound);
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.HandleException(exc);
                                    }
                                }

                                // Each logic drive is subscribed once, however many of its files
                                // are found.
                                if (!_archive.ArchiveInfoHolder.ContainsArchiveDrive(archFileHeader.LogicDriveId))
                                {
                                    // The drive config sits two directory levels above the file;
                                    // for example "D:\Arch\files\abc" gives
                                    // "D:\Arch\ArchiveLogicDrive.xml". A failure here falls to the
                                    // per-file catch and skips the rest of this file.
                                    string pathConfig = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(filePath)), "ArchiveLogicDrive.xml");
                                    ArchiveLogicDriveConfig archLogicDriveConf = ArchiveLogicDriveConfig.Deserialize(pathConfig, pathConfig);
                                    // Old-format drives are always placed on the main archive
                                    // ring, whatever the config says.
                                    archLogicDriveConf.RingId = BrirarelArchive.MainArchiveRingId;
                                    _archive.SubscribeArchiveLogicDrive(archLogicDriveConf, pathToFilesOnAllDrivesForJournalWrite: 0, totalFilesSpacesForJournalWrite: 0, useReserveArchiveDrives: false,
                                                                        writeToJournal: true, needPerformHolesChecking: false);
                                }

                                // Each archive id is registered once, so a duplicate copy of the
                                // same archive file in another folder adds no second file entry.
                                if (!_archive.ArchiveInfoHolder.ContainsArchiveFileInfo(BrirarelArchive.MainArchiveRingId, archId))
                                {
                                    // Opens a store over this exact file so its current media file
                                    // can be registered as the first pre-archive file of its logic
                                    // drive.
                                    BrirarelArchiveFileDirect logicDriveForInitializePreArchive = new BrirarelArchiveFileDirect(archId, Path.GetFileName(filePath),
                                        Path.GetDirectoryName(filePath), 1073741824L, false);
                                    _archive.InitializeFirstPreArchiveFile(Path.GetFileName(filePath),
                                        logicDriveForInitializePreArchive.GetCurMediaFile(),
                                        BrirarelArchive.MainArchiveRingId,
                                        archFileHeader.LogicDriveId);

                                    // Attaches the header already read above to the registered
                                    // file info, which FindAction and GetTimeAndChannelName later
                                    // read.
                                    _archive.ArchiveInfoHolder.GetArchiveFileInfo(logicDriveForInitializePreArchive.GetCurMediaFile()).Header = archFileHeader;
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.HandleException(exc);
                        }
                    }
                }
                catch (Exception exp)
                {
                    Log.HandleException(exp);
                }
            }
        }

        /// <summary>
        /// Rebuilds the channel combo box from the archive's channels of the selected type. Each
        /// entry is a TextBlock whose Tag holds the channel GUID, which FindAction and the export
        /// code cast back.
        /// </summary>
        private void FillArchiveChannels()
        {
            ArchiveChannelsComboBox.Items.Clear();

            if (_archive != null)
            {
                List<Guid> channelsGuids = _archive.ArchiveInfoHolder.GetChannels(_selectedArchiveChannelType);
                if (channelsGuids != null)
                {
                    foreach (var guid in channelsGuids)
                    {
                        try
                        {
                            // A failure getting one channel's name is logged and drops only that
                            // entry.
                            TextBlock tb = new TextBlock {Text = _archive.ArchiveInfoHolder.GetChannelName(guid), Tag = guid};
                            ArchiveChannelsComboBox.Items.Add(tb);
                        }
                        catch (Exception exc)
                        {
                            Log.HandleException(exc);
                        }
                    }
                }
                // Selecting the first entry raises the combo box's SelectionChanged event.
                if (ArchiveChannelsComboBox.Items.Count > 0)
                    ArchiveChannelsComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Replaces the secure channels in the ChannelsConfig of the common config with one entry
        /// for each archive channel of the selected type, all under the root object.
        /// </summary>
        private void FillCommonConfig()
        {
            ChannelsConfig channelsConfig = _commonConfigReader.GetCommonConfig().ChannelsConfig;

            //Убираем из конфига все секуретные каналы.

            List<Guid> guids = channelsConfig.SecChannels.Select(channel => channel.Id).ToList();

            // The secure channels are removed before the null check, so with no archive loaded the
            // config is left with no secure channels.
            channelsConfig.RemoveSecChannels(guids);

            if (_archive == null)
                return;

            List<Guid> channelList = _archive.ArchiveInfoHolder.GetChannels(_selectedArchiveChannelType);

            foreach (var channelGuid in channelList)
            {
                string channelName;

                DateTime frameTime;

                // Only the name is used here; the time output is not used.
                GetTimeAndChannelName(channelGuid, out frameTime, out channelName);

                var secChanel = new SecChannel
                {
                    Id = channelGuid,
                    Name = channelName,
                    IsSoundOn = true,
                    DevTypeId = Guid.Empty,
                    MainStreamRotationMode = RotationModes.None,
                };

                channelsConfig.AddChannel(channelsConfig.RootSecObject, secChanel);
            }
        }

        private void ClearArchiveWindow()
        {
            ArcViewer.ClearViewer();
        }

        /// <summary>
        /// Shows the selected channel. The From and To boxes get the earliest and latest video
        /// times across both formats. The viewer then jumps to the first independent frame of an
        /// old-format file, or else gets a one-channel config and starts at the current UTC time.
        /// </summary>
        private void FindAction()
        {
            // With no archive or no channels, the viewer is cleared and nothing else is changed.
            if (_archive == null || ArchiveChannelsComboBox.Items.Count < 1)
            {
                ClearArchiveWindow();
                return;
            }

            // This reads the entry at SelectedIndex; its Tag is the channel GUID set by
            // FillArchiveChannels.
            FrameworkElement fe = ArchiveChannelsComboBox.Items[ArchiveChannelsComboBox.SelectedIndex] as FrameworkElement;

            if (fe != null)
            {
                Guid id = (Guid)fe.Tag;

                ArchiveTypes archType = ConvertArchiveChannelTypeToArchiveType(_selectedArchiveChannelType);

                // The earliest old-format video time for the channel, merged below with the
                // new-format minimum for the mapped archive type.
                DateTime? srchTime = _archive.ArchiveInfoHolder.FindMinDate(BrirarelArchive.MainArchiveRingId, id, FrameTypes.Video);

                DateTime? selChannelTime = _archive.GetArchiveFileInfoHolder().GetMinDateTime(id, archType, Gardalor.NewArchive.MediaTypes.Video);

                // The earlier of the two values wins. Example: an old-format time of 10:00 and a
                // new-format time of 09:30 give 09:30, and a null old-format time takes the
                // new-format time.
                if (selChannelTime != null && (srchTime == null || srchTime > selChannelTime))
                    srchTime = selChannelTime;

                if (srchTime != null)
                    FromTimeTextBox.Text = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", srchTime.Value.ToLocalTime());

                DateTime? srchTime2 = _archive.ArchiveInfoHolder.GetLastFrameTime(id, FrameTypes.Video);

                DateTime? selChannelTime2 = _archive.GetArchiveFileInfoHolder().GetMaxDateTime(id, archType, Gardalor.NewArchive.MediaTypes.Video);

                // The later of the two last-frame times wins, mirroring the minimum merge.
                if (selChannelTime2 != null && (srchTime2 == null || srchTime2 < selChannelTime2))
                    srchTime2 = selChannelTime2;

                if (srchTime2 != null)
                    ToTimeTextBox.Text = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff}", srchTime2.Value.ToLocalTime());

                // Looks up the old-format file holding the start time, or
                // ArchiveDateTimes.MinDateTime when no start is known. The result is cast to the
                // file-store type the header checks below need.
                BrirarelArchiveFileDirect afd =
                    (BrirarelArchiveFileDirect)_archive.ArchiveInfoHolder.FindArchiveFile(BrirarelArchive.MainArchiveRingId, id, srchTime != null ? srchTime.Value : ArchiveDateTimes.MinDateTime, true, FrameTypes.Video);

                string channelName = string.Empty;

                // The early jump needs every link: a file, a header listing the channel, a header
                // item, a first independent frame position and its time.
                if (afd != null && afd.Header != null && afd.Header.ChannelsGuids.Contains(id))
                {
                    ArchiveFileHeaderItem fhi = afd.Header.GetHeaderItem_THREAD_UNSAFE(id);
                    if (fhi != null && fhi.FirstIndependentFramePosition != null)
                    {
                        if (fhi.FirstIndependentFrameDateTime != null)
                        {
                            if (!string.IsNullOrEmpty(fhi.ChName))
                                channelName = fhi.ChName;

                            if (HasNewArchive(id) || channelName == string.Empty)
                                channelName = GetChannelNameNewArchvie(id);

                            // The viewer is moved to the first independent frame of that file, and
                            // the fallback block below is not reached.
                            ArcViewer.GoToChannel(id, fhi.FirstIndependentFrameDateTime.Value);
                            return;
                        }
                    }
                }
                {
                    // This bare block runs whenever the early return did not happen, including for
                    // channels found only in the new-format archive.
                    if (HasNewArchive(id) || channelName == string.Empty)
                        channelName = GetChannelNameNewArchvie(id);

                    // The fallback builds a single-channel root, channels config and common config
                    // so the viewer can resolve this channel by itself.
                    SecChannel secChanel = new SecChannel {Id = id, Name = channelName};

                    SecObject root = new SecObject();
                    McArchivePlayerArchiveViewerInitParams initParams = new McArchivePlayerArchiveViewerInitParams(root);
                    initParams.SetSecChannel(secChanel);

                    ChannelsConfig channelsConfig = new ChannelsConfig(root);
                    channelsConfig.AddChannel(root, secChanel);
                    ArcViewer.Initialize(initParams);
                    var commonConfig = new CommonConfig("");
                    commonConfig.SetChannelsConfig(channelsConfig);
                    initParams.ChannelsConfigReader = new ChannelsConfigReader(new CommonConfigHolder(commonConfig));

                    // Without a known first frame, the viewer starts at the current UTC time.
                    ArcViewer.GoToChannel(id, DateTime.UtcNow);
                }
            }
        }

        /// <summary>
        /// Shutdown: the timer is stopped first so no tick touches the archive while it closes,
        /// then pre-archive files are awaited with 2000 and the viewer is disposed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                _closeFiesTimer.Stop();

                if (_archive != null)
                    _archive.WaitClosingPrearchiveFiles(2000);

                ArcViewer.Dispose();
            }
            catch (Exception exc)
            {
                Log.HandleException(exc);
            }
            // This is outside the try, so the application is terminated with code 0 even if the
            // cleanup above failed.
            _appTerminator.Terminate(0, "Archive player closed");
        }

        /// <summary>
        /// Экспорт фрагмента
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportToAviBtn_Click(object sender, RoutedEventArgs e)
        {
            // IsCorrect shows its own message when folders or channels are missing.
            if (!IsCorrect())
                return;

            // Opens a non-modal export dialog for every channel in the current list, with the
            // selected channel preselected.
            if (_archive != null && ArchiveChannelsComboBox.Items.Count >= 1)
            {
                SecObject root = new SecObject();
                List<Guid> guids = new List<Guid>();
                // It is overwritten by each GetTimeAndChannelName call, so it ends up as the
                // viewer's last video frame time.
                DateTime time = DateTime.UtcNow;

                // Формирование списка общих каналов для всех открытых архивов для отображения в интерфейсе
                foreach (var item in ArchiveChannelsComboBox.Items)
                {
                    FrameworkElement fe = item as FrameworkElement;
                    if (fe != null)
                    {
                        Guid perGuid = (Guid)fe.Tag;
                        string channelName;

                        // Every listed channel gets a name in the same way as elsewhere: from the
                        // old-format header, or from new-format names or the GUID text.
                        GetTimeAndChannelName(perGuid, out time, out channelName);
                        guids.Add(perGuid);
                        root.channels.Add(new SecChannel { Id = perGuid, Name = channelName, IsSoundOn = true, DevTypeId = Guid.Empty, MainStreamRotationMode = RotationModes.None });
                    }
                }
                ISecObjectDescription secObj = root;

                // With no TextBlock entries, no dialog is shown.
                if (guids.Count == 0)
                    return;

                ArchiveExport aviExport = new ArchiveExport(_archiveIntervalsProvider, _channelsConfigReader, _multiServerConfigReader, _digitalSignatureService, _userInteractiveService);

                // The viewer init params use only the first channel's name.
                SecChannel secChanel = new SecChannel { Name = root.channels[0].Name };

                McArchivePlayerArchiveViewerInitParams initParams = new McArchivePlayerArchiveViewerInitParams(secObj);
                VideoViewerInitParamsDependencyInjector.Instance.InjectDependencies(initParams);
                initParams.SetSecChannel(secChanel);

                List<Guid> defaultSelectedId = new List<Guid>();

                if (_archive != null && ArchiveChannelsComboBox.Items.Count > 0)
                {
                    FrameworkElement fe = ArchiveChannelsComboBox.SelectedItem as FrameworkElement;

                    if (fe != null)
                    {
                        Guid guid = (Guid)fe.Tag;
                        defaultSelectedId.Add(guid);
                    }
                }

                
                GridArchiveExportParams param = new GridArchiveExportParams(defaultSelectedId, guids, new Dictionary<Guid, bool>());
                // The export range starts one minute before and ends one minute after the
                // reference time; for example 12:00:00 gives 11:59:00 to 12:01:00.
                aviExport.Initialize(_archiveFramesReceiverFabric, secObj, param, time.AddMinutes(-1), time.AddMinutes(1), initParams, null, false);

                McStyledWindow window = new McStyledWindow
                {
                    Content = aviExport,
                    Owner = this.FindAncestor<Window>(),
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Title = AviConverter.WindowTitle

                };
                // Show returns at once, so the export dialog runs alongside the main window.
                window.Show();
            }
            else
            {
                // Reached when no archive is loaded or the channel list is empty after IsCorrect
                // passed.
                _userInteractiveService.ShowInfo(MainWindow_Strings.ConvertationProcessError);
            }
        }

        /// <summary>
        /// Returns the viewer's last video frame time and a display name for the channel. Requires
        /// _archive to be non-null.
        /// </summary>
        private void GetTimeAndChannelName(Guid srcId, out DateTime time, out string channelName)
        {
            time = ArcViewer.LastVideoComingFrameTime;

            BrirarelArchiveFileDirect afd =
                (BrirarelArchiveFileDirect)_archive.ArchiveInfoHolder.FindArchiveFile(BrirarelArchive.MainArchiveRingId, srcId, time, true, FrameTypes.Video);

            channelName = string.Empty;

            // The header name is used only if the file holding that time lists the channel and the
            // channel has both an earliest and a last video time.
            if (afd != null && afd.Header != null && afd.Header.ChannelsGuids.Contains(srcId) &&
                afd.Header.GetHeaderItem_THREAD_UNSAFE(srcId) != null)
            {
                if (_archive.ArchiveInfoHolder.FindMinDate(BrirarelArchive.MainArchiveRingId, srcId, FrameTypes.Video).HasValue)
                {
                    if (_archive.ArchiveInfoHolder.GetLastFrameTime(srcId, FrameTypes.Video).HasValue)
                        channelName = afd.Header.GetHeaderItem_THREAD_UNSAFE(srcId).ChName;
                }
            }

            // A new-format name overrides the header name. If there is none and the name is still
            // empty, the GUID in "N" format (32 hex digits, no dashes) is used.
            if (HasNewArchive(srcId) || channelName == string.Empty)
                channelName = GetChannelNameNewArchvie(srcId);
        }

        /// <summary>
        /// Maps the channel-type combo box index to the static filter, in the order the constructor
        /// added the items, and refills both lists when an archive is loaded.
        /// </summary>
        private void ArchiveChannelsTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a ComboBox sender updates the filter; any other sender is ignored.
            if (!(sender is ComboBox))
                return;

            if (sender is ComboBox && ((ComboBox)sender).SelectedIndex == 0)
                _selectedArchiveChannelType = ArchiveChannelType.Main;

            else if (sender is ComboBox && ((ComboBox)sender).SelectedIndex == 1)
                _selectedArchiveChannelType = ArchiveChannelType.Reserve;

            else if (sender is ComboBox && ((ComboBox)sender).SelectedIndex == 2)
                _selectedArchiveChannelType = ArchiveChannelType.Sd;

            else if (sender is ComboBox && ((ComboBox)sender).SelectedIndex == 3)
                _selectedArchiveChannelType = ArchiveChannelType.Dubl;

            else
                _selectedArchiveChannelType = ArchiveChannelType.Other;

            if (_archive != null)
            {
                FillArchiveChannels();
                FillCommonConfig();
            }
        }

        /// <summary>
        /// Opens the backup window modally over the whole loaded archive.
        /// </summary>
        private void BackupBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsCorrect())
                return;

            BackupWindow window = new BackupWindow(_frameDecodingService, _archiveFramesReceiverFabric, _commonConfigReader,
                                                    _channelsConfigReader, _multiServerConfigReader, _userInteractiveService);

            // All channels are passed, whatever the selected type. A missing start or finish time
            // becomes the ArchiveDateTimes bounds, so the range covers everything.
            window.Initialize(_archive, _archive.ArchiveInfoHolder.GetChannels(), _startTime == null ? ArchiveDateTimes.MinDateTime : _startTime.Value,
                              _finishTime == null ? ArchiveDateTimes.MaxDateTime : _finishTime.Value);

            window.ShowDialog();
        }


        /// <summary>
        /// True when the new-format archive has a name for the source. Requires _archive to be
        /// non-null.
        /// </summary>
        private bool HasNewArchive(Guid srcId)
        {
            return _archive.GetChannelNamesNewArchvie().ContainsKey(srcId);
        }

        private string GetChannelNameNewArchvie(Guid srcId)
        {
            string channelName;
            // A source with no new-format name is labelled with its GUID in "N" format.
            if (!_archive.GetChannelNamesNewArchvie().TryGetValue(srcId, out channelName))
                channelName = srcId.ToString("N");

            return channelName;
        }

        /// <summary>
        /// Shared guard for export and backup. It needs at least one selected folder and a loaded
        /// archive with at least one channel of any type, and shows a message for the first check
        /// that fails.
        /// </summary>
        private bool IsCorrect()
        {
            List<string> defaultArchDirs = folderSelector.Folders;
            if (defaultArchDirs == null || defaultArchDirs.Count < 1)
            {
                _userInteractiveService.ShowInfo(MainWindow_Strings.NoSelectedDirsError);
                return false;
            }
            if (_archive == null || _archive.ArchiveInfoHolder.GetChannels() == null || _archive.ArchiveInfoHolder.GetChannels().Count < 1)
            {
                _userInteractiveService.ShowInfo(MainWindow_Strings.EmptyDirsError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the default old- and new-format archive folders on every drive that passes the
        /// availability check, and replaces the selection only if at least one folder exists.
        /// </summary>
        private void SelectDefaultFoldersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> folders = new List<string>();

                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    try
                    {
                        // Drives for which the check returns false, called with 60000, are
                        // skipped; an exception on one drive is logged and the rest are still
                        // checked.
                        if (DriveInfoProvider.IsAvalibleGetStatisticDynamic(driveInfo, 60000))
                        {
                            string oldArchiveFolder = Path.Combine(driveInfo.RootDirectory.Name, _oldArchiveFolder);
                            if (Directory.Exists(oldArchiveFolder))
                                folders.Add(oldArchiveFolder);

                            string newArchiveFolder = Path.Combine(driveInfo.RootDirectory.Name, _newArchiveFolder);
                            if (Directory.Exists(newArchiveFolder))
                                folders.Add(newArchiveFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.HandleException(ex);
                    }
                }

                // If no default folder is found, the user's current selection is kept.
                if (folders.Count > 0)
                    folderSelector.Folders = folders;
            }
            catch (Exception ex)
            {
                Log.HandleException(ex);
            }
        }

        private void UpdateFoldersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reruns the full clear and reload over the current folders, picking up files
                // added since the last scan.
                FoldersSelectionChanged(folderSelector.Folders.Count);
            }
            catch (Exception ex)
            {
                Log.HandleException(ex);
            }
        }
    }
}
