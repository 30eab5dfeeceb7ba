using System;

namespace Basic.Parsing.ContentLevel.Wav
{
    [Serializable]
    public class WAVFormatException : System.ApplicationException
    {
        /// <summary>
        /// Raised when a WAV header fails its size or identifier checks.
        /// </summary>
        public WAVFormatException(string message) : base(message)
        {
        }

        public WAVFormatException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
