/*
 * Helpers for storage error handling: detecting a change of configuration revision, and
 * classifying an exception by the storage exception types found in its inner-exception chain.
 */
using System;
using System.Collections.Generic;
using Gardalor.ConfigProviding;
using ConfigStorage.SingleServer;

class StorageExceptionHelper
{
    /// <summary>
    /// True when there was no old config and the new revision id is non-empty, or when an old
    /// config exists and its revision id differs. No old config with Guid.Empty gives false.
    /// </summary>
    public static bool IsRevIdChange(Guid newRevId, SingleServerConfig oldSingleServerConfig)
    {
        var isNewConfig = oldSingleServerConfig == null && newRevId != Guid.Empty;
        var isRevIdDifferent = oldSingleServerConfig != null && newRevId != oldSingleServerConfig.Config.RevId;
        var result = isNewConfig || isRevIdDifferent;
        return result;
    }

    /// <summary>
    /// Walks from the outermost exception inward and returns the first match. At each level the
    /// auth check comes before the corrupted check.
    /// </summary>
    public static ExceptionTypes GetExceptionType(Exception ex)
    {
        foreach (var x in GetExceptionChain(ex))
        {
            if (x is ConfigStorageAuthException)
            {
                return ExceptionTypes.AuthException;
            }
            if (x is ConfigStorageCorruptedException)
            {
                return ExceptionTypes.CorruptedException;
            }
        }
        return ExceptionTypes.OtherException;
    }

    /// <summary>
    /// The list starts with the given exception itself. A null argument gives an empty list, which
    /// GetExceptionType reports as OtherException.
    /// </summary>
    private static List<Exception> GetExceptionChain(Exception exception)
    {
        var current = exception;
        var exceptions = new List<Exception>();
        while (current != null)
        {
            exceptions.Add(current);
            current = current.InnerException;
        }
        return exceptions;
    }
}
