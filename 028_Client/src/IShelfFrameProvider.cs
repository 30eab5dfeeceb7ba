using System;
using Gardalor;

/// <summary>
/// The shelf editor's source of full-size pictures: the viewer's current frame and the last frame the settings host sent.
/// </summary>
internal interface IShelfFrameProvider : IDisposable
{
    ImageData GetShelfImage();

    ImageData GetArchivedShelfImage();
}
