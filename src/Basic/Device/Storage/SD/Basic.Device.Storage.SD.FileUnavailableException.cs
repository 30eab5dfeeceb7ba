/*
 * Thrown when a response has an empty body; DownloadFiles catches it, logs it and moves on to the
 * next file.
 */
using System;
using System.Runtime.Serialization;

namespace Basic.Device.Storage.SD
{
	[Serializable]
	internal class FileUnavailableException : FileDownloaderException
	{
		public FileUnavailableException()
		{
		}

		public FileUnavailableException(string message) : base(message)
		{
		}

		public FileUnavailableException(string message, Exception ex) : base(message, ex)
		{
		}

		protected FileUnavailableException(SerializationInfo info, StreamingContext contex) : base(info, contex)
		{
		}
	}
}
