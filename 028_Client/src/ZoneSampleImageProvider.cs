/*
 * A disposable source of live and archived shelf images, plus fixed print and screen DPI values.
 */
using System;
using Gardalor;

interface IShelfPhotoProvider : IDisposable
{
    ImageData GetShelfImage();

    ImageData GetArchivedShelfImage();
}

static class DisplayConstants
{
    public const int PrintDpi = 300;

    /// <summary>
    /// 96 PPI
    /// </summary>
    public const double ScreenDpi = 96.0;
}
