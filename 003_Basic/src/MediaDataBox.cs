/*
 * Keeps a media data box's payload by reference instead of reading it. The constructor records the
 * source stream and its current position. Write later seeks there, copies Size minus HeaderLength
 * bytes into the output, then seeks the source back.
 */
using System;

using Basic.Parsing.ContentLevel;

public class MediaDataBox : Box2
{
    long _lPosition;
    BoxStream _oSource;

    public MediaDataBox
    (
        uint u32ChildLength,
        uint u32BoxType,
        ulong u64StartPosition,
        BoxStream oReadStream
    )
        : base
        (
            u32ChildLength,
            u32BoxType,
            u64StartPosition
        )
    {
        _oSource = oReadStream;
        // Taken after the base constructor runs, so this is where the payload starts in the
        // source.
        _lPosition = oReadStream.Position;
    }

    public override void Write(BoxStream oWriteStream)
    {
        if (_oSource == null || Size < 8)
        {
            throw new Exception("FAILURE");
        }
        // Saved and restored so the copy does not move the source away from where its other reader
        // left it.
        long lPos = _oSource.Position;
        _oSource.Seek(_lPosition);
        int i32StreamSize = (int)Size - HeaderLength;
        _oSource.SafeToWriteStream(oWriteStream, i32StreamSize);
        _oSource.Seek(lPos);
    }

    public long Position
    {
        get
        {
            return _lPosition;
        }
        private set
        {
            _lPosition = value;
        }
    }
    public BoxStream Source
    {
        get
        {
            return _oSource;
        }
        private set
        {
            _oSource = value;
        }
    }
}
