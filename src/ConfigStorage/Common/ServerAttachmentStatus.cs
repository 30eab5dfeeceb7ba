/*
 * Serializable enum of a server's attachment state, where Detached is 0 and Attached is 1.
 */
using System;

namespace ConfigStorage.Common
{
	[Serializable]
	public enum ServerAttachmentStatus
	{
		Detached,
		Attached
	}
}
