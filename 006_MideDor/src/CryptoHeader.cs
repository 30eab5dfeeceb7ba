/// <summary>
/// Supplies the base class with fixed settings by overriding three properties: a four-byte message
/// header code, a key size and an IV size.
/// </summary>
public class CryptoHeader : CryptoHeaderBase
{
    #region Параметры управления

    /// <summary>
    /// Код заголовка сообщения
    /// </summary>
    protected override byte[] HeadUdpMessageController => headUdpMessageController;
    private static readonly byte[] headUdpMessageController = new byte[] { 0x5A, 0x4C, 0x41, 0x56 };   // ZLAV

    protected override int KeySize => keySize;
    private const int keySize = 32;

    protected override int IvSize => ivSize;
    private const int ivSize = 28;

    #endregion
}
