/*
 * Static helpers: one checks whether a revision ID counts as a config change, and the other sorts
 * an exception into auth, corrupted or other by walking its inner-exception chain.
 */
using System;
using System.Collections.Generic;
using Gardalor.ConfigProviding;
using ConfigStorage.SingleServer;

internal class SingleServerConfigHelper
{
	public static bool IsRevIdChange( Guid newRevId, SingleServerConfig oldSingleServerConfig )
	{
		// With no previous config, only a non-empty new RevId counts as a change; with one, any
		// difference counts, including a change to Guid.Empty.
		var firstReadConfig   = oldSingleServerConfig == null && newRevId != Guid.Empty;
		var nextReadConfig    = oldSingleServerConfig != null && newRevId != oldSingleServerConfig.Config.RevId;
		return firstReadConfig || nextReadConfig;
	}

	public static ExceptionTypes ClassifyException( Exception exception )
	{
		// The outermost exception is checked first, for both types, so a ConfigStorageException
		// wrapping a ConfigStorageAuthException gives AuthException.
		foreach ( var e in GetErrorsChain( exception ) )
		{
			if ( e is ConfigStorageAuthException ) 
				return ExceptionTypes.AuthException;

			if ( e is ConfigStorageCorruptedException ) 
				return ExceptionTypes.CorruptedException;
		}

		return ExceptionTypes.OtherException;
	}

	private static List<Exception> GetErrorsChain( Exception exception )
	{
		var ex = exception;
		var exChain = new List<Exception>();
		while ( ex != null )
		{
			exChain.Add( ex );
			ex = ex.InnerException;
		}
		return exChain;
	}
}
