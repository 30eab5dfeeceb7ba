/*
 * Fetches an archived video frame near a given time and returns the part of it inside a fractional
 * crop rectangle, with all callers sharing one queue. Each call starts its archive lookup at once,
 * stores the pending task in a dictionary under a fresh id, and pushes that id onto a stack, so
 * the newest request sits on top. Callers then loop, up to four at a time holding the semaphore.
 * Each pops the top id, and only the owner of that id removes and awaits its lookup; the others
 * push it back and wait briefly before trying again.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using ArchiveFrameSearchDirection = Gardalor.Archiving.FrameSearchDirection;

namespace FaceRecognition.Client.Common
{
    internal class CroppedPhotoDownloader
    {
        private const int MaxConcurrentTaskCount = 4;
        private const int ErrorDelayMs = 100;
        private const int EventTimeWindowSec = 2;

        /// <summary>
        /// The Lazy is read right away by Instance, so the single shared downloader is built when
        /// the class is initialized.
        /// </summary>
        private static readonly Lazy<CroppedPhotoDownloader> LazyInstance = new Lazy<CroppedPhotoDownloader>(
            () => new CroppedPhotoDownloader());

        public static readonly CroppedPhotoDownloader Instance = LazyInstance.Value;

        /// <summary>
        /// Ids of waiting requests, last in first out: a request made later is served before older
        /// ones that are still waiting.
        /// </summary>
        private readonly ConcurrentStack<Guid> _taskIdStack;
        private readonly ConcurrentDictionary<Guid, Task<ArchiveFoundVideoFrame>> _tasks;
        private readonly SemaphoreSlim _semaphoreSlim;

        private CroppedPhotoDownloader()
        {
            _taskIdStack = new ConcurrentStack<Guid>();
            _tasks = new ConcurrentDictionary<Guid, Task<ArchiveFoundVideoFrame>>();
            _semaphoreSlim = new SemaphoreSlim(MaxConcurrentTaskCount);
        }

        public async Task<ImageData> FindCroppedPhotoAsync(
            IPluginClientToolSet pluginToolSet,
            Guid srcId,
            DateTime time,
            ISquareRect cropRect,
            CancellationToken token)
        {
            Guid taskId = Guid.NewGuid();
            var task = pluginToolSet.ArchiveEventsReader.FindPrevArchiveFrameAsync(srcId, time, ArchiveFrameSearchDirection.Precise);
            if (!_tasks.TryAdd(taskId, task))
                throw new ArgumentException($"Task with id {taskId} already exists");
            _taskIdStack.Push(taskId);
            bool retry = true;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    bool acquired = false;
                    try
                    {
                        await _semaphoreSlim.WaitAsync(token);
                        acquired = true;
                        // Nothing to pop because another caller holds the top id right now: loop
                        // again after the delay.
                        if (!_taskIdStack.TryPop(out Guid popId))
                            continue;
                        if (popId != taskId)
                        {
                            // An id whose entry is gone belonged to a cancelled request, so it is
                            // dropped rather than pushed back.
                            if (_tasks.ContainsKey(popId))
                                _taskIdStack.Push(popId);
                            continue;
                        }

                        // From here the result is final either way, so the finally block must not
                        // add the retry delay.
                        retry = false;
                        if (_tasks.TryRemove(popId, out var task2))
                        {
                            var res = await task2;
                            // Frames more than two seconds from the requested time are rejected:
                            // asking for 12.0 s and getting a frame at 14.5 s gives a 2.5 s gap
                            // and null.
                            if (!res.FrameTime.HasValue ||
                                Math.Abs((res.FrameTime.Value - time).TotalSeconds) > EventTimeWindowSec)
                                return null;
                            var img = CreateCroppedImage(
                                res.Width,
                                res.Height,
                                res.Bytes,
                                res.Stride,
                                cropRect);
                            return img;
                        }
                        return null;
                    }
                    finally
                    {
                        if (acquired)
                            _semaphoreSlim.Release();
                        if (retry)
                            await Task.Delay(ErrorDelayMs, token);
                    }
                }

                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // Drops the pending lookup so a cancelled request leaves no entry behind; its id
                // may still be on the stack, and other callers then pop it and drop it.
                _tasks.TryRemove(taskId, out _);
                throw;
            }

            return null;
        }

        private static ImageData CreateCroppedImage(int width, int height, byte[] bytes, int stride, ISquareRect rect)
        {
            // Frame bytes are read as 24 bits per pixel with the given row stride; the crop
            // rectangle holds fractions of the frame, so X 0.25 on a 1920-wide frame starts at
            // pixel 480.
            var img = new ImageData(width, height, bytes, DateTime.MinValue, 24, stride);
            var cropRect = new Rectangle(
                (int) (rect.X * width),
                (int) (rect.Y * height),
                (int) (rect.W * width),
                (int) (rect.H * height));
            return img.Crop(cropRect);
        }
    }
}
