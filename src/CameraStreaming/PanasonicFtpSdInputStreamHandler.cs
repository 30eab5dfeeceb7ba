/*
 * Plays back recordings from a camera's SD card over FTP through a native player. OpenStream opens
 * the FTP session and finds the starting folder and file, then starts a worker thread.
 * DownloadFiles walks folders and files in order, downloads each .mp4, attaches its time range and
 * frame offsets, and queues it in clipQueue. PlaybackLoop runs on another thread and takes each
 * clip, plays it through the native player while pumping window messages, then deletes the file.
 * Decoded frames come back through OnFrameData, which pushes them into frameChannel;
 * AdjustFrameTimestamp then sets each frame's time from the clip's offsets.
 */
namespace CameraStreaming
{
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Frames;
    using Gardalor.Frames.Video;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Exceptions;
    using Basic.Logging;
    using MideDor.DevCon.Panasonic.Models.SD;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using StreamHelpers;

    public partial class PanasonicFtpSdInputStreamHandler : FrameStreamBase2
    {
        private readonly ArchiveSubStreamParameters receivingParameters;

        private FtpSession ftpSession;
        private string rootPath;
        /// <summary>
        /// Counts frames delivered for the current clip; it is reset for each clip and used by
        /// AdjustFrameTimestamp as the index into the clip's frame offsets.
        /// </summary>
        private int frameIndex;
        private RecordingClip currentClip;
        private WorkerThread downloadThread;
        private IEnumerable<Tuple<string, DateTime>> folders;
        private IEnumerable<Tuple<string, DateTime>> files;
        /// <summary>
        /// Cursor shared by LoadFileList and DownloadFiles; the lookup helpers find its successor
        /// by reference, so it must be an element of the current sequence.
        /// </summary>
        private Tuple<string, DateTime> currentFolder;
        private Tuple<string, DateTime> currentFile;

        private FrameChannel frameChannel;
        private IntPtr playerHandle;
        private readonly SdFrameDecoder frameDecoder;
        private readonly CorrectDistortionMode correctDistortionMode;
        private readonly StabilizationMode stabilizationMode;
        /// <summary>
        /// The delegates handed to the native player are held in fields so they stay reachable for
        /// as long as the player may call them.
        /// </summary>
        private volatile SdPlayerNative.FrameCallback frameCallback;
        private volatile SdPlayerNative.ErrorCallback errorCallback;
        /// <summary>
        /// Set only in DownloadFiles' finally block; PlaybackLoop keeps running until this is set
        /// and the queue is empty.
        /// </summary>
        private bool downloadFinished;
        /// <summary>
        /// Hand-off between the download thread (producer) and PlaybackLoop (consumer); the
        /// producer waits while more than four clips are queued.
        /// </summary>
        private readonly BoundedQueue<RecordingClip> clipQueue = new BoundedQueue<RecordingClip>(8, false, false);
        private readonly AlarmTriggerSink alarmTriggerSink = new AlarmTrigger();
        /// <summary>
        /// Written by the download thread and read by AdjustFrameTimestamp; while set, frames
        /// stamped before the requested start are dropped.
        /// </summary>
        private bool skipBeforeStart = true;
        private static readonly byte[] PsfmTitle = new byte[] { 0x70, 0x73, 0x66, 0x6D };
        /// <summary>
        /// Clip metadata keyed by a path string, so clips already parsed within the cache lifetime
        /// are not parsed again.
        /// </summary>
        private static readonly ExpiringCache<string, ClipInfo> ClipInfoCache = new ExpiringCache<string, ClipInfo>(60 * 60 * 1000);

