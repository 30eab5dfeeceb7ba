/*
 * Takes µ-law sound frames from the host and decodes them with G711Decoder. It cuts the result
 * into 800-byte chunks, each behind an 8-byte header, and queues the chunks. A background thread
 * started by Start dequeues the chunks and writes them to the shared network stream under the
 * caller's lock, pausing after each write. Callers enqueue through SendAudioFrame on their own
 * thread, and the queue is the only hand-off between the two sides. Stop ends the sending thread.
 * Nearly every method catches its own exceptions, logs them and returns null or nothing.
 */
using Gardalor.Frames.Sound;
using Basic.Queues;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

public class DuplexAudioSender
{
    private const int HEADER_LEN = 8; //Длина заголовка чанка

    private const int CHUNK_DATA_LEN = 800; //Кол-во байт данных в чанке
    private const int MAX_QUEUE_CAPACITY = 16; //Предельная длина очереди (чанков)
    private const int WAITING_INTERVAL_IN_MILLISECONDS = 10; //Пауза при отправке чанка
    private const int SOUND_SEND_TIMEOUT = 1000; //Таймаут ожидания чанков из буфера для отправки

    /// <summary>
    /// The lock object comes from the caller. Stream writes are made inside it, so they do not
    /// interleave with other code that locks the same object.
    /// </summary>
    private readonly object _sync;
    private readonly NetworkStream _dataStream;
    private Thread _sendingThread;
    /// <summary>
    /// Hands chunks from SendAudioFrame, on the caller's thread, to Perform, on the sending thread.
    /// It holds up to 16 chunks.
    /// </summary>
    private readonly DataQueue<byte[]> _soundDataQueue;
    protected G711Decoder audioConverter = new G711Decoder(800);

    /// <summary>
    /// Кодирует RAW кадры в чанки для дуплексного звука
    /// </summary>
    /// <param name="dataStream">Поток для дуплексного звука</param>
    /// <param name="syncRoot">Синхронизирующий объект</param>
    public DuplexAudioSender(NetworkStream dataStream, object syncRoot)
    {
        _sync = syncRoot;
        _dataStream = dataStream;
        _soundDataQueue = new DataQueue<byte[]>(MAX_QUEUE_CAPACITY, false, false);
    }

