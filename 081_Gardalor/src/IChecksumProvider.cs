/// <summary>
/// Declares checksum access: a 16-bit value chosen by ChecksumSource, and a 32-bit one.
/// </summary>
internal interface IChecksumProvider
{
  ushort ComputeShortChecksum(ChecksumSource type);
  uint GetChecksum();
}
