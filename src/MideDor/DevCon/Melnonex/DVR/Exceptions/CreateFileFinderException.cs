/*
 * Thrown when the finder creation reply has no numeric result id.
 */
using System;

namespace MideDor.DevCon.Melnonex.DVR.Exceptions
{
    class CreateFileFinderException : Exception
    {
        public CreateFileFinderException() { }

        public CreateFileFinderException(string str) : base(str) { }
    }
}
