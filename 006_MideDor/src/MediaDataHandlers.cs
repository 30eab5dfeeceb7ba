/// <remarks/>
public delegate void MediaDataHandler(byte[] buff, System.Guid gd, ref long numb);

/// <remarks/>
public delegate void ExtendedMediaDataHandler(byte[] buff, ExtendedMediaInfo extMedia, System.Guid gd, ref long numb);
