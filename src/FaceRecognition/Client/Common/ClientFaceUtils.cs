/*
 * Static helpers for the face recognition client. They collect the IDs of channels that have a
 * given analyst attached, scale and crop WPF bitmap frames, and turn a selected time step into a
 * TimeSpan. ResizeFrame calls CreateResizedImage only when a frame exceeds its size limit.
 * CreateCroppedFrame works in fractions of the source's pixel size, so the two can be chained to
 * cut a region out and then shrink it. No state is kept between calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor;
using GUISDK;
using BrirarelSDK;

#endregion

namespace FaceRecognition.Client.Common
{
    internal static class ClientFaceUtils
    {
        /// <summary>
        /// Walks every descendant channel description of the configuration root and keeps the Id of
        /// each one whose AttachedAnalysts contains analystId. The result is an empty list when no
        /// channel matches.
        /// </summary>
        public static List<Guid> GetFaceAnalystChannels(IPluginClientToolSet pluginToolSet, Guid analystId)
        {
            var allChannels = pluginToolSet.ConfigReader.RootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var faceChannelsIds = new List<Guid>();
            foreach (var channel in allChannels)
            {
                if (channel.AttachedAnalysts.Contains(analystId))
                {
                    var id = channel.Id;
                    faceChannelsIds.Add(id);
                }
            }
            return faceChannelsIds;
        }

        /// <summary>
        /// Draws source stretched into a width by height rectangle, so the aspect ratio is kept
        /// only if the caller passes matching dimensions. The using block must close the drawing
        /// context before Render, since the visual's content is committed only then. Rendering at
        /// 96 DPI makes one device-independent unit equal one pixel.
        /// </summary>
        public static BitmapFrame CreateResizedImage(ImageSource source, int width, int height)
        {
            var rect = new Rect(0, 0, width, height);
            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(source, rect));

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawDrawing(group);
            }

            var resizedImage = new RenderTargetBitmap(
                width, height, // Resized dimensions
                96, 96, // Default DPI values
                PixelFormats.Default); // Default pixel format
            resizedImage.Render(drawingVisual);

            return BitmapFrame.Create(resizedImage);
        }

       
        /// <summary>
        /// Shrinks the frame so its longer side equals maxDim and keeps the aspect ratio. A frame
        /// already within maxDim on both sides comes back as the same instance. Example: 1200 by
        /// 800 gives ratio 300/1200 = 0.25 and a 300 by 200 result. Only one branch can run because
        /// the two conditions are opposites, and a square frame takes the second.
        /// </summary>
        public static BitmapFrame ResizeFrame(this BitmapFrame originalFrame, int maxDim = 300)
        {
            var resultFrame = originalFrame;
            if (originalFrame.Width > maxDim || originalFrame.Height > maxDim)
            {
                if (originalFrame.Height > originalFrame.Width)
                {
                    var ratio = maxDim / originalFrame.Height;
                    var newWidth = (int)(ratio * originalFrame.Width);
                    resultFrame = CreateResizedImage(originalFrame, newWidth, maxDim);
                }
                if(originalFrame.Width >= originalFrame.Height)
                { 
                    var ratio = maxDim / originalFrame.Width;
                    var newHeight = (int)(ratio * originalFrame.Height);
                    resultFrame = CreateResizedImage(originalFrame, maxDim, newHeight);
                } 
            }
            return resultFrame;
        }

        /// <summary>
        /// cropRelRect is given in fractions of the source size and turned into whole pixels by
        /// truncation. For example, (0.25, 0.1, 0.5, 0.5) on an 800 by 600 image gives x 200, y 60,
        /// width 400 and height 300.
        /// </summary>
        public static BitmapFrame CreateCroppedFrame(this BitmapFrame src, Rect cropRelRect)
        {
            var cropRect = new Int32Rect(
                (int)(cropRelRect.X * src.PixelWidth),
                (int)(cropRelRect.Y * src.PixelHeight),
                (int)(cropRelRect.Width * src.PixelWidth),
                (int)(cropRelRect.Height * src.PixelHeight));

            return BitmapFrame.Create(new CroppedBitmap(src, cropRect));
        }

        /// <summary>
        /// A month is approximated as 30 days, and any value not listed maps to TimeSpan.MaxValue.
        /// </summary>
        public static TimeSpan UpdateSelectedTimeStepAndInterval(SelectedTimeStep selectedTimeStep)
        {
            switch (selectedTimeStep)
            {
                case SelectedTimeStep.Hour:
                    return TimeSpan.FromHours(1);
                case SelectedTimeStep.Day:
                    return TimeSpan.FromDays(1);
                case SelectedTimeStep.Week:
                    return TimeSpan.FromDays(7);
                case SelectedTimeStep.Month:
                    return TimeSpan.FromDays(30);
                default:
                    return TimeSpan.MaxValue;
            }
        }

        public static readonly Guid LightAnalystId = new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240");
        public static readonly Guid CompleteAnalystId = new Guid("F5F3730A-715B-402D-A660-EAAE2832A613");

        public static readonly Guid VisitorStatisticsId = new Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B");
    }
}
