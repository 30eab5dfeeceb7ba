/// <summary>
/// Callback signatures for received buffers, tagged by Guid, with a by-reference counter.
/// </summary>
public delegate void DataReceivedHandler(byte[] buff, System.Guid gd, ref long numb);

public delegate void MediaReceivedHandler(byte[] buff, FrameBody extMedia, System.Guid gd, ref long numb);
