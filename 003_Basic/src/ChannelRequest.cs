using Basic.Device.MultiChanneling;
using System.Threading;

/// <summary>
/// Объект измерения
/// </summary>
internal class ChannelRequest
{
    /// <summary>
    /// The event is never reset, so after one SignalResponse every later WaitForResponse returns
    /// true immediately.
    /// </summary>
    private ChannelRequestType _requestType;
    private bool _responseReceived;
    private ChannelInfo _channel;
    private readonly ManualResetEvent _responseEvent = new ManualResetEvent(false);

    public ChannelRequestType RequestType
    {
        get
        {
            return this._requestType;
        }
        private set
        {
            this._requestType = value;
        }
    }

    /// <summary>
    /// Флаг сообщающий о том, что ответ был получен в течениии определенно времени
    /// </summary>
    /// <value>
    /// <b>true</b> , если статус получен
    /// <b>false</b> , если статус не получен
    /// </value>
    public bool ResponseReceived
    {
        get
        {
            return this._responseReceived;
        }
        private set
        {
            this._responseReceived = value;
        }
    }

    /// <summary>
    /// Канал для котрого запрашивался статус
    /// </summary>
    public ChannelInfo Channel
    {
        get
        {
            return this._channel;
        }
        set
        {
            this._channel = value;
        }
    }

    public ChannelRequest(ChannelRequestType requestType, ChannelInfo channel = null)
    {
        this.RequestType = requestType;
        this.Channel = channel;
    }

    /// <summary>
    /// Дождаться статуса в случае отправки запроса или попытки удаленного подключения
    /// </summary>
    /// <remarks>
    /// Установить значение свойство <see cref="ResponseReceived" /> в зависимости от результата ожидания
    /// </remarks>
    public void WaitForResponse()
    {
        // Blocks the calling thread for at most 15 seconds. ResponseReceived is false only when
        // the wait times out.
        this.ResponseReceived = this._responseEvent.WaitOne(15000);
    }

    /// <summary>
    /// Установить результат(ответ) за канала по его запросу
    /// </summary>
    public void SignalResponse()
    {
        // Calling this before WaitForResponse still counts as received, because a ManualResetEvent
        // stays signaled.
        this._responseEvent.Set();
    }
}
