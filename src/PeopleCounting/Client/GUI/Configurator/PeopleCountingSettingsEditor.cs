/*
 * Runs the people-counting settings window. It fills the method, sensitivity, variant and period
 * selectors, loads a channel's settings into the drawing control, and draws recent trajectories
 * over a blank frame. Callers run Initialize with a channel id before frames arrive, pass track
 * events to AddTracks and FPS state to ShowFpsMessage, and call OnNewFrameCame once per frame.
 * Each frame clears the shared WriteableBitmap, refreshes the low-FPS text and draws every stored
 * trajectory into the bitmap's back buffer through GDI+. The two buttons end the dialog with a
 * true or false result.
 */
using Gardalor.Analysis.TrackerNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CommonTools.Algorithms.Tracking;
using GUISDK.Helpers;
using GUISDK.Controls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using Gardalor.Analysis;
using Gardalor;
using Gardalor.GUI;
using PeopleCounting.Client.GUI.Configurator.CountingZones;
using Tracking.Common.Events;
using TrackResolveEvent = Tracking.Common.Events.TrackResolveEvent;
using SystemHelper = System.Windows.Forms;
using Strings = Localization.Strings;

namespace PeopleCounting.Client.GUI.Configurator
{
    /// <summary>
    /// Interaction logic for PeopleCountingSettingsEditor.xaml
    /// </summary>
    public partial class PeopleCountingSettingsEditor : Window
    {
        #region Fields & Properties

        /// <summary>
        /// Trajectories collected by AddTracks and drawn on every frame; the list is created once
        /// in the constructor and changed in place, never replaced.
        /// </summary>
        private readonly List<Trajectory> _tracks;
        /// <summary>
        /// Bitmap size in pixels; zero until Initialize sets 480 by 270, so LoadEmptyImage and
        /// UpdateImage must not run before that.
        /// </summary>
        private int _picWidth;
        private int _picHeight;
        /// <summary>
        /// Frame surface shown by DrawingControl.image; UpdateImage clears it and DrawAllTracks
        /// paints into its back buffer.
        /// </summary>
        private WriteableBitmap _wBmp;
        /// <summary>
        /// Set by ShowFpsMessage and read only in OnNewFrameCame, so a change appears on the next
        /// frame.
        /// </summary>
        private bool _isFpsCriticallyLow;
        private double _fps;

        #endregion Fields & Properties

        #region Methods

        #region Initialize

        /// <summary>
        /// Констриктор
        /// </summary>
        public PeopleCountingSettingsEditor()
        {
            _fps = 0;
            _tracks = new List<Trajectory>();
            InitializeComponent();

            CbCountingMethod.Items.Clear();
            CbCountingMethod.Items.Add(PeopleCountingMethod.Zone);
            CbCountingMethod.Items.Add(PeopleCountingMethod.OpticalFlow);

            cbOFSensitivity.Items.Clear();
            cbOFSensitivity.Items.Add(OpticalFlowSensitivity.Low);
            cbOFSensitivity.Items.Add(OpticalFlowSensitivity.MediumLow);
            cbOFSensitivity.Items.Add(OpticalFlowSensitivity.Medium);
            cbOFSensitivity.Items.Add(OpticalFlowSensitivity.MediumHigh);
            cbOFSensitivity.Items.Add(OpticalFlowSensitivity.High);

            cbCountingVariant.ItemsSource = Enum.GetValues(typeof(PeopleCountingVariant)).Cast<PeopleCountingVariant>().ToList();
            cbCountingVariant.SelectedItem = PeopleCountingVariant.Default;

            // One list backs both period selectors; they differ only in their starting selection,
            // Day versus Month.
            var periodDurations = Enum.GetValues(typeof(PeopleCountingReportPeriodDuration)).Cast<PeopleCountingReportPeriodDuration>().ToList();
            CbSavePcDataPeriod.ItemsSource = periodDurations;
            CbSavePcDataPeriod.SelectedItem = PeopleCountingReportPeriodDuration.Day;
            CbSavePcDataUnloadFrequency.ItemsSource = periodDurations;
            CbSavePcDataUnloadFrequency.SelectedItem = PeopleCountingReportPeriodDuration.Month;

            // Iterating as int relies on the enum's underlying type being int; each value is cast
            // back so the box shows the enum member.
            foreach (int item in Enum.GetValues(typeof(CntResetPeriodType)))
            {
                CntResetPeriodType type = (CntResetPeriodType)item;
                CbPeriod.Items.Add(type);
            }
        }

        /// <summary>
        /// Инициализируем канвас и загружаем настройки
        /// </summary>
        public void Initialize(Guid channelId)
        {
            // The size must be set before LoadEmptyImage, whose pixel buffer is width times height
            // times 4 bytes, e.g. 480 × 270 × 4 = 518,400.
            _picWidth = 480;
            _picHeight = 270;
            LoadEmptyImage();
            // LoadParams loads the channel's settings into the drawing control and then rebuilds
            // the blank image a second time.
            LoadParams(channelId);
        }

