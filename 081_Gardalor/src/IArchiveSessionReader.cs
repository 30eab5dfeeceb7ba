using System;
using System.Collections.ObjectModel;
using Gardalor;

/// <summary>
/// Сессия чтения архива.
/// </summary>
internal interface IArchiveSessionReader : IDisposable
{
    /// <summary>
    /// Открывает источник данных по пути.
    /// </summary>
    IMediaSource OpenReader(string path, IBytesMemoryManager memoryManager);

    /// <summary>
    /// Создает читатель кадров для указанных дорожек источника.
    /// </summary>
    IFrameDataReader CreateFrameReader(IMediaSource source, ReadOnlyCollection<TrackReference> tracks, IBytesMemoryManager memoryManager);
}
