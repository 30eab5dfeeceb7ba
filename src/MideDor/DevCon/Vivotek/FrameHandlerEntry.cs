/*
 * Pairs a byte-array callback with a text label, so the two are stored and passed together.
 */
using System;

namespace MideDor.DevCon.Vivotek
{
    public class FrameHandlerEntry
    {
        public Action<byte[]> Handler = null;
        public string Label = String.Empty;

        /// <summary>
        /// Both arguments are stored as given, with no null check, so either field can end up null.
        /// </summary>
        public FrameHandlerEntry(Action<byte[]> b, string c)
        {
            this.Handler = b;
            this.Label = c;
        }
    }
}
