using System.IO;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Методы расширения для работы с объектами TcpClient и NetworkStream
/// </summary>
public static class TcpExtensions
{
    /// <summary>
    /// Закрывает соединение и поток
    /// </summary>
    public static void CloseClient(this TcpClient client)
    {
        if (client != null)
        {
            Stream stream = null;
            if (client.Connected)
                stream = client.GetStream();

            client.Close();
            if (stream != null)
                stream.Close();
        }
    }

    /// <summary>
    /// Вычитывает из потока http-заголовок
    /// </summary>
    /// <param name="stream">поток для чтения</param>
    [System.Obsolete("Метод написан неверно, так как может вычитать из сети больше чем нужно, не использовать.")]
    public static string ReadLine(this System.IO.Stream stream)
    {
        var buffer = new byte[128];
        int read;
        var bytesRead = 0;

        while ((read = stream.Read(buffer, bytesRead, 1)) > 0)
        {
            bytesRead += read;

            while (bytesRead + 1 > buffer.Length)
                System.Array.Resize(ref buffer, buffer.Length * 2);

            var index = ByteSearch.IndexOf(buffer, UrlQueryBuilder.HeaderTerminator, 0, bytesRead);
            if (index > 0)
                return System.Text.Encoding.UTF8.GetString(buffer, 0, index);
        }
        return string.Empty;
    }

    /// <summary>
    /// Вычитывает данные из потока с указанием оффсета и длины данных. Оффсет увеличивается пока в данных есть доступные. 
    /// Буфер увеличивается по мере необходимости до 10мб.
    /// </summary>
    /// <param name="stream">поток</param>
    /// <param name="buffer">буффер данных</param>
    /// <returns>количество вычитанных данных</returns>
    [System.Obsolete("Может вычитать меньше данных чем ожидает вызывающая сторона из-за фрагментации сетевых пакетов, не использовать")]
    public static int ReadAvailable(this NetworkStream stream, ref byte[] buffer)
    {
        var spaceInBuffer = buffer.Length;
        var bytesReadTotal = 0;

        while (stream.DataAvailable)
        {
            if (spaceInBuffer == 0)
            {
                spaceInBuffer = 4096;
                var newLength = buffer.Length + 4096;

                if (newLength > 10 * 1024 * 1024)
                    throw new Basic.Exceptions.DataSizeOutOfRangeException("Превышен максимально допустимый размер буфера");

                System.Array.Resize(ref buffer, newLength);
            }

            var bytesRead = stream.Read(buffer, bytesReadTotal, spaceInBuffer);

            if (bytesRead == 0)
                throw new EndOfStreamException("Достигнут конец потока");

            bytesReadTotal += bytesRead;
            spaceInBuffer -= bytesRead;
        }
        return bytesReadTotal;
    }
}
