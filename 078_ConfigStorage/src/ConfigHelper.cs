/*
 * Static helpers for config synchronization. One checks whether a received revision id differs
 * from the stored single-server config. The other classifies an exception by walking its
 * InnerException chain for storage auth or corruption errors.
 */
using System;
using System.Collections.Generic;
using Gardalor.AsyncHelper;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.SingleServer;
using ConfigStorage.StorageProviding;

internal class ConfigHelper
{
    public static bool IsRevIdChange(Guid newRevId, SingleServerConfig oldSingleServerConfig)
    {
        // Example: with no stored config, a non-empty id counts as a change, but Guid.Empty does
        // not.
        bool firstRevision = oldSingleServerConfig == null && newRevId != Guid.Empty;
        bool revisionChanged = oldSingleServerConfig != null && newRevId != oldSingleServerConfig.Config.RevId;
        return firstRevision || revisionChanged;
    }

    public static ExceptionTypes ClassifyException(Exception exception)
    {
        // The chain is walked from the outermost exception inward and the first match returns, so
        // an auth exception wrapping a corrupted one is classified as auth.
        foreach (Exception ex in GetExceptionChain(exception))
        {
            if (ex is ConfigStorageAuthException)
            {
                return ExceptionTypes.AuthException;
            }

            if (ex is ConfigStorageCorruptedException)
            {
                return ExceptionTypes.CorruptedException;
            }
        }

        return ExceptionTypes.OtherException;
    }

    private static List<Exception> GetExceptionChain(Exception exception)
    {
        Exception ex = exception;
        var list = new List<Exception>();
        while (ex != null)
        {
            list.Add(ex);
            ex = ex.InnerException;
        }

        return list;
    }
}
