/// <summary>
/// Callback taking a buffer, media buffer data and a Guid; numb is passed by reference, so the
/// callee can change it.
/// </summary>
public delegate void MediaBufferCallback(byte[] buff ,MediaBufferData extMedia, System.Guid gd, ref long numb);
