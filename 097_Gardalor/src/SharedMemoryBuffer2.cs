/*
 * Lays out buffer cells in one named memory-mapped file: a 5-byte head-and-status cell per buffer,
 * then one data slot of bufferSize + 4 bytes per buffer, then one shared lock-status byte. Only
 * the creating side writes the initial statuses and later closes the lock byte, each time while
 * holding the object returned by frameSource.GetFrame. Every side reaches the memory through the
 * pointer getters and checks ValidateLockStatus.
 */
using System;
using Gardalor.DecodingProviding;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.Util;

/// <summary>
/// Набор буферов в разделяемой памяти: заголовки и статусы буферов, данные буферов и общий статус доступа.
/// </summary>
internal class SharedMemoryBuffer2 : IDisposable
{
    public SharedMemoryBuffer2(QuabeTec.DecodingServer.IFrameSource frameSource, string mapFileName, int capacity, int bufferSize,
        SharedMemoryFileMode sharedMemoryFileMode)
    {
        Capacity = capacity;
        _itemLength = bufferSize + 4;
        _statusLength = 5;
        _dataLength = _itemLength*capacity;
        // For capacity 3 and bufferSize 100: item length 104, data region 312, data offset 15, so
        // the mapping is 15 + 312 + 1 = 328 bytes and the lock byte sits at offset 327.
        _dataOffset = _statusLength*capacity;
        _sharedMemoryFileMode = sharedMemoryFileMode;
        _frameSource = frameSource;

        // The trailing true makes the handle log an error if it is ever finalized instead of
        // disposed.
        _sharedMemoryFileHandle = new SharedMemoryFileHandle(mapFileName, sharedMemoryFileMode, _dataOffset + _dataLength + 1, true);

        try
        {
            if (sharedMemoryFileMode == SharedMemoryFileMode.Create)
            {
                using (frameSource.GetFrame(LockTimeout))
                {
                    // Сброс статуса всех буферов
                    for (var i = 0; i < Capacity; i++)
                        MarshalUtil.WriteBytes(FreeStatus, GetStatusPointer(i));

                    // Общий статус
                    MarshalUtil.WriteBytes(new byte[1], GetLockStatusPointer());
                }
            }
        }
        catch
        {
            // Releases the mapping before rethrowing, so a failed initialization does not leave it
            // open.
            _sharedMemoryFileHandle.Dispose();
            throw;
        }
    }


    public IntPtr GetStatusPointer(int index)
    {
        ValidateBufferIndex(index);
        // The status byte follows the four head bytes that GetHeadPointer returns for the same
        // cell.
        return _sharedMemoryFileHandle.Pointer + _statusLength*index + 4;
    }


    public IntPtr GetHeadPointer(int index)
    {
        ValidateBufferIndex(index);
        return _sharedMemoryFileHandle.Pointer + _statusLength*index;
    }


    public IntPtr GetDataPointer(int index)
    {
        ValidateBufferIndex(index);
        return _sharedMemoryFileHandle.Pointer + _dataOffset + _itemLength*index;
    }


    public IntPtr GetLockStatusPointer()
    {
        // No index check here: there is a single lock byte, right after the last data slot.
        return _sharedMemoryFileHandle.Pointer + _dataOffset + _dataLength;
    }


    public void Dispose()
    {
        // Writing 1 closes the memory, so ValidateLockStatus on any side throws from then on.
        if (_sharedMemoryFileMode == SharedMemoryFileMode.Create)
        {
            using (_frameSource.GetFrame(LockTimeout))
                MarshalUtil.WriteBytes(new byte[] { 1 }, GetLockStatusPointer());
        }

        _sharedMemoryFileHandle.Dispose();
    }


    /// <summary>
    /// Проверка общего статуса. Бросает исключение <see cref="SharedMemoryAccessException"/>, если доступ к памяти был закрыт.
    /// </summary>
    public void ValidateLockStatus()
    {
        var statusByte = MarshalUtil.ReadByte(GetLockStatusPointer());
        // Zero means open: the creator writes 0 at start and 1 on dispose.
        if (statusByte != 0)
            throw new SharedMemoryAccessException(string.Format(
                "Can not read/write shared memory because its status is {0}", statusByte));
    }


    #region Helpers


    private void ValidateBufferIndex(int bufferIndex)
    {
        // Valid indices run from 0 to Capacity - 1.
        if (bufferIndex < 0 || bufferIndex >= Capacity)
        {
            var message = string.Format(
                "Access to buffer cell on invalid index {0}. Value must be in [0; {1}]", bufferIndex, Capacity);
            ErrorLogger.LogError(message);
            throw new SharedMemoryAccessException(message);
        }
    }


    #endregion


    #region fields


    /// <summary>
    /// A status byte of 1 marks a free buffer and 0 a busy one.
    /// </summary>
    public static readonly byte[] FreeStatus = { 1 };
    public static readonly byte[] BusyStatus = new byte[1];


    private const int LockTimeout = 30000;


    /// <summary>
    /// Количество буферов.
    /// </summary>
    public int Capacity { get; }


    private readonly int _itemLength;
    private readonly int _dataLength;
    private readonly int _dataOffset;
    private readonly int _statusLength;


    private readonly SharedMemoryFileMode _sharedMemoryFileMode;
    private readonly QuabeTec.DecodingServer.IFrameSource _frameSource;


    // Открыт файл
    private readonly SharedMemoryFileHandle _sharedMemoryFileHandle;


    #endregion
}
