/// <summary>
/// Keyed settings with a fixed four-byte key, a key length of 32 and a nonce length of 28.
/// </summary>
public class CryptoSettings : KeyedSettingsBase
{
    static readonly byte[] ZLAV_Marker = new byte[] { 90, 76, 65, 86 };
    const int MIN_LAV_SIZE = 32;
    const int SKIP_ROW_COUNT = 28;

    protected override byte[] Key => ZLAV_Marker;
    protected override int KeyLength => MIN_LAV_SIZE;
    protected override int NonceLength => SKIP_ROW_COUNT;
}
