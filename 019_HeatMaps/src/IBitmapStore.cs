/*
 * Declares a disposable contract for bitmaps keyed by channel Guid, with previews, availability
 * flags and observer subscription.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public interface IBitmapStore : IDisposable
{
    Bitmap GetBitmap(Guid pChannelID);

    /// <summary>
    /// Because the ID is passed by ref, an implementation may replace the caller's channel ID.
    /// </summary>
    Bitmap LoadBitmap(ref Guid pChannelID);

    Bitmap GetPreview(Guid pChannelID);

    Dictionary<Guid, bool> GetAvailability();

    void Subscribe(BitmapObserver pObserver);
}
