using System;
using System.IO;

/// <summary>
/// Reads stream data into a growing byte buffer, with frame extraction left to subclasses through
/// TakeFrame.
/// </summary>
public class FrameBufferReader3 
{
	// *** рабочие данные
	protected Stream Source;
	// Буфер для собранного кадра.
	protected byte[] Buffer;
	// Предельный размер буферов для кадров.
	protected const int MaxBufferSize = 20 * 1024 * 1024;
	protected int  ReadOffset;
	protected const int DefaultChunkSize = 100 * 1024;
	
	// *** Рабочие данные
	protected Int32 BufferEnd; 
	protected Int32 FrameStart;
	protected Int32 FrameLength;
	protected Int32 InitialBufferSize = 0x40000;
	
	#region Конструирование объекта оболочки потока

    public FrameBufferReader3(Stream stream)
    {
    	Source = stream;
        // InitialBufferSize doubles as the current capacity; EnsureCapacity raises it as the
        // buffer grows.
        Buffer = new byte[InitialBufferSize];
        FrameStart = 0;
        BufferEnd = 0;
        FrameLength = 0;
    }
	
    #endregion

    public int ReadIntoBuffer(int dataSize)
    {
    	EnsureCapacity(dataSize);
        // Read may return fewer bytes than asked, or 0 at end of stream; only what was read
        // advances BufferEnd.
        int dataRead = Source.Read(Buffer, BufferEnd, dataSize);

    	BufferEnd += dataRead;
    	// FrameLength is always recomputed from BufferEnd and FrameStart.
    	FrameLength = BufferEnd - FrameStart;
        
        return dataRead;
    }
    
	/// <summary>
    /// Увеличивает размер буфера, если он не может разместить nextDataSize байт без увеличения размера.
    /// </summary>
    public void EnsureCapacity(int nextDataSize)
    {
        while (InitialBufferSize - BufferEnd < nextDataSize)
        {
            // The size is checked before growing, so the buffer can end up as much as one request
            // above MaxBufferSize before this throws.
            if (InitialBufferSize > MaxBufferSize)
    		{
                throw new IOException("Буффер кадров достиг " + InitialBufferSize.ToString() + " б (камера шлёт неверные данные)");

            }
            // Grows by exactly the requested size; the loop repeats until the free space at the
            // end fits the request.
            Array.Resize<byte>(ref Buffer, InitialBufferSize + nextDataSize);
            InitialBufferSize += nextDataSize;
        }
    }

    /// <summary>
    /// buf and cur are local copies, so the resized array and new size never reach the caller.
    /// </summary>
    public void EnsureCapacity(byte[] buf, int cur, int size, int nextDataSize)
    {
        while (cur - size < nextDataSize)
        {
            if (cur > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + cur.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize<byte>(ref buf, cur + nextDataSize);
            cur += nextDataSize;
        }
    }

	/// <summary>
	/// Get buffer and delegate complete message capture to other method.
	/// </summary>
	/// <returns>Completeted message</returns>
	public virtual byte[] TakeFrame()
	{
		// The base implementation never produces a frame.
		return null;
	}
} // FrameBufferReader3
