/*
 * Code-behind for a view that plays one channel live and from the archive, and overlays a
 * recommended object-size rectangle scaled to the render canvas; LoadSettings starts both viewers
 * and Dispose releases them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PeopleCounting.Client.GUI.Configurator
{
    internal partial class DrawingControlPcArcRt : UserControl, IDisposable
    {
        public DrawingControlPcArcRt()
        {
            InitializeComponent();
        }

        public void LoadSettings(Guid channelId)
        {
            // Collapsing the rectangle hides any earlier size until ShowObjRectRecommended gets a
            // valid one.
            ObjRectRecommended.Width = 0;
            ObjRectRecommended.Height = 0;
            RtViewer.Play(channelId);
            try
            {
                // Archive playback starts 20 seconds before now; a failure here is swallowed and
                // leaves live playback running.
                ArchiveVideoViewer.SwitchToChannel(channelId, DateTime.Now.AddSeconds(-20));
            }
            catch (Exception)
            {
            }
        }

        public void ShowObjRectRecommended(Size s)
        {
            // Sizes are canvas fractions, e.g. (0.2, 0.4) on a 480x270 canvas gives 96x108;
            // near-zero sizes leave the previous rectangle unchanged.
            if (s.Width <= 0.001 || s.Height <= 0.001) return;
            SpObjRectRecommended.Margin = new Thickness(HumanRectBorder.BorderRect.Left, HumanRectBorder.BorderRect.Top,
                0, 0);
            ObjRectRecommended.Width = s.Width * RenderCanvas.ActualWidth;
            ObjRectRecommended.Height = s.Height * RenderCanvas.ActualHeight;
        }

        #region IDisposable Support

        public void Dispose()
        {
            RtViewer?.Dispose();
            ArchiveVideoViewer?.Dispose();
        }

        #endregion
    }
}
