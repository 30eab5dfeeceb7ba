using System;
using Gardalor;

/// <summary>
/// Читатель данных кадров архива.
/// </summary>
internal interface IFrameDataReader : IDisposable
{
    /// <summary>
    /// Читает поле дорожки как беззнаковое 32-битное число.
    /// </summary>
    uint ReadUIntField(TrackDescription track);

    /// <summary>
    /// Читает поле дорожки как беззнаковое 16-битное число.
    /// </summary>
    ushort ReadUShortField(TrackDescription track);

    /// <summary>
    /// Читает заданное количество блоков данных.
    /// </summary>
    ReferencedEnumerable<IReferencedBytes> ReadReferencedBlocks(int count);
}
