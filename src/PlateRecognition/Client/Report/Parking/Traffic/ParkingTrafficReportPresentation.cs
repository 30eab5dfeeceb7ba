/*
 * Holds the traffic report's rows. The presentation view model turns each complete traffic record
 * into an item view model and swaps the items into the bound collection on the UI thread. Each
 * item formats times and durations for display and raises ArchiveOpening with its channel and its
 * entry or exit time; the list view model relays these to its own subscribers. Preview images load
 * on demand through LoadPreviewCommand from the archive reader shared by all items, and
 * UnloadPreviewCommand cancels a pending load and drops the images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.Archiving;
using GUISDK;
using GUISDK.Helpers;
using PlateRecognition.Common;
using PlateRecognition.Report.Parking.Traffic;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Report.Parking.Traffic
{
    internal class ParkingTrafficReportPresentationVm : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Raised for any item's archive request; items are subscribed when created in
        /// FillReportResult and unsubscribed in Clear.
        /// </summary>
        public event Action<ArchiveOpeningEventArgs> ArchiveOpening;

        public ObservableRangeCollection<ParkingTrafficReportItemVm> TrafficItems
        {
            get => NotifyPropertyGet(() => TrafficItems);
            set => NotifyPropertySet(() => TrafficItems, value);
        }

        private readonly IArchiveEventsReader _archiveEventsReader;

        public bool IsTrafficItemsLoaded
        {
            get => NotifyPropertyGet(() => IsTrafficItemsLoaded);
            private set => NotifyPropertySet(() => IsTrafficItemsLoaded, value);
        }

        public ParkingTrafficReportPresentationVm(IArchiveEventsReader archiveEventsReader)
        {
            _archiveEventsReader = archiveEventsReader;

            TrafficItems = new ObservableRangeCollection<ParkingTrafficReportItemVm>();
        }

        public void Clear()
        {
            // Unhooks each item before dropping it so removed rows stop forwarding archive
            // requests through this view model.
            foreach (var item in TrafficItems)
                item.ArchiveOpening -= RaiseArchiveOpening;

            TrafficItems.Clear();
        }

        public void FillReportResult(ParkingTrafficReportData reportData)
        {
            // Set before the rows are placed in the collection.
            IsTrafficItemsLoaded = true;
            // Item view models are built on the calling thread; only the collection change goes to
            // the UI thread through InvokeIfRequired.
            var items = new List<ParkingTrafficReportItemVm>();
            foreach (var record in reportData.CompleteRecords)
            {
                var itemVm = new ParkingTrafficReportItemVm(record, _archiveEventsReader);
                itemVm.ArchiveOpening += RaiseArchiveOpening;
                items.Add(itemVm);
            }

            Invoking.InvokeIfRequired(() =>
            {
                // Clear and AddRange run in one UI call, so the old rows are replaced by the new
                // set in a single step.
                Clear();
                TrafficItems.AddRange(items);
            });
        }

        public void Dispose()
        {
            Clear();
        }

        private void RaiseArchiveOpening(ArchiveOpeningEventArgs archiveOpeningEventArgs)
        {
            ArchiveOpening?.Invoke(archiveOpeningEventArgs);
        }
    }

    internal class ParkingTrafficReportItemVm : BaseViewModel
    {
        /// <summary>
        /// Channel the record came from, used both to open the archive and to look up preview
        /// frames.
        /// </summary>
        private readonly Guid _channelId;

        public event Action<ArchiveOpeningEventArgs> ArchiveOpening;

        public System.Windows.Input.ICommand OpenEntryTimeCommand { get; }
        public System.Windows.Input.ICommand OpenExitTimeCommand { get; }
        public System.Windows.Input.ICommand LoadPreviewCommand { get; }
        public System.Windows.Input.ICommand UnloadPreviewCommand { get; }

        public BitmapFrame EntranceImage
        {
            get => NotifyPropertyGet(() => EntranceImage);
            private set => NotifyPropertySet(() => EntranceImage, value);
        }

        public BitmapFrame ExitImage
        {
            get => NotifyPropertyGet(() => ExitImage);
            private set => NotifyPropertySet(() => ExitImage, value);
        }

        private readonly IArchiveEventsReader _archiveEventsReader;
        /// <summary>
        /// Replaced on each preview load; cancelling it stops an earlier load from setting images
        /// after a newer load or an unload.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public string PlateNumber { get; }
        public bool IsEntryTimeReal { get; }
        public bool IsExitTimeReal { get; }
        public DateTime EntryTimeUtc { get; }
        public DateTime ExitTimeUtc { get; }
        public ParkingZoneSettings Zone { get; }
        public bool IsTotalTimeInZoneReal { get; }
        public string TotalTimeInZone { get; }
        public bool ParkingTimeExceeded { get; }
        public string TimeExceededValue { get; }
        public string AllowableTime { get; }
        public string GroupsString { get; }

        public ParkingTrafficReportItemVm(ParkingTrafficRecord record, IArchiveEventsReader archiveEventsReader)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _archiveEventsReader = archiveEventsReader;
            _channelId = record.ChannelId;

            PlateNumber = record.PlateText;
            EntryTimeUtc = record.EntryTimeUtc;
            ExitTimeUtc = record.ExitTimeUtc;
            IsEntryTimeReal = record.EntryTimeIsReal;
            IsExitTimeReal = record.ExitTimeIsReal;
            IsTotalTimeInZoneReal = record.IsTotalTimeSpentInZoneReal;
            // The format shows the total hours of the TimeSpan, so 90 minutes renders as
            // "01:30:00".
            AllowableTime = FormatDuration(TimeSpan.FromMinutes(record.ZoneSettings.MaxAllowedTimeMinutes));
            TotalTimeInZone = FormatDuration(record.TotalTimeSpentInZone);
            ParkingTimeExceeded = record.ParkingTimeExceeded;
            TimeExceededValue = FormatDuration(record.TimeExceededValue);
            Zone = record.ZoneSettings;
            // Group names are shown one per line.
            GroupsString = string.Join(Environment.NewLine, record.Groups.Select(g => g.Name));

            OpenEntryTimeCommand = new GUISDK.Controls.RelayCommand(o => OpenArchive(EntryTimeUtc));
            OpenExitTimeCommand = new GUISDK.Controls.RelayCommand(o => OpenArchive(ExitTimeUtc));
            LoadPreviewCommand = new GUISDK.Controls.RelayCommand(o => LoadImagesAsync());
            UnloadPreviewCommand = new GUISDK.Controls.RelayCommand(o => UnloadImages());
        }

        /// <summary>
        /// Duration() drops the sign, so negative spans format like positive ones. Hours are not
        /// wrapped at 24: 1 day 2 h 5 min gives "26:05:00".
        /// </summary>
        private static string FormatDuration(TimeSpan value)
        {
            var duration = value.Duration();
            return $"{(long)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
        }

        private void OpenArchive(DateTime time)
        {
            var archiveOpeningEventArgs = new ArchiveOpeningEventArgs(_channelId, time);
            ArchiveOpening?.Invoke(archiveOpeningEventArgs);
        }

        private async Task<BitmapFrame> LoadImageAsync(DateTime time, CancellationToken cancellationToken)
        {
            // A 120 by 70 placeholder, returned when the archive has no frame for the requested
            // time.
            var noDataTemplate = Client.Common.CarUtils.GenerateNoDataImageTemplate(120, 70);
            var imageData =
                await _archiveEventsReader.FindPrevArchiveFrameAsync(_channelId, time, FrameSearchDirection.Nearest);

            // Checked after the archive call so a cancelled load skips building the bitmap.
            cancellationToken.ThrowIfCancellationRequested();

            if (imageData?.FrameTime == null)
                return noDataTemplate;

            // Builds a 24-bit BGR bitmap at 96 DPI from the raw bytes and stride on a worker
            // thread; freezing it lets the UI thread use it even though another thread created it.
            return await Task.Run(() =>
            {
                var image = BitmapFrame.Create(BitmapSource.Create(imageData.Width, imageData.Height, 96, 96,
                    System.Windows.Media.PixelFormats.Bgr24, null, imageData.Bytes, imageData.Stride));
                image.Freeze();
                return image;
            }, cancellationToken);
        }

        private void UnloadImages()
        {
            // Cancels any load still running so it cannot set images again after they are cleared.
            _cancellationTokenSource.Cancel();
            EntranceImage = null;
            ExitImage = null;
        }

        private async void LoadImagesAsync()
        {
            try
            {
                // Cancels the previous load before starting a new one, so only the newest token
                // can reach the image setters.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _cancellationTokenSource.Token;

                // Entry and exit frames load one after another, each only when the matching time
                // is real; otherwise that image is left unchanged.
                if (IsEntryTimeReal)
                {
                    var image = await LoadImageAsync(EntryTimeUtc, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    image.Freeze();
                    EntranceImage = image;
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (IsExitTimeReal)
                {
                    var exitImage = await LoadImageAsync(ExitTimeUtc, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();
                    exitImage.Freeze();
                    ExitImage = exitImage;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are logged, while cancellation from an unload or a newer load is
                // ignored.
                PlateRecognitionCommon.Logger.LogException(ex, "E6B49724-2575-4EEE-BF19-39E0B93A5395");
            }
        }
    }
}
