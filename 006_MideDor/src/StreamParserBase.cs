/*
 * Holds a growable byte buffer that is filled from a stream, with read and write positions for
 * subclasses that parse frames out of it. ReadData appends bytes at writePosition after
 * EnsureCapacity has made room, and keeps availableBytes as the span between the two positions.
 * ReadFrame is the hook that subclasses override to return one frame.
 */
using System;
using System.IO;

	public class StreamParserBase{
protected Stream stream;
protected byte[] buffer;
protected const int MaxBufferSize=20971520;//20 MB - макс размер буфера
protected int remainingThreshold;
protected const int InitialBufferSize=102400;//инициальный размер буфер - 100 KB 
protected int writePosition;
protected int availableBytes;
protected int readPosition;
/// <summary>
/// The starting buffer length, from which EnsureCapacity grows the buffer.
/// </summary>
protected int bufferSize=262144;

			public StreamParserBase(Stream stream){
				this.stream=stream;
				buffer=new byte[bufferSize];
				readPosition=0;
				writePosition=0;
				availableBytes=0;
				}
				//remainingMinBufferLen-обязательный размер свободного буфера.
				//читает данные.возвращает количество прочитанных байт.
				public int ReadData(int remainingMinBufferLen)
				{
					EnsureCapacity(remainingMinBufferLen);
					// Stream.Read may return fewer bytes than requested, and 0 at end of stream,
					// so callers must rely on the returned count.
					int readN=stream.Read(buffer,writePosition,remainingMinBufferLen);
					writePosition+=readN;
					availableBytes=writePosition-readPosition;
					return readN;
				}
				//увеличивает буфер в случае нехватки памяти remainingMinBufferLen
				public void EnsureCapacity(int remainingMinBufferLen)
				{
					// The buffer grows by the requested amount at each step. Example: with
					// bufferSize 262144, writePosition 262000 and a request of 1000, the 144 free
					// bytes are too few, so the buffer becomes 263144 with 1144 free.
					while(bufferSize-writePosition<remainingMinBufferLen)
					{
					// The limit is checked before growing, so the buffer can end up just over 20
					// MB before a later step throws IOException.
					if(bufferSize>MaxBufferSize){
						throw new IOException("Буффер кадров достиг "+bufferSize+" б (камера шлёт неверные данные)");
						}
						Array.Resize(ref buffer,bufferSize+remainingMinBufferLen);
						bufferSize+=remainingMinBufferLen;
						}
						}
				public void EnsureCapacity(byte[] buf,int srcOffset,int srcLen,int length)
				{
					for(;srcOffset-srcLen<length;srcOffset+=length)
					{
					if(srcOffset>MaxBufferSize)
						throw new IOException("Буффер кадров достиг "+srcOffset+" б (камера шлёт неверные данные)");
						Array.Resize(ref buf,srcOffset+length);
						}
						}
				//вернёт JPEG массив
	public virtual byte[] ReadFrame(){
				// The base class knows no frame format and returns null.
				return null;
				}
				}
