/// <summary>
/// Callback taking a buffer, extended media data and a Guid; numb is passed by reference, so the
/// callee can change it.
/// </summary>
public delegate void ExtendedMediaCallback(byte[] buff ,ExtendedMediaData extMedia, System.Guid gd, ref long numb);