        /// <summary>
        /// Создает PanasonicFtpSdInputStreamHandler с заданными параметрами
        /// </summary>
        /// <param name="connectionParameters">Параметры подключения</param>
        /// <param name="receivingParameters">Параметры получения</param>
        public PanasonicFtpSdInputStreamHandler(ConnectionParameters connectionParameters, ArchiveSubStreamParameters receivingParameters)
            : base(connectionParameters, receivingParameters)
        {
            // Stored once here and reused for every player created in PlaybackLoop.
            frameCallback = OnFrameData;
            errorCallback = OnPlaybackError;

            // Keeps only the domain part of the address and passes the full address as the third
            // argument.
            Host = NetworkAddressHelper.GetAddressPart(connectionParameters.Address, Basic.Utils.Network.AddressPart.Domain, connectionParameters.Address);

            this.receivingParameters = receivingParameters;
            var f = connectionParameters.SDVideoCorrectionEnabled || connectionParameters.SDVideoStabilizationEnabled;
            // Each setting becomes mode 1 when enabled and 0 otherwise.
            stabilizationMode = (StabilizationMode)(connectionParameters.SDVideoStabilizationEnabled ? 1 : 0);
            correctDistortionMode = (CorrectDistortionMode)(connectionParameters.SDVideoCorrectionEnabled ? 1 : 0);

            int c, e;
            // With correction or stabilization on, the decoder is built with 640 and 480;
            // otherwise with 1280 and 960.
            if (f)
            {
                c = 640;
                e = 480;
            }
            else
            {
                c = 1280;
                e = 960;
            }

            frameDecoder = new SdFrameDecoder(c, e, 4);
        }

