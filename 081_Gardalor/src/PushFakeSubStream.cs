/*
 * Acts as a sub-stream for push channels without any connection: Connect always reports success,
 * releasing does nothing, and the receive loop produces no data, only sleeping until cancelled.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Фейковый подпоток сервера для обработки пуш каналов
/// </summary>
public class PushFakeSubStream : RealTimeSubStreamBase
{
    public PushFakeSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        //реального подключения нет
        return true;
    }

    protected override void ReleaseConnection()
    {
        
    }

    protected override void RunReceiveLoop(CancellationToken ct)
    {
        //ничего не делаем
        while (!ct.IsCancellationRequested)
        {
            // Cancellation is noticed within about 100 ms of being requested.
            Thread.Sleep(100);
        }
    }

    protected override string DescribeState()
    {
        return "PushFakeSubStream has no real connection.";
    }
}
