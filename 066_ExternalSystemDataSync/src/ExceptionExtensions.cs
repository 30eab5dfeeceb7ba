/*
 * Wraps an exception by its type: HTTP failures and cancellations become FileSystemSyncException,
 * anything else FaceModuleException, with the headline prefixed to the message.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

internal static class ExceptionExtensions
{
	public static bool IsFaceModuleException(this Exception ex) => ex is FaceModuleException;

	public static Exception WrapException(this Exception ex, string headLine)
	{
		if (ex is HttpRequestException || ex is TaskCanceledException)
		{
			return new FileSystemSyncException(headLine + $"{ex.Message}", ex);
		}
		return new FaceModuleException(headLine + $"{ex.Message}", ex);
	}
}
