using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Decoders.Windows.Format.NMjpeg
{
    /// <summary>
    /// Разделяемый буфер.
    /// 
    /// Если никто не прочитал, то запись даёт исключение
    /// Если еще никто не записал, то чтение дает исключение
    /// Если был получен какой-либо объект то перезапись снова разрешена
    /// 
    /// </summary>
    /// <typeparam name="T">тип объекта для передачи через шаред</typeparam>
    public class SharedBuffer<T> : IDisposable 
    {
        private readonly SharedBufferDirection _direction;

        private EventWaitHandle _waitHandleForWriting;

        private EventWaitHandle _waitHandleForReading;

        private MemoryMappedFile _memoryMappedFile;

        private byte[] _internalBuffer;

        public SharedBuffer(string globalName, SharedBufferDirection direction, long capacityInBytes)
        {
            _direction = direction;

            // Both events are auto-reset and start unsignalled. "_w" means data is ready and "_r"
            // means the reader is done, and each wait consumes one signal.
            if (direction == SharedBufferDirection.Writing)
            {
                _waitHandleForWriting = CreateWaitHandle(globalName + "_w", false);
                _waitHandleForReading = CreateWaitHandle(globalName + "_r", false);
            }
            else
            {
                _waitHandleForWriting = OpenWaitHandle(globalName + "_w");
                _waitHandleForReading = OpenWaitHandle(globalName + "_r");
            }

            // Both sides call CreateOrOpen with the same name, so the mapping exists no matter
            // which side gets here first. Capacity has to cover the serialized object, or the
            // 4-byte length prefix plus the data.
            _memoryMappedFile = MemoryMappedFile.CreateOrOpen(globalName, capacityInBytes);
            if (_memoryMappedFile == null)
            {
                throw new Exception("E12E47C6-1F7F-41CB-AFB0-8D77E5C660E0");
            }
        }

        private static EventWaitHandle CreateWaitHandle(string globalName, bool initialState)
        {
            EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
            // Everyone gets Modify and Synchronize so that a reader running under another account
            // can open, set and wait on events in the Global namespace.
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
                AccessControlType.Allow);
            securitySettings.AddAccessRule(rule);


            bool isCreated;
            EventWaitHandle outObject = new EventWaitHandle(initialState, EventResetMode.AutoReset, "Global" + "\\" + globalName,
                out isCreated, securitySettings);

            // An event that already exists is an error here. That stops a second writer from
            // sharing the same name.
            if (!isCreated)
            {
                outObject.Dispose();
                throw new Exception("45760E31-6D95-44E4-BD48-D91DC1CBE1DF");
            }

            return outObject;
        }

        private static EventWaitHandle OpenWaitHandle(string globalName)
        {
            return EventWaitHandle.OpenExisting("Global" + "\\" + globalName);
        }

        /// <summary>
        /// Записывает объект в буфер. Блокируется пока другой объект читает.
        /// </summary>
        /// <param name="element">объект для записи</param>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        public void Write(T element, int timeOutMs)
        {
            if (_direction == SharedBufferDirection.Reading)
                throw new System.MemberAccessException();

            try
            {
                using (var stream = _memoryMappedFile.CreateViewStream())
                {
                    BinarySerializer.Serialize(stream, element);
                }
            }
            finally
            {
                // The reader is signalled even if serialization throws, so it wakes up and fails
                // on the data instead of waiting out its full timeout.
                _waitHandleForWriting.Set();
            }

            // When this times out, the data stays in the mapping with "_w" still set. A reader
            // that comes late can still take it, and the next Write overwrites it.
            if (!_waitHandleForReading.WaitOne(timeOutMs))
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Записывает объект в буфер. Блокируется пока другой объект читает
        /// </summary>
        /// <param name="element">массив</param>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        public void WriteBytes(byte[] element, int timeOutMs)
        {
            WriteBytes(element, 0, element.Length, timeOutMs);
        }

        /// <summary>
        /// Записывает объект в буфер. Блокируется пока другой объект читает
        /// </summary>
        /// <param name="element">массив</param>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        public void WriteBytes(byte[] element, int offset, int count, int timeOutMs)
        {
            if (_direction == SharedBufferDirection.Reading)
                throw new System.MemberAccessException();

            try
            {
                using (var stream = _memoryMappedFile.CreateViewStream())
                {
                    // The layout is a 4-byte length followed by the payload. For example, count =
                    // 1000 writes 1004 bytes, and ReadLength on the other side expects exactly
                    // this prefix.
                    byte[] lenBytes = BitConverter.GetBytes(count);

                    stream.Write(lenBytes, 0, lenBytes.Length);
                    stream.Write(element, offset, count);
                }
            }
            finally
            {
                _waitHandleForWriting.Set();
            }

            if (!_waitHandleForReading.WaitOne(timeOutMs))
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Считывает объект из буфера, блокируется пока никто не записал 
        /// </summary>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        public T Read(int timeOutMs)
        {
            if (_direction == SharedBufferDirection.Writing)
                throw new System.MemberAccessException();
            
            // This blocks until a writer has set "_w". Because the event is auto-reset, each
            // written block is picked up by only one reader.
            if (!_waitHandleForWriting.WaitOne(timeOutMs))
            {
                throw new TimeoutException();
            }

            try
            {
                using (var stream = _memoryMappedFile.CreateViewStream())
                {
                    return BinarySerializer.Deserialize<T>(stream);
                }
            }
            finally
            {
                // The writer is released even when deserialization fails, so it is never left
                // waiting on a block that will never be consumed.
                _waitHandleForReading.Set();
            }
        }

        /// <summary>
        /// Считывает объект из буфера, блокируется пока никто не записал 
        /// </summary>
        /// <param name="buffer">массив в который записывать буфер, если длина не подошла то пересоздается</param>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        public int ReadBytes(out byte[] buffer, int timeOutMs)
        {
            buffer = null;

            if (_direction == SharedBufferDirection.Writing)
                throw new System.MemberAccessException();

            if (!_waitHandleForWriting.WaitOne(timeOutMs))
            {
                throw new TimeoutException();
            }

            try
            {
                using (var stream = _memoryMappedFile.CreateViewStream())
                {
                    int length = ReadLength(stream);

                    // The internal buffer is reused and only ever grows. Data past the returned
                    // length is left over from earlier reads, so callers have to use that length
                    // rather than buffer.Length.
                    if (_internalBuffer == null || _internalBuffer.Length < length)
                    {
                        _internalBuffer = new byte[length];
                    }

                    stream.Read(_internalBuffer, 0, length);

                    // The caller gets the shared internal array itself, and the next read on this
                    // instance overwrites it.
                    buffer = _internalBuffer;

                    return length;
                }
            }
            finally
            {
                _waitHandleForReading.Set();
            }
        }

        /// <summary>
        /// Считывает объект из буфера с последующей обработкой переданным внутрь делегатом.
        /// Блокируется пока никто не записал 
        /// </summary>
        /// <param name="timeOutMs">таймаут любой операции в миллисекундах</param>
        /// <param name="processAction">функция обработки. Внутрь передается массив и его валидная длина</param>
        public void ReadAndProcessBytes(int timeOutMs, Action<byte[], int> processAction)
        {
            if (_direction == SharedBufferDirection.Writing)
                throw new System.MemberAccessException();

            if(processAction == null)
                throw new ArgumentNullException("processAction");

            if (!_waitHandleForWriting.WaitOne(timeOutMs))
            {
                throw new TimeoutException();
            }

            try
            {
                using (var stream = _memoryMappedFile.CreateViewStream())
                {
                    int length = ReadLength(stream);

                    if (_internalBuffer == null || _internalBuffer.Length < length)
                    {
                        _internalBuffer = new byte[length];
                    }

                    stream.Read(_internalBuffer, 0, length);

                    // The callback runs while the writer is still blocked, because "_r" is set
                    // only afterwards. That makes it safe to read the array without copying, but a
                    // slow callback uses up the writer's timeout.
                    processAction(_internalBuffer, length);
                }
            }
            finally
            {
                _waitHandleForReading.Set();
            }
        }

        private static int ReadLength(Stream stream)
        {
            int length = new BinaryReader(stream).ReadInt32();

            // This rejects a negative length, or one longer than the bytes left in the view,
            // before any allocation happens. Otherwise a corrupt prefix could trigger a huge
            // allocation or a short read.
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new InvalidDataException();
            }

            return length;
        }

        /// <summary>
        /// Each reference is nulled after disposal, so calling Dispose a second time does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_memoryMappedFile != null)
            {
                _memoryMappedFile.Dispose();
                _memoryMappedFile = null;
            }

            if (_waitHandleForWriting != null)
            {
                _waitHandleForWriting.Dispose();
                _waitHandleForWriting = null;
            }

            if (_waitHandleForReading != null)
            {
                _waitHandleForReading.Dispose();
                _waitHandleForReading = null;
            }
        }
    }
}
