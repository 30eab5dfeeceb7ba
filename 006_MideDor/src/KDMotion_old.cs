using System;
using System.Text;

using System.IO;
using System.Net;
using System.Threading;

using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.KD.Basic.Parser;


#region Вспомогательные типы

/// <summary>
/// Буфер приёма кадров от камеры с коррекцией размера
/// </summary>
public class BufferedFrameReader2
{
    /// <summary>
    /// Поток данных от камеры
    /// </summary>
    protected System.IO.Stream BaseStream;
    /// <summary>
    /// Буфер данных в памяти
    /// В начале содержит кадр, который передается клиенту методом "ReadFrame".
    /// В конце буфера возможны данные следующего кадра.
    /// </summary>
    protected byte[] FrameBuffer;
    /// <summary>
    /// Максимальный размер буфера, в байтах
    /// </summary>
    protected const int MaxBufferSize = 20971520; //20мб
    /// <summary>
    /// Минимальный объём непрочитанных данных в буфере, при котором выполняется поиск границ
    /// </summary>
    protected int MarkerLength;
    /// <summary>
    /// Размер одной порции данных кадра
    /// Зависит от пропускной способности сети
    /// </summary>
    protected const int ReadChunkSize = 102400;
    /// <summary>
    /// Текущий объём загруженных данных в буфер
    /// Указывает, куда записывать очередные данные в буфере.
    /// </summary>
    protected int FilledLength;
    /// <summary>
    /// Объём загруженных, но ещё не прочитанных данных в буфере
    /// (разница между FilledLength и ReadOffset).
    /// </summary>
    protected int AvailableCount;
    /// <summary>
    /// Указывает на позицию в буфере для начала чтения кадра методом ReadFrame
    /// Данное значение увеличивается на количество прочитанных данных.
    /// Когда значение совпадет с FilledLength значит этот кадр уже передан.
    /// </summary>
    protected int ReadOffset;
    /// <summary>
    /// Текущий размер буфера
    /// </summary>
    protected int BufferCapacity = 262144;

    /// <summary>
    /// Конструктор вызываемый из классов-наследников
    /// </summary>
    /// <param name="stream">Поток из который считывать данные от камеры</param>
    public BufferedFrameReader2(Stream stream)
    {
        BaseStream = stream;
        FrameBuffer = new byte[BufferCapacity];
        ReadOffset = 0;
        FilledLength = 0;
        AvailableCount = 0;
    }

    /// <summary>
    /// Считывает и добавляет к буферу с данными очередную порцию данных от камеры
    /// </summary>
    /// <param name="count">Размер порции данных</param>
    /// <remarks>
    /// Если размер буфера будет недостаточен для порции данных, 
    /// то он будет автоматически увеличен. 
    /// Если после коррекции размера, всего получится больше чем 20 мегабайт будет возбуждена ошибка.
    /// Это сделанно для защиты от бесконтрольного использования памяти и переполнения оперативной памяти.
    /// </remarks>
    public int FillBuffer(int count)
    {
        EnsureCapacity(count);
        int read = BaseStream.Read(FrameBuffer, FilledLength, count);
        FilledLength += read;
        AvailableCount = FilledLength - ReadOffset;
        return read;
    }
/// <summary>
/// Коррекция размера буфера из-за расхождения заявленного размера тела от камеры и фактического
/// </summary>
/// <remarks>
/// Данный метод необходим на случай если ответ от камеры будет сильно отличаться от заявленного
/// До максимального кол_ва байт определяемое MaxBufferSize
/// </remarks>
/// 
public void EnsureCapacity(int count)
{
    while (BufferCapacity - FilledLength < count)
    {
        if (BufferCapacity > MaxBufferSize) throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
        Array.Resize(ref FrameBuffer, BufferCapacity + count);
        BufferCapacity += count;
    }
}

public void EnsureCapacity(byte[] buffer, int bufferSize, int filledLength, int count)
{
    for (; bufferSize - filledLength < count; bufferSize += count)
    {
        if (bufferSize > MaxBufferSize) throw new IOException("Буффер кадров достиг " + bufferSize.ToString() + " б (камера шлёт неверные данные)");
        Array.Resize(ref buffer, bufferSize + count);
    }
}
/// <summary>
/// Данный метод переопределён в классах наследниках
/// </summary>
/// <returns></returns>
public virtual byte[] ReadFrame()
{
    return null;
}
}

