/*
 * Creates and extracts zip archives with DotNetZip. File lists and folders are written to disk,
 * archives on disk are extracted to a folder, and lists of named byte arrays are packed into and
 * unpacked from an in-memory zip. SaveFileList and SaveFilesAsync both end in SaveFiles; the async
 * one runs it on a long-running task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Ionic.Zip;
using Ionic.Zlib;

using Gardalor.Util.ZipHelper;

internal class ZipArchiver : IEventBus
{
    #region Save file List
    public void SaveFileList(IEnumerable<string> files, string outputFileFullPath)
    {
        if (String.IsNullOrWhiteSpace(outputFileFullPath)) throw new ArgumentException("outputFileFullPath");
        SaveFiles(files, outputFileFullPath);
    }
    #endregion

    #region Save folder
    public void ZipDirectory(string directoryPath, string outputPath)
    {
        using (var zip = new ZipFile())
        {
            // Favours speed over compression ratio for whole folders.
            zip.CompressionLevel = CompressionLevel.BestSpeed;
            zip.AddDirectory(directoryPath);
            zip.Save(outputPath);
        }
    }
    #endregion

    #region Save file in folder
    public async Task SaveFilesAsync(IEnumerable<string> files, string outputPath)
    {
        await Task.Factory.StartNew(() => { SaveFiles(files, outputPath); }, TaskCreationOptions.LongRunning);
    }
    #endregion

    #region Extract
    public void Unzip(string zipPath, string targetDirectory)
    {
        // Entry names are read as UTF-8, and existing files in the target are overwritten without
        // prompting.
        using (ZipFile zip = new ZipFile(zipPath, Encoding.UTF8)) { zip.ExtractAll(targetDirectory, ExtractExistingFileAction.OverwriteSilently); }
    }
    #endregion

    #region Zip items
    public byte[] Zip(List<ZipItem> zipItems)
    {
        #region Checks

        if (zipItems == null) throw new ArgumentNullException("zipItems");
        // An empty list is rejected, so the method never returns an archive with no entries.
        if (zipItems.Count < 1) throw new ArgumentOutOfRangeException("zipItems");

        #endregion


        using (var memZip = new MemoryStream())
        {
            using (ZipFile zipFile = new ZipFile())
            {
                var streamsToDispose = new List<MemoryStream>();
                try
                {
                    foreach (var zipItem in zipItems)
                    {
                        // The streams stay open until after Save, because DotNetZip reads entry
                        // streams only when the archive is written; the finally block disposes
                        // them afterwards.
                        var memoryStream = new MemoryStream(zipItem.Data);
                        streamsToDispose.Add(memoryStream);
                        zipFile.AddEntry(zipItem.Name, memoryStream);
                    } //duplicate names are not allowed
                    zipFile.Save(memZip);
                    return memZip.ToArray();
                }
                finally
                {
                    foreach (var str in streamsToDispose) using (str) { }
                }
            }
        }
    }

    public List<ZipItem> UnzipItems(byte[] zippedBytes)
    {
        var result = new List<ZipItem>();
        using (var memZip = new MemoryStream(zippedBytes))
        {
            using (ZipFile zf = ZipFile.Read(memZip))
            {
                foreach (ZipEntry zipEntry in zf)
                {
                    using (var memStream = new MemoryStream())
                    {
                        zipEntry.Extract(memStream);
                        // Each entry is extracted into a fresh buffer, and the item keeps the
                        // entry's name, including any folder path inside the archive.
                        result.Add(new ZipItem(memStream.ToArray(), zipEntry.FileName));
                    }
                }
            }
        }
        return result;
    }
    #endregion

    #region Private methods
    private static void SaveFiles(IEnumerable<string> files, string outputPath)
    {
        using (var zip = new ZipFile())
        {
            // With preserveDirHierarchy false and an empty archive folder, every file is placed at
            // the archive root under its bare file name.
            zip.AddFiles(files, false, String.Empty); //duplicate names are not allowed
            zip.Save(outputPath);
        }
    }
    #endregion
}
