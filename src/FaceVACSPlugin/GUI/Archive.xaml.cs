/*
 * Shows a paged list of archived face-detection events for the recognition channels, with a filter
 * panel, an export button and optional links to a frame viewer and a details panel. Applying a
 * filter, changing the page size, paging, refreshing and finishing an export all end in Update,
 * which refreshes the filter panel and calls ReloadArchive. ReloadArchive turns currFilter into
 * query options and asks the archive reader for one page plus one extra event. It then loads the
 * nearest video frame for each event and any portraits not yet cached, and posts the building of
 * list rows to the dispatcher. Paging state is shared through pageOffset and lastDTpage0, and
 * currFilter holds the filter most recently applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Gui;
using Gardalor.RealTimeFrameProviding;
using FaceVACSPlugin.Database;
using FaceVACSPlugin.Log;

namespace FaceVACSPlugin.GUI
{
    public partial class Archive : UserControl, IUpdateable
    {
        /// <summary>
        /// Filter used by every query. The filter panel edits a deep copy, and only
        /// ApplyFilterHandler replaces this one, also saving it to the plugin config.
        /// </summary>
        private DBFilterARC currFilter;
        /// <summary>
        /// Number of events the query skips. It moves by RecordsPerPage per page and goes back to 0
        /// when the filter or the page size changes.
        /// </summary>
        private int pageOffset;
        /// <summary>
        /// UTC upper time bound for queries without a time filter. It is set to now on page 0 and
        /// on refresh, so later pages keep the same bound while new events arrive.
        /// </summary>
        private DateTime lastDTpage0;
        /// <summary>
        /// Optional panels set by the hosting control. Every use below checks them for null, so the
        /// list also works without them.
        /// </summary>
        private FrameViewer frameViewer;
        private MetaInfoControlRT metaInfoControl;

        public FrameViewer FrameViewer
        {
            get { return frameViewer; }
            set { frameViewer = value; }
        }

        public MetaInfoControlRT MetaInfoControl
        {
            get { return metaInfoControl; }
            set { metaInfoControl = value; }
        }

        /// <summary>
        /// Maps channel id to display name and is filled once in the constructor. Rows look up
        /// their names here, and reloads query all its keys when the filter names no channel.
        /// </summary>
        private Dictionary<Guid, string> channelsMap = new Dictionary<Guid, string>();
        private ObservableCollection<ListViewRecordRT> lvEvents = new ObservableCollection<ListViewRecordRT>();
        /// <summary>
        /// Device DPI, defaulting to 96, so the ToPixels methods return their input unchanged when
        /// no presentation source was found.
        /// </summary>
        private double dpiX = 96;
        private double dpiY = 96;
        private readonly ExportViewModel _exportVm = new ExportViewModel();

        public Archive()
        {
            try
            {
                InitializeComponent();

                currFilter = PluginConfig.Config.ArchiveConfig.Filter;
                filterStatusIcon.IsActive = !currFilter.IsEmpty;

                // A stored page size of 0 means none was saved yet, so the selector's default is
                // saved. Otherwise the saved size is pushed into the selector.
                if (PluginConfig.Config.ArchiveConfig.RecordsPerPage == 0)
                    PluginConfig.Config.ArchiveConfig.RecordsPerPage = pageSelector.RecordsPerPage;
                else
                    pageSelector.RecordsPerPage = PluginConfig.Config.ArchiveConfig.RecordsPerPage;

                // Only channels reported for the recognition type's GUID are listed. A duplicate
                // id makes Dictionary.Add throw; the catch below logs it and the remaining setup
                // steps are skipped.
                Guid recognitionId = typeof(FaceVACSRecognition).GUID;
                foreach (RawChannelInfo channel in Common.HostToolSet.ArchiveEventsReader.GetChannels(recognitionId))
                {
                    channelsMap.Add(channel.Id, channel.Name);
                    filtersControl.Channels.Add(new ChannelItem(channel.Id, channel.Name));
                }

                lvRecords.ItemsSource = lvEvents;

                // The panel works on a deep copy, so edits that are not applied never change
                // currFilter.
                filtersControl.DataContext = Common.GetObjectDeepCopy(currFilter);
                filtersControl.ApplyHandler += ApplyFilterHandler;

                // Both handlers run on a page size change: one saves the size, and the other saves
                // it again, resets the offset and reloads.
                pageSelector.RecordsPerPageChanged += RecordsPerPageChaned;
                pageSelector.RecordsPerPageChanged += PageSelector_RecordsPerPageChanged;
                pageSelector.NextPageClicked += PageSelector_NextPageClicked;
                pageSelector.PrevPageClicked += PageSelector_PrevPageClicked;

                // FromVisual returns null while the control has no presentation source, and then
                // the 96 defaults stay. Example: at a device scale of 1.25, M11 is 1.25, which
                // gives dpiX 120.
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source != null)
                {
                    dpiX = 96 * source.CompositionTarget.TransformToDevice.M11;
                    dpiY = 96 * source.CompositionTarget.TransformToDevice.M22;
                }

                // A finished export triggers a full reload of the list.
                _exportVm.EndExport += ExportStatusOnEndExport;
                ExportStatus.DataContext = _exportVm;
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }
        }

        private void ExportStatusOnEndExport(object sender, EventArgs eventArgs)
        {
            Update();
        }

        private void ExportClick(object sender, EventArgs e)
        {
            RawQueryOptions options = GetArchiveFiltersOptions();
            // Passes the query options built from currFilter together with the rows now shown,
            // which are only the current page.
            _exportVm.OpenExport(new List<UIElement> { MainGrid, ExportButton }, options, channelsMap, currFilter, lvEvents.ToList());
        }

        private void ApplyFilterHandler(object sender, EventArgs e)
        {
            // Copies again so that later panel edits stay apart from the applied filter. Paging
            // then restarts at the first page.
            currFilter = (DBFilterARC)Common.GetObjectDeepCopy(filtersControl.DataContext);
            filterStatusIcon.IsActive = !currFilter.IsEmpty;
            PluginConfig.Config.ArchiveConfig.Filter = currFilter;
            pageOffset = 0;
            ReloadArchive();
        }

        private void RecordsPerPageChaned(object sender, EventArgs e)
        {
            PluginConfig.Config.ArchiveConfig.RecordsPerPage = pageSelector.RecordsPerPage;
        }

        /// <summary>
        /// Converts device-independent units to device pixels and truncates the result. Example:
        /// with dpiX 120, x = 400 gives 500.
        /// </summary>
        public int ToPixelsHoriz(double x)
        {
            return (int)(dpiX / 96 * x);
        }

        public int ToPixelsVert(double y)
        {
            return (int)(dpiY / 96 * y);
        }

        /// <summary>
        /// Builds one list row from an event, its nearest frame and an optional portrait. Face
        /// coordinates are used as fractions of the frame size, so FaceLeft 0.25 on a
        /// 1920-pixel-wide frame starts the crop at x 480.
        /// </summary>
        private ListViewRecordRT GetViewRecord(IArchiveEvent archiveEvent, FrameHelper frame, DB24BitImageCompressed portrait)
        {
            FaceDetectedNotifyEvent faceEvent = archiveEvent.RawEvent as FaceDetectedNotifyEvent;
            Guid channelId = archiveEvent.ChannelId;
            ListViewRecordRT record = new ListViewRecordRT();

            // The pixels are always read as 24-bit BGR at 96 DPI from Pixels and Stride.
            BitmapSource bmp = BitmapSource.Create(frame.Width, frame.Height, 96, 96, PixelFormats.Bgr24, null, frame.Pixels, frame.Stride);
            Int32Rect faceRect = new Int32Rect((int)(faceEvent.FaceLeft * bmp.PixelWidth), (int)(faceEvent.FaceTop * bmp.PixelHeight),
                (int)(faceEvent.FaceWidth * bmp.PixelWidth), (int)(faceEvent.FaceHeight * bmp.PixelHeight));
            BitmapFrame photo = BitmapFrame.Create(new CroppedBitmap(bmp, faceRect));

            record.EventSrcId = archiveEvent.ChannelId;
            record.EventTime = archiveEvent.RawEvent.EventTime;
            record.EyesInfo = new EyesInfo
            {
                FirstConfidence = faceEvent.EyeFirstConfidence,
                FirstX = faceEvent.EyeFirstX,
                FirstY = faceEvent.EyeFirstY,
                SecondConfidence = faceEvent.EyeSecondConfidence,
                SecondX = faceEvent.EyeSecondX,
                SecondY = faceEvent.EyeSecondY
            };

            if (frameViewer != null)
            {
                double scaleX, scaleY;
                // Fits the frame into the viewer and keeps its aspect ratio. Example at 96 DPI
                // with a 400x300 viewer and a 1920x1080 frame: the viewer's ratio is lower, so
                // width decides, scaleX = 400/1920 ≈ 0.208 and scaleY = ToPixelsVert(225)/1080 ≈
                // 0.208.
                if (frameViewer.Frame.Width / frameViewer.Frame.Height < 1.0 * frame.Width / frame.Height)
                {
                    scaleX = (double)ToPixelsHoriz(frameViewer.Frame.Width) / frame.Width;
                    scaleY = (double)ToPixelsVert(frame.Height * frameViewer.Frame.Width / frame.Width) / frame.Height;
                }
                else
                {
                    scaleX = (double)ToPixelsHoriz(frame.Width * frameViewer.Frame.Height / frame.Height) / frame.Width;
                    scaleY = (double)ToPixelsVert(frameViewer.Frame.Height) / frame.Height;
                }
                record.Frame = BitmapFrame.Create(new TransformedBitmap(bmp, new ScaleTransform(scaleX, scaleY)));
            }

            record.FaceRect = new Rect(faceEvent.FaceLeft, faceEvent.FaceTop, faceEvent.FaceWidth, faceEvent.FaceHeight);
            record.ChannelId = channelId;
            // Throws when the event's channel was not loaded in the constructor.
            record.ChannelName = channelsMap[channelId];
            record.Photo = photo;
            // The local time is used for display, while EventTime keeps the raw event time used
            // for frame lookups.
            record.TimeStamp = faceEvent.EventTime.ToLocalTime();

            string empty = "-";

            // Unidentified faces get "-" placeholders and the no-photo image, and any portrait
            // passed in is ignored.
            if (!faceEvent.IsIdentified)
            {
                record.LFP = empty;
                record.Groups = empty;
                record.AdditionalInfo = empty;
                record.Portrait = GUICommon.NoPhotoImage.GetDecompressedImage();
                return record;
            }

            record.PersonId = faceEvent.FaceId;
            // A null portrait, as passed after a failed portrait fetch, falls back to the no-photo
            // image.
            record.Portrait = (portrait ?? GUICommon.NoPhotoImage).GetDecompressedImage();

            // LFP joins last name, first name and patronymic with single spaces and skips empty
            // parts. Example: last "A", first empty and patronymic "C" give "A C"; if all three
            // are empty it becomes "-".
            if (!string.IsNullOrEmpty(faceEvent.LastName))
            {
                record.LFP = faceEvent.LastName;
                record.LastName = faceEvent.LastName;
            }
            if (!string.IsNullOrEmpty(faceEvent.FirstName))
            {
                record.FirstName = faceEvent.FirstName;
                record.LFP = string.IsNullOrEmpty(record.LFP) ? faceEvent.FirstName : record.LFP + " " + faceEvent.FirstName;
            }
            if (!string.IsNullOrEmpty(faceEvent.Patronymic))
            {
                record.Patronymic = faceEvent.Patronymic;
                record.LFP = string.IsNullOrEmpty(record.LFP) ? faceEvent.Patronymic : record.LFP + " " + faceEvent.Patronymic;
            }
            if (string.IsNullOrEmpty(record.LFP))
                record.LFP = empty;

            record.AdditionalInfo = faceEvent.AdditionalInfo;
            if (string.IsNullOrEmpty(record.AdditionalInfo))
                record.AdditionalInfo = empty;

            record.Groups = faceEvent.Groups;
            if (!string.IsNullOrEmpty(record.Groups))
            {
                List<DBGroup> groups = DBClient.GetGroups();
                // The event's groups are separated by commas and the entries are not trimmed, so
                // names must match exactly. The first group in GetGroups order that matches sets
                // the row color.
                string[] eventGroups = faceEvent.Groups.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (DBGroup group in groups)
                {
                    if (eventGroups.Contains(group.Name))
                    {
                        record.BackgroundColor = new SolidColorBrush(group.GetColor());
                        break;
                    }
                }
            }
            else
                record.Groups = empty;

            return record;
        }

        /// <summary>
        /// Turns currFilter into archive query comparisons. The only-not-identified option returns
        /// at once with a single comparison, so name, group and info criteria are then ignored.
        /// Text criteria become Like patterns wrapped in %, so "ann" becomes "%ann%".
        /// </summary>
        private RawQueryOptions GetArchiveFiltersOptions()
        {
            RawQueryOptions options = new RawQueryOptions();

            if (currFilter.IsOnlyNotIdentifiedFaces)
            {
                options.AddComparison(1, ArchiveDbDataComparisonTypes.Equal, false);
                return options;
            }

            if (!string.IsNullOrEmpty(currFilter.LastName))
                options.AddComparison(3, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", currFilter.LastName));
            if (!string.IsNullOrEmpty(currFilter.FirstName))
                options.AddComparison(4, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", currFilter.FirstName));
            if (!string.IsNullOrEmpty(currFilter.Patronymic))
                options.AddComparison(5, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", currFilter.Patronymic));

            if (currFilter.Groups.Count != 0)
            {
                // An empty Guid as the first entry adds a single comparison against null, and the
                // other ids are not used. Otherwise each group id adds one Like comparison on that
                // group's name.
                if (currFilter.Groups[0] == Guid.Empty)
                    options.AddComparison(6, ArchiveDbDataComparisonTypes.Equal, null);
                else
                {
                    foreach (Guid groupId in currFilter.Groups)
                        options.AddComparison(6, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", DBClient.GetGroup(groupId).Name));
                }
            }

            if (!string.IsNullOrEmpty(currFilter.AdditionalInfo))
                options.AddComparison(7, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", currFilter.AdditionalInfo));

            if (currFilter.IsOnlyIdentifiedFaces)
                options.AddComparison(1, ArchiveDbDataComparisonTypes.Equal, true);

            return options;
        }

        /// <summary>
        /// Clears the rows and runs the query inside a modal wait dialog. isOK is shared by the
        /// query work, the posted UI update and the check made after the dialog closes.
        /// </summary>
        private void ReloadArchive()
        {
            try
            {
                bool isOK = true;
                lvEvents.Clear();

                WaitDialog waitDialog = new WaitDialog { Owner = Parent as Window ?? IdentMenuItem.Instance.MainWindow };
                waitDialog.Initialize(() =>
                {
                    DBClient.GroupsReInitialize();
                    IArchiveEventsReader reader = Common.HostToolSet.ArchiveEventsReader;

                    // A filter with no channels means all channels loaded in the constructor.
                    List<Guid> channels = currFilter.Channels.Count == 0
                        ? new List<Guid>(channelsMap.Keys.ToArray())
                        : currFilter.Channels;

                    DateTime? startTime = null;
                    DateTime? endTime;
                    bool ascending = false;

                    // The time filter bounds are converted to UTC and swapped when given in
                    // reverse, so the start never comes after the end.
                    if (currFilter.UseTimeFilter)
                    {
                        if (currFilter.StartTime < currFilter.EndTime)
                        {
                            startTime = currFilter.StartTime.ToUniversalTime();
                            endTime = currFilter.EndTime.ToUniversalTime();
                        }
                        else
                        {
                            startTime = currFilter.EndTime.ToUniversalTime();
                            endTime = currFilter.StartTime.ToUniversalTime();
                        }
                    }
                    else if (pageOffset == 0)
                    {
                        lastDTpage0 = DateTime.UtcNow;
                        endTime = lastDTpage0;
                    }
                    else
                        endTime = lastDTpage0;

                    RawQueryOptions options = GetArchiveFiltersOptions();
                    // Requests RecordsPerPage + 1 events in descending order starting at
                    // pageOffset. The extra event only shows whether a next page exists. Example:
                    // with 20 per page, 21 results enable Next and 20 are shown.
                    FindSpecialEventsResult resultDetected = reader.FindSpecialEvents(new SpecialEventsSearchParams(
                        channels.ToSelectedItemsStrict(), typeof(FaceDetectedNotifyEvent).GUID, SelectedItems<EventCategories>.CreateAll(),
                        startTime, endTime, ascending, pageOffset, PluginConfig.Config.ArchiveConfig.RecordsPerPage + 1, null, options));

                    bool eventsRecordsCanBeExtended = resultDetected.Events.Length > PluginConfig.Config.ArchiveConfig.RecordsPerPage;
                    int countRecords = Math.Min(resultDetected.Events.Length, PluginConfig.Config.ArchiveConfig.RecordsPerPage);

                    Dictionary<int, FrameHelper> frames = new Dictionary<int, FrameHelper>();
                    List<Guid> idsToGetPortraits = new List<Guid>();

                    // Frame lookups and portrait checks run in parallel, one per event. Both
                    // shared collections are locked, and each FaceId is queued at most once.
                    Parallel.For(0, countRecords, i =>
                    {
                        FrameHelper frame = default(FrameHelper);
                        DateTime? frameTime;
                        IArchiveEvent archiveEvent = resultDetected.Events[i];

                        if (Common.HostToolSet.ArchiveEventsReader.FindVideoFrameNearest(archiveEvent.ChannelId, archiveEvent.RawEvent.EventTime,
                            out frame.Width, out frame.Height, out frame.Stride, out frame.Format, out frame.Pixels, out frameTime))
                        {
                            lock (frames)
                                frames.Add(i, frame);
                        }

                        FaceDetectedNotifyEvent faceEvent = archiveEvent.RawEvent as FaceDetectedNotifyEvent;
                        if (faceEvent.IsIdentified && DBClientCache.GetPortrait(faceEvent.FaceId) == null)
                        {
                            lock (idsToGetPortraits)
                            {
                                if (!idsToGetPortraits.Contains(faceEvent.FaceId))
                                    idsToGetPortraits.Add(faceEvent.FaceId);
                            }
                        }
                    });

                    // Missing portraits are fetched in one command. A null or failed result sets
                    // isOK to false, so rows fall back to the no-photo image and a server error is
                    // shown after the dialog.
                    if (idsToGetPortraits.Count != 0)
                    {
                        DBCommandResult result = DBCommandProcessor.Process(new GetPortraitsCmd(idsToGetPortraits));
                        if (result == null || !result.IsOK)
                            isOK = false;
                        else
                        {
                            foreach (KeyValuePair<Guid, DB24BitImageCompressed> portrait in (result as GetPortraitsResult).Portraits)
                                DBClientCache.AddPortrait(portrait.Key, portrait.Value);
                        }
                    }

                    // Rows are built on the dispatcher while walking the page backwards, so the
                    // list holds the page in reverse of the query order. Events without a frame
                    // are skipped, so a page may show fewer rows.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        for (int i = countRecords - 1; i > -1; i--)
                        {
                            IArchiveEvent archiveEvent = resultDetected.Events[i];
                            FaceDetectedNotifyEvent faceEvent = archiveEvent.RawEvent as FaceDetectedNotifyEvent;
                            FrameHelper frame;
                            if (!frames.TryGetValue(i, out frame))
                                continue;

                            DB24BitImageCompressed portrait = null;
                            if (isOK && faceEvent.IsIdentified)
                            {
                                portrait = DBClientCache.GetPortrait(faceEvent.FaceId);
                                if (portrait == null)
                                    portrait = GUICommon.NoPhotoImage;
                            }
                            lvEvents.Add(GetViewRecord(archiveEvent, frame, portrait));
                        }

                        lvRecords.SelectedIndex = -1;
                        // Next is enabled only when the extra event came back, and Prev whenever
                        // the offset is past 0.
                        pageSelector.RecordsPerPage = PluginConfig.Config.ArchiveConfig.RecordsPerPage;
                        pageSelector.NextPageEnabled = eventsRecordsCanBeExtended;
                        pageSelector.PrevPageEnabled = pageOffset != 0;
                    }), SDKCommon.DefaultPluginDispatcherPriority);
                });
                waitDialog.ShowDialog();

                if (!isOK)
                    ErrorBoxes.ServerFail();
            }
            catch (Exception ex)
            {
                AlrLogMgr.LogException(ex, string.Empty);
            }
        }

        /// <summary>
        /// Shared reload entry point. It keeps pageOffset, so callers that need the first page
        /// reset it before calling.
        /// </summary>
        public void Update()
        {
            filtersControl.Update();
            ReloadArchive();
        }

        private void bRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Moving the anchor lets a refresh on a later page include newer events. On page 0
            // ReloadArchive sets it again anyway.
            lastDTpage0 = DateTime.UtcNow;
            Update();
        }

        private void PageSelector_RecordsPerPageChanged(object sender, EventArgs args)
        {
            PluginConfig.Config.ArchiveConfig.RecordsPerPage = pageSelector.RecordsPerPage;
            // Offsets based on the old page size no longer line up, so paging restarts.
            pageOffset = 0;
            Update();
        }

        private void PageSelector_NextPageClicked(object sender, EventArgs args)
        {
            pageOffset += PluginConfig.Config.ArchiveConfig.RecordsPerPage;
            Update();
        }

        private void PageSelector_PrevPageClicked(object sender, EventArgs args)
        {
            // Prev is disabled at offset 0, and a page size change resets the offset, so stepping
            // back stays on page boundaries.
            pageOffset -= PluginConfig.Config.ArchiveConfig.RecordsPerPage;
            Update();
        }

        private void lvRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            int index = lvRecords.SelectedIndex;

            // With no selection both panels are cleared, and the details panel shows an empty
            // record with the no-photo portrait.
            if (index == -1)
            {
                if (metaInfoControl != null)
                {
                    ListViewRecordRT emptyRecord = new ListViewRecordRT();
                    emptyRecord.Portrait = GUICommon.NoPhotoImage.GetDecompressedImage();
                    metaInfoControl.DataContext = emptyRecord;
                }
                if (frameViewer != null)
                    frameViewer.SetCurrentFrame(null, null, DateTime.MinValue, Rect.Empty);
                return;
            }

            if (frameViewer != null)
                frameViewer.SetCurrentFrame(lvEvents[index].Frame, lvEvents[index].ChannelName, lvEvents[index].TimeStamp, lvEvents[index].FaceRect);
            if (metaInfoControl != null)
                metaInfoControl.DataContext = lvEvents[index];
        }

        /// <summary>
        /// Holds one raw archive frame. Its fields are filled directly as out arguments of
        /// FindVideoFrameNearest.
        /// </summary>
        private struct FrameHelper
        {
            public byte[] Pixels;
            public int Width;
            public int Height;
            public int Stride;
            public int Format;
        }
    }
}