/// <summary>
/// Буфер приёма кадров от HTTP-камеры
/// </summary>
public class ContentLengthFrameReader : BufferedFrameReader2
{
    /// <summary>
    /// Признак того, что заголовки текущей части ответа уже разобраны
    /// и известна длина её тела.
    /// </summary>
    private bool headersParsed;

private string bodyContentType;
private int bodyContentLength;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="stream">Поток из который считывать данные от камеры</param>
        public ContentLengthFrameReader(Stream stream):base(stream)
        {
            MarkerLength = "Content-Length".Length;
            headersParsed = false;
            bodyContentLength = -1;
            bodyContentType = string.Empty;
        }

        /// <summary>
        /// Определяет начиная с какого места начинать чтения данных из буфера
        /// путем поиска присутствия границ заголовка и тела ответа.
        /// </summary>
        /// <returns></returns>
        private bool ParseHeaders()
        {
            bool isReady = false;
            int position = ReadOffset, 
                i = position, 
                a = position + 1;
            while (!isReady && a < FilledLength)
            {
                if (FrameBuffer[position] == 0x0D && FrameBuffer[a] == 0x0A)
                {
                    String s = Encoding.ASCII.GetString(FrameBuffer, i, position - i);
                    i = a + 1;
                    s.ToLower();
                    if (s.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                    {
                        Match m = Regex.Match(s, @"\d+");
                        if (m != Match.Empty) bodyContentLength = int.Parse(m.Value);
                    }
                    if (s.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                    {
                        Match m = Regex.Match(s, @"\d+");
                        if (m != Match.Empty) bodyContentLength = int.Parse(m.Value);
                    }
                    if (s.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        String[] arr = s.Split(new char[]{':'});
                        if (arr.Length > 1) bodyContentType = arr[1].Trim();
                    }
                    isReady = (s == "" && bodyContentLength > 0);
                }
                position = a;
                a++;
            }

            if (isReady)
            {
                ReadOffset = a;
                AvailableCount = FilledLength - ReadOffset;
            }
            else bodyContentLength = -1;

            return isReady;
        }

        /// <summary>
        /// Возвращает данные кадра от HTTP-камеры, выполняя поиск заголовка и границ тела ответа.
        /// Свойство "ContentLength" содержит длину данных, "ContentType" - тип данных.
        /// Метод возвращает "null", если поток данных от камеры закончился.
        /// </summary>
        public override byte[] ReadFrame()
        {
            Byte[] ret = null;
            bodyContentLength = -1;
            bodyContentType = string.Empty;

            while (ret == null)
            {
                if (AvailableCount >= bodyContentLength && headersParsed)
                {
                    ret = new byte[bodyContentLength];
                    Buffer.BlockCopy(FrameBuffer, ReadOffset, ret, 0, bodyContentLength);
                    ReadOffset += bodyContentLength;
                    AvailableCount = FilledLength - ReadOffset;
                    headersParsed = false;

                    return ret;//Отдаём полностью полученый кадр от камеры
                }

                //Если в буфере достаточно непрочитанных данных, ищем границы заголовка в ответе от камеры
                if (AvailableCount > MarkerLength && !headersParsed)
                {
                    headersParsed = ParseHeaders();
                }

                if (!headersParsed || AvailableCount < bodyContentLength)
                {
                    // Проверяем есть ли резервное место в буфере для загрузки данных,
                    // если резерва нет, то переносим непрочитанные данные в начало буфера

                    if (BufferCapacity - FilledLength < ReadChunkSize)
                    {
                        if (AvailableCount != 0 && ReadOffset != 0)
                        {
                            if (AvailableCount + ReadOffset <= FrameBuffer.Length)
                            {
                                Buffer.BlockCopy(FrameBuffer, ReadOffset, FrameBuffer, 0, AvailableCount);
                            }
                            else throw new System.Exception("Ошибка: " + AvailableCount.ToString() + " + " + ReadOffset.ToString() + " > " + FrameBuffer.Length.ToString());
                        }

                        ReadOffset = 0;
                        FilledLength = AvailableCount;
                    }

                    //Загружаем в буфер порцию данных из потока с данными от камеры
                    if (FillBuffer(ReadChunkSize) == 0) return null;    
                }
            }

            return ret;
        }

        /// <summary>
        /// Длина тела текущей части ответа, указанная в заголовках
        /// В байтах
        /// </summary>
        /// <value></value>
        public int ContentLength 
        {
             get { return bodyContentLength; }
        }

        public string ContentType
        {
             get { return bodyContentType; }
        }
    }

    /// <summary>
    /// Буфер приёма кадров, разделённых синхронизирующими последовательностями байт.
    /// </summary>
    public class BorderFrameReader : BufferedFrameReader2
    {
        /// <summary>
        /// Синхронизирующая последовательность байт, перед началом кадра
        /// </summary>
        protected byte[] StartBorder;
        /// <summary>
        /// Синхронизирующая последовательность байт, после конца кадра
        /// </summary>
        protected byte[] EndBorder;
        /// <summary>
        /// Какие границы включаются в возвращаемый кадр
        /// </summary>        
        protected IncomingBorder Border;
        /// <summary>
        /// Признак поиска начала кадра
        /// </summary>
        protected bool ExpectingStart;
        /// <summary>
        /// Признак поиска конца кадра
        /// </summary>
        protected bool ExpectingEnd;
        /// <summary>
        /// Позиция найденной начальной границы кадра
        /// </summary>
        protected int StartIndex;
        /// <summary>
        /// Позиция найденной конечной границы кадра
        /// </summary>
        protected int EndIndex;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="stream">Поток из который считывать данные от камеры</param>     
        public BorderFrameReader(Stream stream, byte[] startBorder, byte[] endBorder, IncomingBorder border):base(stream)
        {
            MarkerLength = System.Math.Max(startBorder.Length, endBorder.Length);
            StartBorder = startBorder; 
            EndBorder = endBorder; 
            Border = border;
            ExpectingStart = true; 
            ExpectingEnd = false; 
            StartIndex = -1; 
            EndIndex = -1;
        }

        /// <summary>
        /// Пытается завершить считывание порции данных в буфер целыми кадрами (ищет разграничивающие границы кадра
        /// и копирует данные от камеры в пределах границ для передачи через метод). 
        /// Если необходимо, обновляет буфер, останавливает чтения, если закончились данные и 
        /// кадр не был найден.
        /// </summary>
        /// <returns>Возврачает байтовый массив не равный null, если удалось найти данные от камеры,
        /// </returns>
        public override byte[] ReadFrame()
        {
            Byte[] ret = null;
            bool endNotFound = false;

            while (ret == null)
            {
                //Если число загруженных не считанных данных достаточно много-ищем стартовую границу для кадра
                if (AvailableCount > MarkerLength)
                {
                    if (ExpectingStart) // Если ищем начало кадра
                    {
                        StartIndex = ByteSearch.IndexOf2(FrameBuffer, StartBorder, ReadOffset, AvailableCount); //Ищем начало кадра
                        if (StartIndex == -1) // Если граница не найдена - делаем смещение для непросмотренной области, 
                        //оставляя в конце хвост длиной с границу, т.к. граница может прийти частично
                        {
                            ReadOffset = FilledLength - StartBorder.Length; 
                            AvailableCount = FilledLength - ReadOffset; 
                        }
                        else // Если стартовая граница найдена - ищем стоповую границу,
                        {
                            if (StartIndex + StartBorder.Length == FilledLength)
                            {
                                Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, StartBorder.Length);
                                StartIndex = 0; FilledLength = StartBorder.Length;
                            }

                            ReadOffset = StartIndex + StartBorder.Length; 
                            AvailableCount = FilledLength - ReadOffset;

                            ExpectingStart = false; //Переходим в режим поиска конца кадра
                            ExpectingEnd = true;
                            continue;
                        }
                    }

                    if (ExpectingEnd) //Если ищем конец кадра
                    {
                        EndIndex = ByteSearch.IndexOf2(FrameBuffer, EndBorder, ReadOffset, AvailableCount);
                        if (EndIndex == -1)
                        {
                            ReadOffset = FilledLength - EndBorder.Length; 
                            AvailableCount = FilledLength - ReadOffset;
                            endNotFound = true; //Отмечаем, что конец кадра ещё не получен, 
                            //а позиция ReadOffset сдвинута
                        }
                        else
                        {
                            ReadOffset = EndIndex; 
                            AvailableCount = FilledLength - ReadOffset;
                            ExpectingStart = true; ExpectingEnd = false;

                            int a;

                            switch (Border)
                            {
                                case IncomingBorder.NoBorders:
                                    a = (EndIndex - (StartIndex + StartBorder.Length));
                                    ret = new byte[a];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex + StartBorder.Length, ret, 0, a);
                                    break;
                                case IncomingBorder.First:
                                    a = (EndIndex - StartIndex);
                                    ret = new byte[a];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex, ret, 0, a);
                                    break;
                                case IncomingBorder.Last:
                                    a = (EndIndex + EndBorder.Length) - (StartIndex + StartBorder.Length);
                                    ret = new byte[a];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex + StartBorder.Length, ret, 0, a);
                                    break;
                                case IncomingBorder.Both:
                                    a = (EndIndex + EndBorder.Length) - StartIndex;
                                    ret = new byte[a];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex, ret, 0, a);
                                    break;
                            }

                            StartIndex = EndIndex = -1; //Инициализируем для последующего поиска
                            break; //Если кадр найден, больше ничего делать не надо, его возвратим далее и необходимо выйти из цикла
                        }
                    }
                }

                if (AvailableCount <= MarkerLength)
                {
                    if (StartIndex > 0 && BufferCapacity - FilledLength < ReadChunkSize)
                    {
                        Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, FilledLength - StartIndex);
                        FilledLength -= StartIndex; 
                        StartIndex = 0;

                        if (endNotFound) ReadOffset = FilledLength - EndBorder.Length;
                        else ReadOffset = StartBorder.Length;

                        AvailableCount = FilledLength - ReadOffset;

                        endNotFound = false;
                    }

                    if (StartIndex == -1 && BufferCapacity - FilledLength < ReadChunkSize)
                    {
                        Buffer.BlockCopy(FrameBuffer, ReadOffset, FrameBuffer, 0, FilledLength - ReadOffset);
                        FilledLength -= ReadOffset; 
                        ReadOffset = 0; AvailableCount = FilledLength - ReadOffset;
                    }

                    if (FillBuffer(ReadChunkSize) <= 0) break;
                }

            }
            return ret;
        }
    }

    #endregion Вспомогательные типы

    public abstract class HttpStreamProviderBase3 : FrameProviderBase3
    {
        #region Поля

        /// <summary>
        /// Интерфейс штатного HTTP-подключения потока видео
        /// </summary>
        protected HttpWebRequest Request;
        protected HttpWebResponse Response;
        protected Stream ResponseStream;

        protected int TimeoutMilliseconds;

        #endregion Поля


        #region Конструкторы 

        public HttpStreamProviderBase3(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            TimeoutMilliseconds = 15000;

            if (base.IsExtendedTimeoutRequired())
                TimeoutMilliseconds *= 3;
        }

        #endregion Конструкторы


        #region Переопределяемые методы

        /// <summary>
        /// Устанавливает соединение с HTTP сервером  и патолучает от него поток байтов,
        /// из которых нарезаются кадры.
        /// </summary>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Возвращает true, если соединение успешно выолнено</returns>
        protected override bool OpenConnection(CancellationToken cancellationToken)
        {
            this.StreamId = System.Guid.NewGuid();
            this.FrameTimestamp = 0;

            Logger.Log(@"Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);

            Request = (HttpWebRequest)WebRequest.Create(ContentBase);

            Request.Method = "GET";
            Request.UserAgent = ClientInfo.UserAgent;
            Request.Timeout = TimeoutMilliseconds;
            Request.ReadWriteTimeout = TimeoutMilliseconds;

            if (ClientInfo.ShouldBypassProxy())
                Request.Proxy = null;

            if (!string.IsNullOrEmpty(this.Credentials2.UserName) || !string.IsNullOrEmpty(this.Credentials2.Password))
            {
                // данные для аутентификации
                string authInfo = AuthenticationHelper.ComputeBasicAuthToken(this.Credentials2.UserName, this.Credentials2.Password);
                Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
            }

            Response = (HttpWebResponse)Request.GetResponse();
            ResponseStream = Response.GetResponseStream();

            return true;
        }

        /// <summary>
        /// Выполняет очистку после разрыва соединения
        /// </summary>
        protected override void CloseConnection()
        {
            if (Request != null)
            {
                Request.Abort();
                Request = null;
            }

            if (ResponseStream != null)
            {
                ResponseStream.Close();
                ResponseStream = null;
            }

            if (Response != null)
            {
                Response.Close();
                Response = null;
            }
        }

        #endregion Переопределяемые методы

    }







    /// <summary>
    /// Параметры подключения к IP-видеокамере/регистратору
    /// </summary>
    public abstract class CameraEndpointBase
    {
        #region Поля

        /// <summary>
        /// Адрес ресурса IP-видеокамеры/регистратора
        /// </summary>
        protected string Address;
        /// <summary>
        /// Аутентификация
        /// </summary>
        protected NetworkCredential Credentials = new NetworkCredential();

        #endregion

        #region Конструкторы

        public CameraEndpointBase()
        {
        }

        public CameraEndpointBase(ConnectionParameters conParams)
        {
            Address = conParams.Address;
            Credentials.UserName = conParams.Login;
            Credentials.Password = conParams.Password;
        }

        #endregion
    }

    public class FrameRegion
    {
        public readonly double
            Left,
            Right,
            Top,
            Bottom,
            Width,
            Height;

        public FrameRegion(double left, double top, double right, double bottom)
        {
            Left = left; 
            Top = top; 
            Right = right; Bottom = bottom;
            Width = right - left; 
            Height = bottom - top;
        }

        public static double ReferenceWidth = 1280d, 
            ReferenceHeight = 1024d;
    }
