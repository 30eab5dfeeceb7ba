/*
 * Connects to one FTP host and port to list directory names, parse detailed listings into name and
 * timestamp pairs sorted oldest first, and download files into a per-host temp folder. Sessions
 * that resolve to the same address share one static UsageCounter, which is both a reference count
 * and the lock every request takes, so operations against one server run one at a time across all
 * sessions. The constructor adds or increments the counter and Dispose decrements it; once the
 * count hits zero the entry is removed, and any later list or download call for that address
 * throws KeyNotFoundException.
 */
using System;
using System.IO;
using System.Net;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using PanasonicWearableStorage = MideDor.DevCon.Panasonic.Models.SD;

namespace CameraStreaming
{
    public class FtpSession : IDisposable
    {
        private readonly string ftpAddress;
        private readonly NetworkCredential credential;

        private FtpWebRequest request = null;
        private FtpWebResponse response = null;
        private Stream responseStream = null;
        private readonly string localFolder;

        private bool disposed = false;
        /// <summary>
        /// 32 KB copy buffer reused by every DownloadFile call on this instance; the per-address
        /// lock keeps those calls from overlapping.
        /// </summary>
        private readonly byte[] buffer = new byte[0x8000];
        /// <summary>
        /// Keyed by the built FTP address; the dictionary itself is the lock for adding, reading
        /// and removing entries.
        /// </summary>
        private static readonly Dictionary<string, UsageCounter> UsageCounters = new Dictionary<string, UsageCounter>();

        public FtpSession(NetworkCredential credential, string host, int port)
        {
            // Full path to FTP server:
            ftpAddress = StreamHelpers.FtpAddress.Build(host, port);
            // Credentials:
            this.credential = credential;
            // local folder for downloaded files
            localFolder = Path.Combine(Path.GetTempPath(), "PanasonicWearableStorage", StreamHelpers.NetworkAddressHelper.ToFolderName(host));

            // Sessions for the same host can be created on different threads, so the
            // check-then-add must be atomic.
            lock (UsageCounters)
            {
                if (!UsageCounters.ContainsKey(ftpAddress))
                {
                    // A new counter starts at 1, covering this session.
                    UsageCounters.Add(ftpAddress, new UsageCounter());
                }
                else
                {
                    UsageCounters[ftpAddress].ReferenceCount++;
                }
            }

            if (!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }
        }

        ~FtpSession()
        {
            try { this.Dispose(); }
            catch (Exception exception) { StreamHelpers.Logger.LogException(exception, "{BED79758-81BF-492F-ABBE-F98959B7B2A5}"); }
        }

        public string GetHost()
        {
            return ftpAddress;
        }

        /// <summary>
        /// The request is kept in a field so Dispose can abort it; binary, passive and keep-alive
        /// mode apply to every call, each with 15 second timeouts.
        /// </summary>
        private void CreateRequest(string address)
        {
            request = (FtpWebRequest)WebRequest.Create(address);
            request.Credentials = credential;
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Timeout = 15000;
            request.ReadWriteTimeout = 15000;
        }

        private UsageCounter GetUsageCounter()
        {
            lock (UsageCounters)
            {
                return UsageCounters[ftpAddress];
            }
        }

        public IEnumerable<string> ListNames(string folder)
        {
            // Locking the shared counter rather than this instance serializes requests from every
            // session on the same address.
            lock (GetUsageCounter())
            {
                CreateRequest(ftpAddress + "/" + folder);

                request.Method = WebRequestMethods.Ftp.ListDirectory;

                using (response = (FtpWebResponse)request.GetResponse())
                {
                    using (responseStream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        List<string> result = new List<string>();
                        while (!reader.EndOfStream)
                        {
                            result.Add(reader.ReadLine());
                        }
                        return result;
                    }
                }
            }
        }

