/*
 * Helpers for the face-recognition client that find channels with a given analyst attached and
 * turn user-chosen image files into frames. TryGetPhotosFromFiles is a lazy iterator: its file
 * dialog and each crop dialog open only as the caller enumerates. Each file is loaded, converted
 * to Bgr24 and passed to GetCroppedBitmap, which shows a region selector and returns either the
 * cropped area or the whole image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Gardalor;
using FaceRecognition.Client.Common;
using Localization.Strings;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace FaceRecognition.Client.Common
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;
    internal class FaceUtils
    {
        public static readonly Guid CognitecAnalystId = new Guid("a202c213-5e53-4ba0-93a3-a761274bcba8");
        public static readonly Guid ThreeDiViAnalystId = new Guid("90CCBB3C-1394-4C55-AF89-C160679F05D0");

        /// <summary>
        /// Walks every channel description under the root security object and collects the ids of
        /// those whose attached analysts include analystId, so the result is an empty list when
        /// none match.
        /// </summary>
        public static List<Guid> GetFaceAnalystChannels(IPluginClientToolSet pluginToolSet, Guid analystId)
        {
            var channels = pluginToolSet.ConfigReader.RootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var list = new List<Guid>();
            foreach (var channel in channels)
            {
                if (channel.AttachedAnalysts.Contains(analystId))
                {
                    Guid channelId = ((ISecObjectOrChanelDescription)channel).Id;
                    list.Add(channelId);
                }
            }
            return list;
        }
        public static IEnumerable<BitmapFrame> TryGetPhotosFromFiles()
        {
            var dlg0 = new OpenFileDialog
            {
                Multiselect = true,
                FileName = "",
                // ReSharper disable once StringLiteralTypo
                DefaultExt = ".jpg", 
                      // ReSharper disable once StringLiteralTypo                          
                Filter = FaceRecognitionPlugin.AllPictures 
                         // ReSharper disable once StringLiteralTypo
                         + " (*.jpg;*.jpeg;*.bmp;*.png)|*.jpg;*.jpeg;*.bmp;*.png", 
                Title = FaceRecognitionPlugin.Choose
            };

            // If ShowDialog throws, result stays null, so the exception is logged and the
            // enumeration ends with no frames.
            bool? result = null;
            try
            {
                result = dlg0.ShowDialog();
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, string.Empty);
            }
            if (result != true)
                yield break;

            // Files are handled in the order given, and each file's crop dialog finishes before
            // the next file is loaded.
            foreach (var fileName in dlg0.FileNames)
            {
                BitmapImage srcImage;

                try
                {
                    srcImage = new BitmapImage(new Uri(fileName));
                }
                catch (Exception)
                {
                    MessageBox.Show(string.Format(FaceRecognitionPlugin.ErrorLoad, Path.GetFileName(fileName)), FaceRecognitionPlugin.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // A load failure stops the whole enumeration: frames already yielded stay with
                    // the caller, and the remaining files are skipped.
                    yield break;
                }
                // Converting to Bgr24 gives every returned frame the same pixel format, whatever
                // the source format was.
                var bitmapFrame = GetCroppedBitmap(new FormatConvertedBitmap(srcImage, PixelFormats.Bgr24, null, 0));
                yield return bitmapFrame;
            }
        }

        /// <summary>
        /// If the region dialog is not confirmed with true, the uncropped image is returned
        /// instead.
        /// </summary>
        private static BitmapFrame GetCroppedBitmap(BitmapSource bmpSrc)
        {
            var form = new RegionSelector { Title = FaceRecognitionPlugin.SelectFace };
            form.SetCurrentFrame(bmpSrc);
            var result = form.ShowDialog();
            if (result == true)
            {
                // The selection is scaled by the pixel size, so it is read as fractions of the
                // image. For example, Left 0.25 on an 800-pixel-wide image gives x = 200, and the
                // casts truncate any fractional pixels.
                return BitmapFrame.Create(new CroppedBitmap(bmpSrc, new Int32Rect((int) (form.Value.Left * bmpSrc.PixelWidth),
                    (int)(form.Value.Top * bmpSrc.PixelHeight),
                    (int)(form.Value.Width * bmpSrc.PixelWidth),
                    (int)(form.Value.Height * bmpSrc.PixelHeight))));
            }
            return BitmapFrame.Create(bmpSrc);
        }
    }
}
