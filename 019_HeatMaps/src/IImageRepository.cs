/*
 * Contract for looking up bitmaps by Guid, with their heat maps, thumbnails, per-image flags and
 * render options, and for disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public interface IImageRepository : IDisposable
{
    /// <summary>
    /// The id is passed by ref, so an implementation may change the caller's Guid.
    /// </summary>
    Bitmap FindImage( ref Guid imageId );
    Dictionary< Guid, bool > GetImageFlags();
    void ApplyOptions( ImageRenderParameters parameters );
    Bitmap GetHeatMap( Guid imageId );
    Bitmap GetThumbnail( Guid imageId );
}
