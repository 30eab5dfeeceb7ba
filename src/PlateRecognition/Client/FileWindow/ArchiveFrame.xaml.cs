/*
 * Shows the archived video frame nearest to a selected plate event, together with a crop of the
 * plate. A record that arrives as the new data context is queued. A background thread, started on
 * Loaded and stopped on Unloaded, takes records from the queue and reads the frame through the
 * archive reader off the UI thread. It then builds and assigns the bitmaps on the UI dispatcher.
 * Each pass samples the image container's size so the rendered frame fits it, and when NoFrame is
 * set both images are blanked once after records stop arriving.
 */
using Gardalor;
using Gardalor.Archiving;
using PlateRecognition.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AutoVPRSPlugin;
using CommonTools.AppServices.Logging;
using System.Threading;
using System.Windows.Media;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;
using GUISDK.Themes;

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Логика взаимодействия для ArchiveFrame.xaml
    /// </summary>
    public partial class ArchiveFrame : UserControl
    {
        /// <summary>
        /// When true, an idle pass of the worker (no record within the wait) clears both images
        /// once; when false the last images stay on screen.
        /// </summary>
        public bool NoFrame { get; set; }

        /// <summary>
        /// Looked up from the host on every access rather than cached, so it can be null; records
        /// are only queued while it is non-null.
        /// </summary>
        public IArchiveEventsReader ArchiveEventsReader => PlateRecognitionCommon.HostToolSet.GetArchiveReader();
        /// <summary>
        /// Guards writes to _workRun; the worker reads the flag without taking the lock.
        /// </summary>
        private readonly object _workLock = new object();
        /// <summary>
        /// The current worker thread; a worker whose thread is no longer this field's value leaves
        /// its loop, so a reload that starts a new thread also retires an old one that outlived the
        /// 100 ms join.
        /// </summary>
        private Thread _workThread;
        private bool _workRun;
        /// <summary>
        /// Hand-off from the data-context handler to the worker; it is cleared on unload, so a
        /// record left pending is not picked up by the next worker.
        /// </summary>
        private readonly DataQueue<LvMetaInfoEventRecord> _recordsQueue = new DataQueue<LvMetaInfoEventRecord>(1, false, false);

        public ArchiveFrame()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Stops the worker by clearing the run flag, dropping pending records and waiting up to
        /// 100 ms for the thread to end, without forcing it.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            lock (_workLock)
                _workRun = false;

            _recordsQueue.Clear();
            _workThread.Join(100);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            lock (_workLock)
                _workRun = true;

            // A fresh thread is made on each load; it is a background thread so it does not keep
            // the process alive.
            _workThread = new Thread(ProcessRecordsFunc)
            {
                IsBackground = true,
                Priority = SDKCommon.DefaultPluginThreadPriority
            };
            _workThread.Start();
        }

        /// <summary>
        /// Each pass waits up to 500 ms for a record and sleeps 500 ms after showing one, so images
        /// change at most about twice a second.
        /// </summary>
        private void ProcessRecordsFunc()
        {
            try
            {
                bool needSetNoFrame = true;
                int targetWidht = 0;
                int targetHeight = 0;
                while (_workRun && _workThread == Thread.CurrentThread)
                {
                    var rec = _recordsQueue.Dequeue(500);
                    // The container size is read on the UI thread because the worker may not touch
                    // the control; it is read every pass so the frame follows resizing.
                    Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, new Action(() =>
                    {
                        targetWidht = (int) ContainerImage.ActualWidth;
                        targetHeight = (int) ContainerImage.ActualHeight;
                    }));
                    if (rec == null)
                    {
                        // needSetNoFrame makes the blanking happen only on the first idle pass
                        // after a record, not on every timeout.
                        if (NoFrame && needSetNoFrame)
                        {
                            Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, new Action(() =>
                            {
                                try
                                {
                                    // One empty BitmapImage serves as the blank source for both
                                    // images.
                                    var img = new BitmapImage();
                                    ImgFace.Source = img;
                                    ImgPlate.Source = img;
                                    needSetNoFrame = false;
                                }
                                catch (Exception ex)
                                {
                                    PlateRecognitionCommon.Logger.LogError(ex + "cki8uoi87okl89vdrsvregr3ewtf34rfe");
                                }
                            }));
                            Thread.Sleep(500);
                        }
                        continue;
                    }
                    // Re-arms the one-time blanking for the next idle pass.
                    needSetNoFrame = true;

                    // The archive lookup runs here on the worker thread; only the bitmap building
                    // inside the call is marshalled to the UI thread.
                    var result = GetFrameAndPlateFromArchive(rec.ChannelId, rec.PlateEvent, targetWidht, targetHeight);
                    Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, new Action(() =>
                    {
                        try
                        {
                            BitmapSource img1 = null;
                            BitmapSource img2 = null;
                            if (result.MainImg != null)
                            {
                                img1 = (BitmapSource) result.MainImg;
                            }
                            if (result.PlateImg != null)
                            {
                                img2 = (BitmapSource) result.PlateImg;
                            }
                            ImgFace.Source = img1;
                            ImgPlate.Source = img2;
                        }
                        catch (Exception ex)
                        {
                            PlateRecognitionCommon.Logger.LogError(ex + "cvdrsvregr3ewtf34rfe");
                        }
                    }));
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // An exception escaping a pass is logged and ends the worker until the control is
                // loaded again.
                PlateRecognitionCommon.Logger.LogError(ex + "t325t54y65yhu6rhjtyjuymkyju");
            }
        }

        /// <summary>
        /// Only values of the record type are queued; null or other values are ignored, so clearing
        /// the context leaves the current images in place.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var rec = e.NewValue as LvMetaInfoEventRecord;
            if (rec != null && ArchiveEventsReader != null)
                _recordsQueue.Enqueue(rec);
        }

        /// <summary>
        /// The result is fully populated on return because Invoke waits for DrawFrame to finish.
        /// Both images stay null when no frame is found, the event carries no plate shape, or
        /// drawing fails.
        /// </summary>
        public ResultFramesFromArchive GetFrameAndPlateFromArchive(Guid channel, RawEvent rawEvent, int targetWidht, int targetHeight)
        {
            int width, height, stride, format;
            byte[] pixels;
            var img = new ResultFramesFromArchive();
            DateTime? foundFrameTime;
            var frameFound = ArchiveEventsReader.FindVideoFrameNearest(channel, rawEvent.EventTime,
                out width, 
                out height, 
                out stride, 
                out format,
                out pixels, 
                out foundFrameTime);
            Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, new Action(() =>
            {
            DrawFrame(rawEvent, targetWidht, targetHeight, frameFound, width, height, stride, format, pixels, img);
            }));
            return img;
        }

        /// <summary>
        /// Draws only when a frame was found with non-zero size and stride and the event is a
        /// PlateRecognizedEvent; otherwise img is left untouched.
        /// </summary>
        private void DrawFrame(RawEvent rawEvent, int targetWidht, int targetHeight, bool frameFound, int width, int height, int stride, int format, byte[] pixels, ResultFramesFromArchive img)
        {
            try
            {
                if (frameFound)
                {
                    if (width != 0 && height != 0 && stride != 0 && pixels != null)
                    {
                        // The pixels are loaded as 24-bit BGR at 96 dpi.
                        var sourceBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                        sourceBitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);

                        var plateShape = rawEvent as PlateRecognizedEvent;
                        var targetRect = new Rect(0, 0, targetWidht, targetHeight);
                        if (plateShape != null)
                        {
                            // Plate coordinates L, T, R and B are in source-frame pixels.
                            var sourceRect = new Rect(plateShape.L, plateShape.T, plateShape.R - plateShape.L, plateShape.B - plateShape.T);
                            // Scales the plate box into target space; for example plate X 320 in a
                            // 1280-wide frame drawn 640 wide gives X 160.
                            var drawingRect = new Rect
                            {
                                X = (sourceRect.X/width)*targetWidht,
                                Y = (sourceRect.Y/height)*targetHeight,
                                Width = (sourceRect.Width/width)*targetWidht,
                                Height = (sourceRect.Height/height)*targetHeight
                            };
                            // A plate box at most 1 pixel wide or tall counts as undefined, so the
                            // frame is still drawn but with no marker and no crop.
                            var isPlateDefined = plateShape.R - plateShape.L > 1 && plateShape.B - plateShape.T > 1;
                            var dv = new DrawingVisual();
                            using (var dc = dv.RenderOpen())
                            {
                                dc.DrawImage(sourceBitmap, targetRect);
                                if (isPlateDefined)
                                {
                                    // The three lines form an open-topped bracket: the left and
                                    // right sides run 5 px outside the plate, from 5 px below its
                                    // top to 5 px below its bottom, and are joined along the
                                    // bottom.
                                    dc.DrawLine(new Pen(StyleDictionary.OrangeBrush, 2),
                                        new Point(drawingRect.Left - 5, drawingRect.Bottom - drawingRect.Height + 5),
                                        new Point(drawingRect.Left - 5, drawingRect.Bottom + 5));

                                    dc.DrawLine(new Pen(StyleDictionary.OrangeBrush, 2),
                                        new Point(drawingRect.Left - 5, drawingRect.Bottom + 5),
                                        new Point(drawingRect.Right + 5, drawingRect.Bottom + 5));

                                    dc.DrawLine(new Pen(StyleDictionary.OrangeBrush, 2),
                                        new Point(drawingRect.Right + 5, drawingRect.Bottom + 5),
                                        new Point(drawingRect.Right + 5, drawingRect.Bottom - drawingRect.Height + 5));
                                }
                            }
                            // Rendered at the sampled container size, so MainImg matches the
                            // on-screen area rather than the source resolution.
                            var visual = new RenderTargetBitmap((int) targetRect.Width, (int) targetRect.Height, 96, 96, PixelFormats.Default);
                            visual.Render(dv);
                            img.MainImg = visual;
                            // The crop is taken from the unscaled source bitmap, so PlateImg keeps
                            // the original resolution; Math.Round to two decimals followed by the
                            // int cast truncates, for example 12.7 gives 12.
                            if (isPlateDefined)
                                img.PlateImg = new CroppedBitmap(sourceBitmap,
                                    new Int32Rect((int)Math.Round(sourceRect.X, 2), (int)Math.Round(sourceRect.Y, 2), (int)Math.Round(sourceRect.Width, 2), (int)Math.Round(sourceRect.Height, 2)));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogError("frew4t54y65hyrthrenjuy,luik " + ex);
            }
        }
    }
}
