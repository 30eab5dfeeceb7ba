using System.Net.Sockets;

public class FrameHeader8 : DvrDevice
{
    /// <summary>
    /// Сетевой поток, через который осуществляется информационный обмен
    /// </summary>
    public NetworkStream DataStream => innerNetworkStream;

    #region Параметры управления

    /// <summary>
    /// Байт-флаг начала ответа
    /// </summary>
    protected override byte StartByte => HeadBYte_TCP;
    /// <summary>
    /// Every response must begin with this byte; the base class uses it to find a frame start.
    /// </summary>
    private const byte HeadBYte_TCP = 0xD2;

    #endregion
}
