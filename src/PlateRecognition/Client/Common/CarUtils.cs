using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Gardalor;
using Gardalor.GUI;

using AutoVPRSPlugin;

using GUISDK.Helpers;

using PlateRecognition.Common;

using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace PlateRecognition.Client.Common
{
    /// <summary>
    /// Вспомогательные методы для работы с автономерами
    /// </summary>
    internal static class CarUtils
    {
        public static Guid AnalystVitId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
        public static Guid AnalystLannoNiaId = new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");

        /// <summary>
        /// Определяет к какому способу распознавания пренадлежит канал
        /// </summary>
        /// <param name="rootSecObj">Корневой объект</param>
        /// <param name="channelId">Идентификатор канала</param>
        public static Guid GetPluginIdByChannel(ISecObjectDescription rootSecObj, Guid channelId)
        {
            // Every channel without the Vit analyst is classed as LannoNia, including channels
            // with no recognition analyst at all.
            if (!GetPluginChannels(rootSecObj, AnalystVitId).Contains(channelId))
            {
                return AnalystLannoNiaId;
            }
            return AnalystVitId;
        }

        /// <summary>
        /// Текстовое представление направления различных объектов
        /// </summary>
        public static string GetDirectionStr(int direction)
        {
            // Direction codes: 0 unknown, -1 out, 1 in; any other value gives an empty string.
            if (direction == 0)
                return Localization.Strings.AutoVPRSPlugin.Reports.DirectionUnknown;
            if (direction == -1)
                return Localization.Strings.AutoVPRSPlugin.Reports.DirectionOut;
            if (direction == 1)
                return Localization.Strings.AutoVPRSPlugin.Reports.DirectionIn;

            return "";
        }

        /// <summary>
        /// Определяет список каналов, у которых есть привязанный плагин autonumberRecognition
        /// </summary>
        public static List<Guid> GetPluginChannels(ISecObjectDescription rootSecObj, Guid analystId)
        {
            var channelsDescriptions = rootSecObj.GetAllChildrenChannelDescriptions();

            var result = new List<Guid>();
            foreach (var channel in channelsDescriptions)
            {
                if (channel.AttachedAnalysts.Contains(analystId))
                {
                    var channelId = channel.Id;

                    result.Add(channelId);
                }
            }

            return result;
        }

        /// <summary>
        /// Определяет список каналов, у которых есть привязанный плагин autonumberRecognition
        /// </summary>
        public static List<Guid> GetAllowedPluginChannels(ISecObjectDescription rootSecObj)
        {
            // Vit channels come first, then LannoNia channels; a channel with both analysts
            // attached appears twice.
            var result = GetPluginChannels(rootSecObj, AnalystVitId);

            var vprChannels = GetPluginChannels(rootSecObj, AnalystLannoNiaId);

            var plateChannels = new List<Guid>(result);
            plateChannels.AddRange(vprChannels);

            return plateChannels;
        }

        /// <summary>
        /// A plain grey picture of the given size, shown where the archive has no frame (091's traffic report previews).
        /// </summary>
        public static BitmapFrame GenerateNoDataImageTemplate(int width, int height)
        {
            var stride = width * 3;
            var pixels = new byte[stride * height];
            for (var i = 0; i < pixels.Length; i++)
                pixels[i] = 0x80;

            var image = BitmapFrame.Create(BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, pixels, stride));
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Создает изображение из текущего видимого окна
        /// </summary>
        /// <param name="frameworkElement">Элемент UI, с которого получается скриншот</param>
        /// <param name="plateEvent">Данные о распознавании, получаем координаты, по ним выделяем только распознанную рамку</param>
        public static BitmapImage GetPlateImage(FrameworkElement frameworkElement, PlateRecognizedEvent plateEvent)
        {
            BitmapImage image = null;

            try
            {
                // Any failure in capture, rectangle or crop is logged and null is returned, so
                // callers must handle a missing image.
                var fullImage = GetScreenshotImage(frameworkElement);
                var rect = GetPlateRecognitionAreaRect(frameworkElement.ActualWidth, frameworkElement.ActualHeight, frameworkElement.Margin, plateEvent);
                image = GetCroppedImage(fullImage, rect);
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Не удалось снять скриншот");
            }

            return image;
        }

        /// <summary>
        /// Прямоугольник той области кадра, в которой найден номер автомобиля.
        /// </summary>
        /// <param name="drawingPanel">Панель рисования прямоугольника</param>
        /// <param name="plateEvent">Данные о распознавании, получаем координаты, по ним выделяем только распознанную рамку</param>
        /// <param name="drawingVisual">Рисуемый прямоугольник</param>
        public static void DrawRectangle(IDrawingPanel drawingPanel, PlateRecognizedEvent plateEvent, DrawingVisual drawingVisual)
        {
            // The panel has no margin, so a zero Thickness is passed and the frame lines up with
            // the panel's own coordinates.
            var rect = GetPlateRecognitionAreaRect(drawingPanel.PanelWidth, drawingPanel.PanelHeight, new Thickness(), plateEvent);
            var pen = new Pen(Brushes.OrangeRed, 3);

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // The visual is added to the panel only the first time; it is redrawn in place on
                // later calls, so the panel never holds duplicates.
                if (AncestorHelper.FindVisualParent<UIElement>(drawingVisual) == null)
                {
                    drawingPanel.AddVisual(drawingVisual);
                }

                dc.DrawRectangle(null, pen, rect);
            }
        }

        /// <summary>
        /// Получение прямоугольника отрисовки для кадра. Координаты из xml переводятся в координаты
        /// по ширине и высоте кадра.
        /// </summary>
        private static Rect GetPlateRecognitionAreaRect(double frameWidth, double frameHeight, Thickness margin, PlateRecognizedEvent plateEvent)
        {
            // L, T, R, B are fractions of the frame size, padded by 10 px on each side. Example:
            // L=0.4, R=0.6, T=0.5, B=0.55 in a 1000x500 frame gives X=390, Y=240, Width=220,
            // Height=45.
            var rect = new Rect
            {
                X = plateEvent.L * frameWidth - 10 + margin.Left,
                Y = plateEvent.T * frameHeight - 10 + margin.Top,
                Width = (plateEvent.R - plateEvent.L) * frameWidth + 20,
                Height = (plateEvent.B - plateEvent.T) * frameHeight + 20
            };

            // The left and top edges are clamped to zero; the width and height are then reduced
            // so that the rectangle does not extend past the right or bottom edge.
            if (rect.X < 0)
            {
                rect.X = 0;
            }

            if (rect.Y < 0)
            {
                rect.Y = 0;
            }

            if (rect.Right > frameWidth + margin.Left)
            {
                rect.Width = Math.Max(0, frameWidth + margin.Left - rect.X);
            }

            if (rect.Bottom > frameHeight + margin.Top)
            {
                rect.Height = Math.Max(0, frameHeight + margin.Top - rect.Y);
            }
            return rect;
        }

        /// <summary>
        /// Получение RenderTargetBitmap из UI-элемента
        /// </summary>
        private static RenderTargetBitmap GetScreenshotImage(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                return null;
            }

            var renderTargetBitmap = new RenderTargetBitmap(
                (int)(frameworkElement.ActualWidth + frameworkElement.Margin.Left),
                (int)(frameworkElement.ActualHeight + frameworkElement.Margin.Top),
                96d,
                96d,
                PixelFormats.Pbgra32);
            renderTargetBitmap.Render(frameworkElement);
            return renderTargetBitmap;
        }

        /// <summary>
        /// Обрезка прямоугольника
        /// </summary>
        private static BitmapImage GetCroppedImage(RenderTargetBitmap fullImage, Rect rect)
        {
            // Fractional values are truncated. CroppedBitmap throws if the rectangle does not fit
            // inside the captured bitmap; GetPlateImage catches that.
            var cropRect = new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
            var croppedBitmap = new CroppedBitmap(fullImage, cropRect);

            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(croppedBitmap));

            // The stream is rewound so that BitmapImage reads the JPEG from the start. It stays
            // open because StreamSource keeps a reference to it.
            var memoryStream = new MemoryStream();
            encoder.Save(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);

            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = memoryStream;
            image.EndInit();
            return image;
        }
    }
}
