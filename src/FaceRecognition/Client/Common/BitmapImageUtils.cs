using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Gardalor;
using Microsoft.Win32;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// The face database's photos from files (a new record, a record's added or replaced photo): the file chosen in an
    /// open dialog, decoded whole; an empty name or null when the dialog is cancelled or the file is no image.
    /// </summary>
    internal static class BitmapImageUtils
    {
        private const string ImageFilesFilter = "*.jpg;*.jpeg;*.png;*.bmp|*.jpg;*.jpeg;*.png;*.bmp";

        public static string TryGetPhotoFileName(bool checkFileExists)
        {
            var dialog = new OpenFileDialog { Filter = ImageFilesFilter, CheckFileExists = checkFileExists, Multiselect = false };
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        public static BitmapFrame TryGetPhotoFromFile(bool checkFileExists)
        {
            var fileName = TryGetPhotoFileName(checkFileExists);
            return fileName == string.Empty ? null : TryGetPhotoFromFile(fileName);
        }

        public static BitmapFrame TryGetPhotoFromFile(string fileName)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    frame.Freeze();
                    return frame;
                }
            }
            catch (Exception e)
            {
                LogManager.LogException(e, "Failed to read the photo " + fileName);
                return null;
            }
        }
    }

    /// <summary>A record's photo saved as JPEG where the user chooses, named after the person.</summary>
    internal static class FacePhotoExporter
    {
        public static async Task ExportPhotoAsync(BitmapSource image, string photoName)
        {
            var dialog = new SaveFileDialog { FileName = photoName.Trim() + ".jpg", Filter = "*.jpg|*.jpg", DefaultExt = ".jpg" };
            if (image == null || dialog.ShowDialog() != true)
                return;
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                encoder.Save(memory);
                bytes = memory.ToArray();
            }
            using (var file = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await file.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }
}