        private string BuildListingPattern(PanasonicWearableStorage.DirectoryContentType contentType)
        {
            // For a listing line like "03-15-21  10:42AM   123456 clip.mp4", the file pattern
            // captures timestamp "03-15-21  10:42AM" and name "clip.mp4"; the folder pattern needs
            // "<DIR>" where the size sits, so each call returns only one kind of entry, and names
            // stop at the first whitespace.
            return @"(?<timestamp>\d{1,2}-\d{1,2}-\d{1,2}\s+\d{1,2}:\d{1,2}\w{1,2})\s+" + (((int)contentType == (int)PanasonicWearableStorage.DirectoryContentType.Folder) ? "<DIR>" : @"\d{1,}") + @"\s+(?<name>\S{1,})";
        }

        public IEnumerable<Tuple<string, DateTime>> ListDetailed(string folder, PanasonicWearableStorage.DirectoryContentType contentType)
        {
            lock (GetUsageCounter())
            {
                CreateRequest(ftpAddress + "/" + folder);

                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                using (response = (FtpWebResponse)request.GetResponse())
                {
                    using (responseStream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(responseStream))
                    {
                        Regex regex = new Regex(this.BuildListingPattern(contentType), RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        MatchCollection matches = regex.Matches(reader.ReadToEnd());

                        var result = new List<Tuple<string, DateTime>>();
                        var culture = new CultureInfo("en-US");

                        foreach (Match match in matches)
                        {
                            // The en-US culture makes month-day-year order and the AM/PM suffix
                            // parse; the result is then marked as local time.
                            DateTime timestamp = Convert.ToDateTime(match.Groups["timestamp"].Value, culture);
                            result.Add(new Tuple<string, DateTime>(match.Groups["name"].Value, DateTime.SpecifyKind(timestamp, DateTimeKind.Local)));
                        }
                        // Ascending order puts the oldest entry first; List.Sort is unstable, so
                        // entries with equal timestamps have no fixed order.
                        result.Sort((x, y) => DateTime.Compare(x.Item2, y.Item2));
                        return result;
                    }
                }
            }
        }

        public string DownloadFile(string rootFolder, string folder, string fileName)
        {
            lock (GetUsageCounter())
            {
                // With rootFolder "DCIM", folder "100" and fileName "a.mp4" the request goes to
                // the host address plus "/DCIM/100/a.mp4".
                string address = string.Format("{0}/{1}/{2}", rootFolder, folder, fileName);

                CreateRequest(ftpAddress + "/" + address);

                request.Method = WebRequestMethods.Ftp.DownloadFile;

                using (response = (FtpWebResponse)request.GetResponse())
                {
                    var targetFolder = Path.Combine(localFolder, folder);

                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }

                    // A random name with a forced .mp4 extension means repeated downloads of the
                    // same remote file never overwrite each other; the caller only learns the
                    // local path from the return value.
                    var filePath = Path.Combine(targetFolder, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".mp4");

                    using (responseStream = response.GetResponseStream())
                    using (FileStream fileStream = File.Create(filePath))
                    {
                        int read;
                        // Copies until Read returns 0, writing only the bytes actually read in
                        // each pass.
                        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStream.Write(buffer, 0, read);
                        }
                    }

                    return filePath;
                }
            }
        }

        public void Dispose()
        {
            // Called before the disposed check, so the finalizer is suppressed even on repeated
            // Dispose calls.
            GC.SuppressFinalize(this);

            if (disposed) { return; }
            disposed = true;

            var removed = false;

            lock (UsageCounters)
            {
                UsageCounter counter = UsageCounters[ftpAddress];
                counter.ReferenceCount--;

                // Only the last session for an address removes the entry and aborts its
                // outstanding request.
                if (counter.ReferenceCount == 0)
                {
                    UsageCounters.Remove(ftpAddress);
                    removed = true;
                }
            }

            if (removed && request != null)
            {
                request.Abort();
                request = null;
            }
        }

        /// <summary>
        /// A reference type, so one instance can serve as a lock target and be incremented in place
        /// through the dictionary.
        /// </summary>
        private class UsageCounter
        {
            public int ReferenceCount = 1;
        }
    }
}