        protected override bool OpenStream(CancellationToken abort)
        {
            // The base result is ignored; failures here come through exceptions from the calls
            // that follow.
            base.OpenStream(abort);

            var folder = FtpFileListing.GetRecordingFolder(Credentials, DeviceSettings.Address, VideoStreamFormats.H264);

            // The FTP port is the external port mapped for 21 instead of 21 itself.
            ftpSession = new FtpSession(Credentials, Host, GetConnectionParameters().ExternalNetworkPortStorage.GetPort(21).PortValue);
            rootPath = string.Format("{0}:/{1}", FtpFileListing.GetDriveName(ftpSession, folder), folder);

            // Must finish before the worker starts, because DownloadFiles reads folders, files,
            // currentFolder and currentFile without locking.
            LoadFileList();

            downloadFinished = false;
            downloadThread = WorkerThread.Start(DownloadFiles, "PanasonicFtpDownloader");

            return true;
        }
        /// <summary>
        /// Удаляет файл video segment.
        /// </summary>
        /// <param name="filePath">Абсолютный путь для удаления</param>
        private void DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory errors are rethrown. Any other delete failure is only logged, so a
                // leftover file does not stop download or playback.
                throw;
            }
            catch (Exception e)
            {
                Logger.LogExceptionWithId(e, string.Format("Failed to delete file: {0}", filePath), "{EC19D295-5F11-4E91-8EDF-69CD4B6E3AEB}");
            }
        }

        /// <summary>
        /// A new native player is created on each call. The loop exits on stop, on cancellation, or
        /// once downloads are finished and the queue is empty; reaching the end always throws
        /// EndOfArchiveException.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken abort)
        {
            frameChannel = new FrameChannel(BufferConverter)
            {
                FrameHandler = AdjustFrameTimestamp
            };

            playerHandle = SdPlayerNative.CreatePlayer(frameCallback, errorCallback);
            SdPlayerNative.SetCorrectDistortion(playerHandle, correctDistortionMode);
            SdPlayerNative.SetStabilization(playerHandle, stabilizationMode);

            while (!IsStopping && !abort.IsCancellationRequested && (!downloadFinished || clipQueue.Count() > 0))
            {
                // Waits up to 1000 for a clip; a null result means nothing arrived, so the loop
                // re-checks its exit conditions.
                currentClip = clipQueue.TryTake(1000);
                if (currentClip is null) { continue; }

                // Signals the download thread, which may be blocked waiting for room in the queue.
                ClipConsumed.Set();
                frameIndex = 0;

                try
                {
                    // Drains queued messages before playback starts, so RunMessageLoop only sees
                    // messages for this clip.
                    PumpMessages();

                    // The clip's start time is passed to the player as text in the form yyyy/MM/dd
                    // HH:mm:ss:fff, e.g. 2020/01/02 03:04:05:060.
                    SdPlayerNative.Play(playerHandle, currentClip.FilePath, currentClip.GetStartTime().ToString("yyyy/MM/dd HH:mm:ss:fff"), 1);

                    RunMessageLoop();
                }
                finally
                {
                    // Stop, a final message drain and the file delete run even when playback
                    // throws, so each clip's file is removed once it has been played.
                    SdPlayerNative.Stop(playerHandle);
                    PumpMessages();
                    DeleteFile(currentClip.FilePath);
                }
            }

            throw new EndOfArchiveException("No fragments for playback");
        }

        private void PumpMessages()
        {
            // Non-blocking: PeekMessage with remove flag 1 takes each pending message off the
            // queue until none are left.
            while (User32.PeekMessage(out User32.Message a, IntPtr.Zero, 0u, 0u, 1u))
            {
                User32.TranslateMessage(ref a);
                User32.DispatchMessage(ref a);
            }
        }

        private void RunMessageLoop()
        {
            while (true)
            {
                // GetMessage blocks until a message arrives and returns 0 for WM_QUIT, which ends
                // the loop.
                if (User32.GetMessage(out User32.Message a, IntPtr.Zero, 0u, 0u) == 0)
                {
                    break;
                }

                User32.TranslateMessage(ref a);
                User32.DispatchMessage(ref a);

                // After dispatching a message with id 0x401, control returns to PlaybackLoop,
                // which stops the player and moves on to the next clip.
                if (a.Msg == 0x401)
                {
                    break;
                }
            }
        }

        private void OnPlaybackError(string file, int err)
        {
            // This one error code is ignored silently; every other code is logged with the file
            // name.
            if (err == -22171239)
            {
                return;
            }

            Logger.LogMessage(string.Format("Error playing MP4 file {0}\r\nc error: {1}", file, err));
        }

        /// <summary>
        /// Called by the native player for each frame. Exceptions are caught and logged so they
        /// never propagate back into the native caller, and frameIndex advances only after a
        /// successful push.
        /// </summary>
        private void OnFrameData(IntPtr data, int length)
        {
            try
            {
                // Разберём тот формат, что у Паны.
                var buffer = frameDecoder.Decode(data);

                frameChannel.Push(buffer, true, alarmTriggerSink);
                frameIndex++;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error processing frame with Panasonic SD card");
            }
        }

        /// <summary>
        /// Finds the marker bytes in PsfmTitle and skips the marker plus 4 more bytes. It then
        /// walks subsections, each with a 2-byte type and a 2-byte size that counts those 4 header
        /// bytes. For type 16 it reads a start and an end, each as a 4-byte Unix second count
        /// (local kind) followed by a 4-byte field whose first byte adds tens of milliseconds. For
        /// example, seconds S followed by byte 37 gives S + 370 ms. Returns false if the marker is
        /// missing, a size is under 4, or no type-16 subsection appears.
        /// </summary>
        private static bool TryReadTimeRange(byte[] data, out DateTime begin, out DateTime end)
        {
            begin = DateTime.MinValue;
            end = DateTime.MinValue;

            var i = ByteSearch.IndexOf(data, PsfmTitle, 0, data.Length);
            if (i == -1)
            {
                Logger.LogMessageWithId("PSFM title search error in UUID section", "{62E96E6A-9B94-459B-81B5-D22595BE5198}");
                return false;
            }

            i += PsfmTitle.Length + 4;

            var timeConverter = new MessageCodec();

            while (i < data.Length)
            {
                var sType = ((FrameLengthParser)timeConverter).ReadUInt16(data, i);
                i += 2;

                var sSize = ((FrameLengthParser)timeConverter).ReadUInt16(data, i) - 4;
                if (sSize < 0)
                {
                    Logger.LogMessageWithId("Negative subsection size in UUID", "{77FCB074-E88D-4D50-9821-FC810659DF6D}");
                    return false;
                }
                i += 2;

                if (sType == 16)
                {
                    var b = UnixTime.ToDateTime(((FrameLengthParser)timeConverter).ReadUInt32(data, i), DateTimeKind.Local);
                    i += 4;
                    begin = b.AddMilliseconds(data[i] * 10.0);
                    i += 4;

                    var eb = UnixTime.ToDateTime(((FrameLengthParser)timeConverter).ReadUInt32(data, i), DateTimeKind.Local);
                    i += 4;
                    end = eb.AddMilliseconds(data[i] * 10.0);

                    return true;
                }
                else
                {
                    // Skips the payload of an unrelated subsection; the size already had its 4
                    // header bytes removed.
                    i += sSize;
                }
            }
            return false;
        }

        /// <summary>
        /// Frame time is the clip start plus the offset at frameIndex, capped at the clip end. For
        /// example, a start of 10:00:00 and offset 0.12 s give 10:00:00.120. Frames past the end of
        /// the offsets array get the end time.
        /// </summary>
        protected void AdjustFrameTimestamp(RawFrame frame)
        {
            if (frameIndex >= currentClip.GetFrameOffsets().Length)
            {
                frame.TimeStamp = currentClip.GetEndTime();
            }
            else
            {
                frame.TimeStamp = currentClip.GetStartTime().Add(currentClip.GetFrameOffsets()[frameIndex]);
                if (frame.TimeStamp > currentClip.GetEndTime())
                {
                    frame.TimeStamp = currentClip.GetEndTime();
                }
            }

            // Dropped frames are not emitted at all, so output begins at the requested start time.
            if (skipBeforeStart && frame.TimeStamp < receivingParameters.StartTime)
            {
                return;
            }

            EmitFrame(frame);
        }

        /// <summary>
        /// Runs on the worker thread as a two-level cursor. When currentFile is null it moves to
        /// the folder after currentFolder, lists that folder's .mp4 files and takes the first one.
        /// Otherwise it downloads and queues currentFile. It stops when there are no more folders
        /// or when cancellation is requested, and always sets downloadFinished on exit.
        /// </summary>
        private void DownloadFiles(ThreadContext thread)
        {
            try
            {
                skipBeforeStart = true;

                var cts = thread.Token;
                while (!cts.IsCancellationRequested)
                {
                    if (currentFile is null)
                    {
                        //Получаем папку
                        currentFolder = SequenceHelper.ElementAfter(folders, IsCurrentFolder);
                        // No later folder means the archive is used up; breaking out leads to
                        // downloadFinished being set.
                        if (currentFolder is null) break;

                        //Получаем список всех файлов в папке
                        files = FtpFileListing.GetFiles(ftpSession, string.Format("{0}/{1}", rootPath, currentFolder.Item1), ".mp4", false);

                        //Берем первый видео файл.
                        currentFile = files.FirstOrDefault();
                        // An empty folder leaves currentFile null, so the next pass moves straight
                        // on to the following folder.
                        continue;
                    }

                    try
                    {
                        var filePath = string.Empty;
                        // Used only as the cache key.
                        var path = rootPath + currentFolder.Item1 + currentFile.Item1;
                        // On a cache hit the factory does not run, so filePath stays empty and the
                        // file is downloaded below.
                        var entry = ClipInfoCache.GetOrAdd(path, (out bool cacheable) =>
                        {
                            filePath = ftpSession.DownloadFile(rootPath, currentFolder.Item1, currentFile.Item1);

                            ReadClipInfo(filePath, currentFile.Item2, out var value);
                            cacheable = true;

                            return value;
                        });

                        if (string.IsNullOrEmpty(filePath))
                        {
                            filePath = ftpSession.DownloadFile(rootPath, currentFolder.Item1, currentFile.Item1);
                        }

                        // A clip that ends before the requested start is deleted and skipped while
                        // a later file or folder exists. The last available clip is kept anyway,
                        // and skipping stops so it is still played.
                        if (skipBeforeStart && entry.endTime < receivingParameters.StartTime)
                        {
                            if (SequenceHelper.ElementAfter(files, IsCurrentFile) != null || SequenceHelper.ElementAfter(folders, IsSameFolder) != null)
                            {
                                DeleteFile(filePath);
                                // The finally block still runs, so the cursor advances to the next
                                // file.
                                continue;
                            }
                            skipBeforeStart = false;
                        }

                        // Back-pressure: blocks while more than four clips are waiting, waking
                        // whenever PlaybackLoop takes a clip or the thread is cancelled.
                        while (clipQueue.Count() > 4 && !cts.IsCancellationRequested)
                        {
                            WaitHandle.WaitAny(new WaitHandle[] { ClipConsumed, cts.WaitHandle });
                        }

                        var clip = new RecordingClip
                        {
                            FilePath = filePath
                        };
                        clip.SetStartTime(entry.startTime);
                        clip.SetEndTime(entry.endTime);
                        clip.SetFrameOffsets(entry.frameOffsets);
                        clipQueue.Add(clip);
                    }
                    catch (Exception spe)
                    {
                        // A failure on one file is logged and the loop moves on to the next file.
                        Logger.LogException(spe, "Presumably Parc Error MP4 File");
                    }
                    finally
                    {
                        // Advances in every case; when there is no next file it becomes null,
                        // which sends the next pass to the next folder.
                        currentFile = SequenceHelper.ElementAfter(files, IsSameFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error in the stream of receiving MP4 files");
            }
            finally
            {
                // Lets PlaybackLoop end once it has drained the queue, including after a failure.
                downloadFinished = true;
            }
        }

        /// <summary>
        /// Получает список файлов через FTP Клиент
        /// </summary>
        private void LoadFileList()
        {
            // An empty or missing folder list throws, which makes OpenStream fail before the
            // worker starts.
            folders = FtpFileListing.GetFolders(ftpSession, rootPath);
            if (folders is null || !folders.Any())
            {
                throw new EmptySequenceException("No folder with video files found");
            }

            // The starting folder is chosen by the requested start time instead of the first
            // folder.
            currentFolder = FtpFileListing.FindFolder(folders, receivingParameters.StartTime);
            files = FtpFileListing.GetFiles(ftpSession, string.Format("{0}/{1}", rootPath, currentFolder.Item1), ".mp4", false);
            if (files is null)
            {
                throw new EmptySequenceException("No video file found");
            }

            // If no file is found, currentFile stays null and DownloadFiles begins with the next
            // folder.
            currentFile = FindFileForTime(files, receivingParameters.StartTime);
        }

        private bool IsCurrentFolder(Tuple<string, DateTime> a)
        {
            return ReferenceEquals(a, currentFolder);
        }

        private bool IsCurrentFile(Tuple<string, DateTime> a)
        {
            return ReferenceEquals(a, currentFile);
        }

        private bool IsSameFolder(Tuple<string, DateTime> a)
        {
            return ReferenceEquals(a, currentFolder);
        }

        private bool IsSameFile(Tuple<string, DateTime> a)
        {
            return ReferenceEquals(a, currentFile);
        }

        /// <summary>
        /// Mutable clip record built by DownloadFiles and read by PlaybackLoop and
        /// AdjustFrameTimestamp.
        /// </summary>
        private class RecordingClip
        {
            private DateTime startTime;
            private DateTime endTime;
            private TimeSpan[] frameOffsets;

            public DateTime GetStartTime()
            {
                return startTime;
            }

            public void SetStartTime(DateTime value)
            {
                startTime = value;
            }

            public DateTime GetEndTime()
            {
                return endTime;
            }

            public void SetEndTime(DateTime value)
            {
                endTime = value;
            }

            public TimeSpan[] GetFrameOffsets()
            {
                return frameOffsets;
            }

            public void SetFrameOffsets(TimeSpan[] value)
            {
                frameOffsets = value;
            }

            public string FilePath { get; set; }
        }

        /// <summary>
        /// The cached metadata for one file: its time range and the offsets of its frames from the
        /// start.
        /// </summary>
        private struct ClipInfo
        {
            public DateTime startTime;
            public DateTime endTime;
            public TimeSpan[] frameOffsets;
        }
    }
}
