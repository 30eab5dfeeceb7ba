/*
 * Shows one video frame with its channel name and timestamp, and outlines a face region in orange
 * on top of it through a DrawingVisual that the constructor attaches once to the Frame element.
 * Each SetCurrentFrame call replaces the image and redraws the overlay. A null frame clears the
 * labels, shows the no-frame text and empties the overlay.
 */
namespace FaceVACSPlugin.GUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;

    public partial class FrameViewer : UserControl
    {
        DrawingVisual fdVisual = new DrawingVisual();
        Pen fdPen = new Pen(Brushes.Orange, 2);

        public FrameViewer()
        {
            this.InitializeComponent();           
            this.Frame.AddVisual(this.fdVisual);
        }

        public void SetCurrentFrame(BitmapSource frame, string channelName, DateTime timeStamp, Rect faceRect)
        {            
            this.Frame.Source = frame;

            if (frame != null) 
            {
                this.tbNoFrame.Visibility = Visibility.Hidden;
                this.tbChannel.Text = channelName;
                this.tbTime.Text = timeStamp.ToString();

                // RenderOpen discards the earlier drawing, so an old rectangle vanishes even when
                // faceRect is Empty.
                DrawingContext drawingContext = this.fdVisual.RenderOpen();
                // faceRect holds fractions of the frame size; X 0.25 on a 640-pixel-wide frame
                // starts the outline at 160.
                if (faceRect != Rect.Empty)
                    drawingContext.DrawRectangle(null, this.fdPen,
                        new Rect(faceRect.X * frame.PixelWidth, faceRect.Y * frame.PixelHeight, 
                            faceRect.Width * frame.PixelWidth, faceRect.Height * frame.PixelHeight));
                drawingContext.Close();
            }
            else
            {
                this.tbChannel.Text = string.Empty;
                this.tbTime.Text = string.Empty;
                this.tbNoFrame.Visibility = Visibility.Visible;
                // Opening and closing at once leaves the overlay empty.
                this.fdVisual.RenderOpen().Close();
            }
        }
    }
}
