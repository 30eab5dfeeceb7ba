/*
 * Downloads a whole HTTP response body into one reusable buffer and returns it as a ByteDataChunk.
 * The content-length header gives the size. The buffer grows when a body doesn't fit and never
 * shrinks. The same chunk object is returned on every call, so the next download overwrites its
 * contents.
 */
using System;
using System.Net;
using Basic.Data;
using Basic.Exceptions;

/// <summary>
/// Класс, осуществляющий загрузку файлов из насторек с помощью HTTP 
/// </summary>
public class HttpFileDownloader
{
    /// <summary>
    /// Выполняет загрузку файла выбранного в запросе
    /// </summary>
    /// <param name="webRequest">параметры запроса</param>
    /// <returns>загруженный файл</returns>
    public ByteDataChunk DownloadChunk(WebRequest webRequest)
    {
        if (webRequest == null)
            throw new ArgumentNullException("webRequest");

        try
        {
            using (var response = (HttpWebResponse)webRequest.GetResponse())
            {
                var contentLengthStr = response.Headers.Get("content-length");
                if (string.IsNullOrEmpty(contentLengthStr))
                    throw new HttpFileDownloaderException("Отсутствует заголовок content-length");

                // A malformed length is caught below and wrapped in HttpFileDownloaderException
                // with the request URI, the same as the missing-header error above.
                var contentLength = int.Parse(contentLengthStr);
                if (m_buffer.Length < contentLength)
                {
                    // For example, a 5000-byte body doesn't fit the initial 4096 bytes, so an
                    // array sized by BufferSizeCalculator replaces the buffer and the chunk is
                    // pointed at it.
                    m_buffer = new byte[BufferSizeCalculator.FindAppropriateArraySizePow2(contentLength)];
                    m_chunk.Buffer = m_buffer;
                }

                StreamExtensions.ReadFully(response.GetResponseStream(), m_buffer, 0, contentLength);
                m_chunk.BeginOffset = 0;
                m_chunk.Length = contentLength;
            }
        }
        catch(OutOfMemoryException)
        {
            // Out-of-memory errors pass through unwrapped, unlike every other failure.
            throw;
        }
        catch(Exception ex)
        {
            throw new HttpFileDownloaderException(string.Format("Не удалось скачать файл {0}", webRequest.RequestUri), ex);
        }

        return m_chunk;
    }

    private readonly ByteDataChunk m_chunk;
    private byte[] m_buffer = new byte[4096];

    public HttpFileDownloader()
    {
        m_chunk = new ByteDataChunk(m_buffer, 0, m_buffer.Length);
    }
}
