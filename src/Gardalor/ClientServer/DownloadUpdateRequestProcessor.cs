/*
 * Streams an update file to the client in chunks of at most 128 KiB. _ValidateRequestSafe resolves
 * the file path from the requested update type, and _Initialize opens that path, so validation
 * must run first. Each _PrepareDataForSending call reads one chunk and enqueues a FileChunk
 * carrying its bytes, offset and the total file size. A read that returns zero bytes sets the done
 * flag, and _Release closes the file.
 */
using System;
using System.IO;
using Gardalor.Config;
using Gardalor.Queues;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    internal class DownloadUpdateRequestProcessor : StreamedRequestProcessor<DownloadUpdateRequest, FileChunk>
    {
        /// <summary>
        /// 131072 bytes is 128 KiB, which is the most one FileChunk can carry.
        /// </summary>
        private const int MaxChunkSize = 131072;
        private int _curOffset;
        private byte[] _readBuf;
        private string _filePath;
        private FileStream _fs;
        private readonly DataQueue<FileChunk> _queue;
        private bool _workDone;

        public override string ToString() => nameof(DownloadUpdateRequestProcessor);

        public DownloadUpdateRequestProcessor()
        {
                _queue = new DataQueue<FileChunk>(2, false, false);
                queueReader = _queue;
                MaxSentObjects = 2;
        }

        protected override void _Initialize(DownloadUpdateRequest request)
        {
            // _filePath is set only by _ValidateRequestSafe. FileShare.Read lets other readers
            // open the same update while it is being sent.
            _fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            // An empty file is rejected here, so every stream this processor sends has at least
            // one non-empty chunk.
            if (_fs.Length < 1)
            {
                throw new GardalorException("Размер файла равен нулю.");
            }
            _readBuf = new byte[MaxChunkSize];
        }

        protected override void _PrepareDataForSending(DownloadUpdateRequest request)  
        {
            var actuallyRead = _fs.Read(_readBuf, 0, MaxChunkSize);
            if (actuallyRead == 0)
            {
                _workDone = true;
                return;
            }
            
            // A fresh array is needed because _readBuf is reused by the next read and would
            // overwrite chunks still waiting in the queue. For example, a 300000-byte file gives
            // chunks of 131072 bytes at offset 0, 131072 bytes at offset 131072 and 37856 bytes at
            // offset 262144; the fourth read returns 0 and sets _workDone.
            var chunk = new byte[actuallyRead];
            Buffer.BlockCopy(_readBuf, 0, chunk, 0, actuallyRead);
            var fileChunk = new FileChunk { Chunk = chunk, FileSize = _fs.Length, Offset = _curOffset };
            _curOffset += actuallyRead;
            _queue.Enqueue(fileChunk);
        }

        protected override bool _WorkDone => _workDone;

        protected override void _Release()
        {
            _fs?.Close();
        }

        protected override Exception _ValidateRequestSafe(DownloadUpdateRequest request)
        {
            // Получаем путь к нужному обновлению
            _filePath = AutoUpdateChecker.GetUpdatePath(request.UpdateType);

            // A null or empty path means no update exists for this type, so the error is returned
            // rather than thrown.
            if (string.IsNullOrEmpty(_filePath))
                return new ServerRequestErrorException(global::Localization.Strings.Common.MsgFileNotExists);

            return null;
        }
    }
}