    /// <summary>
    /// Старт потока для перекодировки и отправки звука
    /// </summary>
    public void Start()
    {
        try
        {
            // A background thread does not keep the process alive on exit.
            _sendingThread = new Thread(Perform)
            {
                IsBackground = true,
            };
            _sendingThread.Start();
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "4F206514-B97E-47F4-B3B0-F9108D564E95");
        }
    }

    /// <summary>
    /// Преобразует кадры с хоста (RAW G711PCM) в кадры для камеры (Custom)
    /// </summary>
    /// <param name="frame">RAW кадр с хоста (сырой формат G711PCM)</param>
    public void SendAudioFrame(RawSoundFrame frame)
    {
        try
        {
            // For any frame that is not a RawG711UFrame, the cast yields null. PrepareChunks then
            // throws when it dereferences it, logs the error and returns null, so the frame is
            // dropped.
            var g711UFrame = frame as RawG711UFrame;
            var frames = PrepareChunks(g711UFrame);

            if (frames == null)
            {
                return;
            }

            foreach (var frame2 in frames)
            {
                var data = ConstructChunk(frame2);
                // If ConstructChunk failed, its null is still enqueued, and Perform skips it.
                _soundDataQueue.Enqueue(data);
            }

        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex, @"Ошиба в процессе передачи звука");
        }

    }

    private List<byte[]> PrepareChunks(RawG711UFrame g711UFrame)
    {
        try
        {
            var result = new List<byte[]>();
            var data = audioConverter.UnEncodeFromULaw(g711UFrame.UndecodedRefData.Buffer, g711UFrame.UndecodedRefData.Offset, g711UFrame.UndecodedRefData.Length);

            //Разбиваем на куски по 800 байт
            int counter = data.Length / CHUNK_DATA_LEN;
            for (int i = 0; i < counter; i++)
            {
                var resultData = new byte[CHUNK_DATA_LEN];
                Buffer.BlockCopy(data, i * CHUNK_DATA_LEN, resultData, 0, CHUNK_DATA_LEN);

                result.Add(resultData);
            }

            return result;
        }
        catch (ThreadInterruptedException)
        {
            return null;
        }
        catch (ThreadAbortException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, @"Ошиба в процессе обработки звукового кадра от хоста");
            return null;
        }
    }

    private byte[] ConstructChunk(byte[] data)
    {
        //Чанки по 800 байт звука
        try
        {
            // 808 bytes: the 8-byte header followed by 800 data bytes.
            var packet = new byte[CHUNK_DATA_LEN + HEADER_LEN];

            var dataLenBytes = BitConverter.GetBytes((short)CHUNK_DATA_LEN);
            // BitConverter returns host byte order, so on a little-endian host reversing gives
            // big-endian. 800 becomes 0x03 0x20.
            Array.Reverse(dataLenBytes);

            // 804 is the 4 header bytes at offsets 4–7 plus the 800 data bytes.
            var fieldLenBytes = BitConverter.GetBytes((short)(CHUNK_DATA_LEN+4)); //Длина пакета без первого заголовка
            Array.Reverse(fieldLenBytes);

            // Layout: bytes 0–1 are fixed, 2–3 hold 804, 4–5 are fixed, 6–7 hold 800, and the data
            // starts at byte 8.
            packet[0] = 0x24;
            packet[1] = 0x01;
            Buffer.BlockCopy(fieldLenBytes, 0, packet, 2, fieldLenBytes.Length);
            packet[4] = 0x0F;
            packet[5] = 0x0F;
            Buffer.BlockCopy(dataLenBytes, 0, packet, 6, dataLenBytes.Length);
            // The header is built before this check, but a null input still yields a null chunk.
            if (data == null)
            {
                return null;
            }
            // PrepareChunks always supplies exactly 800 bytes, so the data fills the packet to its
            // end.
            Buffer.BlockCopy(data, 0, packet, 8, data.Length);

            return packet;
        }
        catch (ThreadAbortException)
        {
            return null;
        }
        catch (ThreadInterruptedException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, @"Ошибка при конструировании пакета с дуплексным звуком");
            return null;
        }
    }

    private void Perform()
    {
        try
        {
            // The loop has no exit condition of its own. It runs until the thread is ended from
            // outside.
            while (true)
            {
                //Берем чанк из очереди
                var chunk = _soundDataQueue.Dequeue(SOUND_SEND_TIMEOUT);

                // A null chunk is skipped, and the loop waits on the queue again.
                if (chunk == null)
                {
                    continue;
                }

                //Отправляем чанк в поток
                try
                {
                    lock (_sync)
                    {
                        if (_dataStream != null)
                        {
                            _dataStream.Write(chunk, 0, chunk.Length);
                        }
                    }

                    // The 10 ms pause falls outside the lock, so other holders of _sync are not
                    // blocked during it.
                    ThreadHelper.Wait(WAITING_INTERVAL_IN_MILLISECONDS);
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception)
                {
                    Logger.Info(@"Разорвано соединение при отправке дуплексного звука");
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "5DC2BB2F-03BC-416F-8060-785D47C1EC92");
        }
    }

    /// <summary>
    /// Остановка потока для перекодировки и отправки звука, т.е. когда закрываем дуплексный звук
    /// </summary>
    public void Stop()
    {
        try
        {
            // If Start was never called, there is no thread and nothing is done.
            if (_sendingThread != null)
            {
                ThreadHelper.StopThread(_sendingThread);
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "A17180AF-FEB7-42EB-94C3-4ACEB430A495");
        }
    }
}