        /// <summary>
        ///  Установка иконки предупреждения и строки при критически низком значении FPS
        /// </summary>
        /// <param name="warning">Если false, то иконка и строка скрываются</param>
        /// <param name="fps">Текущее значение fps</param>
        public void ShowFpsMessage(bool warning, double fps)
        {
            // Only stores the state; FpsWarningText changes on the next OnNewFrameCame.
            _isFpsCriticallyLow = warning;
            _fps = fps;
        }

        public void AddTracks(TrackResolveEvent ev)
        {
            // Both calls work on the shared _tracks list, first applying the event and then
            // pruning; the next frame draws the result.
            PeopleCountingVisualizer.ProcessTrackResolve(ev, _tracks);
            PeopleCountingVisualizer.PruneStaleTrajectories(_tracks);
        }
        #endregion Initialize


        #region Events

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult returns true to the caller of ShowDialog; the handler below
            // returns false.
            DialogResult = true;
            Close();
        }
        private void ButtonClick1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion Events


        #region For BgImage KM302

        /// <summary>
        /// Задаём значения из настроек детектора
        /// </summary>
        private void LoadParams(Guid channelId)
        {
            DrawingControl.LoadSettings(channelId);
            LoadEmptyImage();
        }

        /// <summary>
        /// Обновление картинки, предупреждения о FPS и отрисовка траекторий
        /// </summary>
        /// <param name="width">Ширина новой картинки</param>
        /// <param name="height">Высота новой картинки</param>
        public void OnNewFrameCame(int width, int height)
        {
            UpdateImage(width, height);
            // The FPS is rounded to one decimal for the message, e.g. 7.46 becomes 7.5; without
            // the flag the text is cleared.
            if (_isFpsCriticallyLow)
                FpsWarningText.Text = string.Format(Strings.Tracker.Visualisator.AlarmLowFpsMsg1, Math.Round(_fps, 1));
            else
                FpsWarningText.Text = "";
            // Tracks are drawn after UpdateImage so that the cleared frame does not wipe them.
            DrawTracks(_tracks);
        }

        /// <summary>
        /// Обновляем картинку вызывается в OnNewFrameCame
        /// </summary>
        private void UpdateImage(int width, int height)
        {
            // The bitmap is rebuilt when none exists or when its size differs from the requested
            // width or height. The new one is sized from _picWidth and from the viewer's height
            // when that is positive, not from the requested size.
            if ((_wBmp == null) || (Math.Abs(_wBmp.Width - width) > Double.Epsilon || Math.Abs(_wBmp.Height - height) > Double.Epsilon))
            {
                if (DrawingControl?.RtViewer.Height > 0)
                    _picHeight = (int)DrawingControl.RtViewer.Height;
                _wBmp = new WriteableBitmap(_picWidth, _picHeight, 96d, 96d, PixelFormats.Bgra32, null);
                DrawingControl.image.StretchDirection = StretchDirection.Both;
                DrawingControl.image.Stretch = Stretch.Fill;
                DrawingControl.image.Source = _wBmp;
            }

            // An all-zero Bgra32 buffer is fully transparent black, so writing it on every call
            // erases the previous frame's tracks; the stride is 4 bytes per pixel.
            byte[] bitmatrix = new byte[_picWidth * _picHeight * 4];
            _wBmp.WritePixels(new Int32Rect(0, 0, _picWidth, _picHeight), bitmatrix, _picWidth * 4, 0);
        }

        /// <summary>
        /// Рисуем заготовку под картинку
        /// </summary>
        private void LoadEmptyImage()
        {
            if ((_wBmp != null) && (_wBmp.Width < Double.Epsilon && _wBmp.Height < Double.Epsilon))
                return;

            byte[] bitmatrix = new byte[_picWidth * _picHeight * 4];
            _wBmp = new WriteableBitmap(_picWidth, _picHeight, 96d, 96d, PixelFormats.Bgra32, null);

            _wBmp.WritePixels(new Int32Rect(0, 0, _wBmp.PixelWidth, _wBmp.PixelHeight), bitmatrix, _picWidth * 4, 0);
            DrawingControl.image.StretchDirection = StretchDirection.Both;
            DrawingControl.image.Stretch = Stretch.Fill;
            DrawingControl.image.Source = _wBmp;

            // The overlay canvas gets the same pixel size as the blank bitmap.
            DrawingControl.RenderCanvas.Width = _picWidth;
            DrawingControl.RenderCanvas.Height = _picHeight;
        }

