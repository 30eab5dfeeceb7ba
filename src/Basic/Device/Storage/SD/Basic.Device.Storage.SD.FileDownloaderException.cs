/*
 * Failure type for the download pipeline: GetNextFile throws it when the download thread has
 * recorded an error. FileUnavailableException derives from it.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Storage.SD
{
	[Serializable]
	public class FileDownloaderException : ApplicationException
	{
		public FileDownloaderException()
		{
		}

		public FileDownloaderException(string message) : base(message)
		{
		}

		public FileDownloaderException(string message, Exception inner) : base(message, inner)
		{
		}

		protected FileDownloaderException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
