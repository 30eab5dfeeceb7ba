/*
 * Thrown when findFile fails with both channel numbering variants.
 */
using System;

namespace MideDor.DevCon.Melnonex.DVR.Exceptions
{
    class FragmentsSearchWasNotStartedException : Exception
    {
        public FragmentsSearchWasNotStartedException(string message) : base(message) { }
    }
}