        private void DrawTracks(List<Trajectory> tracks)
        {
            if (tracks == null || tracks.Count == 0)
                return;

            DrawAllTracks(tracks);
        }


        public void DrawClusterRes(System.Windows.Size clusterSize)
        {
            DrawingControl.ShowObjRectRecommended(clusterSize);
        }
        /// <summary>
        /// Each relative node coordinate goes through ConvertRelToIfaceCrd together with the
        /// bitmap's pixel width or height, placing the point in bitmap pixel space.
        /// </summary>
        private static System.Drawing.PointF GetNormPoint(TrajectoryNode node, double width, double height)
        {
            PointF normPoint = new PointF();
            normPoint.X = (float)(EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.X, width));
            normPoint.Y = (float)(EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.Y, height));
            return normPoint;
        }
        private void DrawAllTracks(List<Trajectory> tracks)
        {
            if (_wBmp == null) return;

            double sourceImgWidth = _wBmp.PixelWidth; 
            double sourceImgHeight = _wBmp.PixelHeight;

            // Locking keeps the back buffer fixed while GDI+ draws into it. Format32bppArgb has
            // the same byte order as Bgra32, so the wrapping Bitmap shares that memory without
            // conversion.
            _wBmp.Lock();
            
            Bitmap srcBmp = new Bitmap(_wBmp.PixelWidth, _wBmp.PixelHeight, _wBmp.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, _wBmp.BackBuffer);
            try
            {
                using (Graphics g = Graphics.FromImage(srcBmp))
                {
                    foreach (var track in tracks)
                    {
                        // A track needs at least two nodes to form a segment.
                        if (track.Nodes.Count < 2)
                            continue;

                        Guid guid = track.Id;

                        System.Drawing.Pen pen = new System.Drawing.Pen(ConvertGuidToColor(guid), 2);
                        TrajectoryNode startNode = track.Nodes[0];
                        TrajectoryNode endNode = track.Nodes[0];
                        TrajectoryNode middleNode = track.Nodes[0];

                        // Nodes are sampled with a growing step, min(i/10 + 2, 5), and sampling
                        // stops before index 300. Starting at i = 1, the visited indices are 1, 3,
                        // 5, 7, 9, 11, 14, 17, 20, 24, 28, 32, 37 and so on; with only two nodes
                        // the loop never runs.
                        int numLines = Math.Min(track.Nodes.Count - 1, 300);
                        int i = 1;
                        while (i < numLines)
                        {
                            middleNode = track.Nodes[i];

                            DrawLine(g, startNode, middleNode, sourceImgWidth, sourceImgHeight, pen);

                            startNode = middleNode;

                            int step = Math.Min(i/10 + 2, 5);
                            i += step;
                        }

                        // The last segment joins the last sampled node to the final node. With two
                        // nodes that is Nodes[0] to Nodes[1]; beyond index 300 it is one straight
                        // jump to the end.
                        endNode = track.Nodes[track.Nodes.Count - 1];
                        DrawLine(g, middleNode, endNode, sourceImgWidth, sourceImgHeight, pen);
                        pen.Dispose();
                    }
                }
            }
            finally
            {
                // Disposing the GDI+ wrapper, marking the whole area dirty and then unlocking lets
                // WPF show the new pixels; this runs even if drawing throws.
                srcBmp.Dispose();
                _wBmp.AddDirtyRect(new Int32Rect(0, 0, (int)sourceImgWidth, (int)sourceImgHeight));
                _wBmp.Unlock();
            }
        }

        private static void DrawLine(Graphics graphics, TrajectoryNode b1, TrajectoryNode b2, double width, double height, System.Drawing.Pen pen)
        {
            PointF normPoint1 = GetNormPoint(b1, width, height);
            PointF normPoint2 = GetNormPoint(b2, width, height);

            graphics.DrawLine(pen, normPoint1, normPoint2);
        }

        private static System.Drawing.Color ConvertGuidToColor(Guid guid)
        {
            // The first four bytes of the Guid become an ARGB value, so a track keeps the same
            // colour across frames; alpha is then fixed at 200 so the lines stay partly
            // transparent.
            System.Drawing.Color tmpColor = System.Drawing.Color.FromArgb(BitConverter.ToInt32(guid.ToByteArray(), 0));
            return System.Drawing.Color.FromArgb(200, tmpColor.R, tmpColor.G, tmpColor.B);
        }
        private void PeopleCountingSettingsEditor_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hands the window view model's child view models to the drawing control and to the
            // zone editor.
            var contex = this.DataContext as PeopleCountingSettingsEditorVm;
            this.DrawingControl.DataContext = contex.DrawingControlVm;
            this.CountingZoneEditor.DataContext = contex.PeopleCountingZonesSettingsVm;
        }

        #endregion For BgImage KM302
    }
}
#endregion Methods
