using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// An archive read that cannot be made as asked (ArchiveReaderFactory: a reader source with no archive or with both).
	/// </summary>
	public class ArchiveException : Exception
	{
		public ArchiveException(string message)
			: base(message)
		{
		}
	}
}
