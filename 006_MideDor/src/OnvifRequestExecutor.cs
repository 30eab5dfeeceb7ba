/*
 * Runs an action against the ONVIF client factory under a HashLock and retries on errors it treats
 * as recoverable. A missing endpoint or an HTTP 501 starts a port search. An authorisation error
 * starts a port search on its first occurrence and cycles the password type after that. Timeouts,
 * OnvifExceptions and other errors return false, and all but timeouts are logged. The
 * _portSearched flag is never cleared, so one instance searches for a port at most once.
 * _authAttempts is reset on success or when a new port is found.
 */
using System;
using System.Net;
using System.ServiceModel;
using Gardalor.IpDevices.Exceptions;
using Basic.Utils.Threading;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifMedia;
using ParsecPlugin.Onvif.Clients;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;

internal class OnvifRequestExecutor
{
	private readonly string _lockKey;
	private readonly ConnectionParameters _conParams;
	private readonly OnvifClientFactory _context;

	private int _authAttempts;
	private bool _portSearched;


	public OnvifRequestExecutor(OnvifClientFactory factory, string querySimultaneousLock,
		ConnectionParameters conParams)
	{
		_context = factory;
		_lockKey = querySimultaneousLock;
		_conParams = conParams;
	}


	public bool ExecuteWithRetry(Action<OnvifClientFactory> action)
	{
		// The lock covers the whole retry loop, including port searches and password-type
		// switches.
		using (new HashLock<string>(_lockKey))
		{
			while (true)
			{
				try
				{
					action(_context);
					_authAttempts = 0;
					return true;
				}
				catch (EndpointNotFoundException)
				{
					// On the first miss, a successful search loops back and retries. A failed
					// search rethrows the original exception. A later miss returns false.
					if (_portSearched)
					{
						return false;
					}
					if (!TryFindPort(action))
					{
						throw;
					}
				}
				catch (TimeoutException)
				{
					return false;
				}
				catch (OutOfMemoryException)
				{
					throw;
				}
				catch (Exception e)
				{
					if (e is OnvifException)
					{
						// @formatted:off
						Logger.WriteExceptionInfo(e,
							"{6E70729C-4F92-4A17-B396-4178B5A8A888}");
						// @formatted:on
						return false;
					}

					// An HTTP 501 may mean the wrong service is on this port, so it triggers the
					// one-time port search; with a found port the call is retried.
					if (IsNotImplemented(e))
					{
						if (_portSearched)
						{
							return false;
						}
						if (!TryFindPort(action))
						{
							return false;
						}
						continue;
					}

					// Each pass ends with continue, so the loop only ends through success, a
					// non-auth error or the exception that SwitchPasswordType throws after a full
					// cycle.
					if (IsAuthError(e))
					{
						if (!_portSearched)
						{
							if (!TryFindPort(action))
							{
								SwitchPasswordType();
							}
						}
						else
						{
							SwitchPasswordType();
						}
						continue;
					}

					// @formatted:off
					Logger.WriteExceptionInfo(e,
						"{6E70729C-4F92-4A17-B396-4178B5A8A888}");
					// @formatted:on
					return false;
				}
			}
		}
	}


	private bool TryFindPort(Action<OnvifClientFactory> action)
	{
		// Set before anything else, so a skipped or failed search still counts as the single
		// allowed search.
		_portSearched = true;


		// When port 80 is defined externally, success is reported without changing the port. The
		// retry then hits the same endpoint.
		if (_conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
		{
			return true;
		}

		int port = new OnvifPortFinder(_conParams.Address).FindPort(action,
			_context);
		// A result of -1 means no port was found, and the current port is kept.
		if (port == -1)
		{
			return false;
		}
		_context.Endpoints.Port = port;
		_authAttempts = 0;
		return true;
	}


	private bool IsNotImplemented(Exception exception)
	{
		// Only an inner WebException is checked. A null status, or any status other than 501,
		// gives false.
		var webException = exception.InnerException as WebException;
		if (webException != null)
		{
			HttpStatusCode? status = webException.GetHttpStatusCode();
			const HttpStatusCode notImplemented = HttpStatusCode.NotImplemented;
			if (status == notImplemented)
			{
				return true;
			}
		}
		return false;
	}


	/// <summary>
	/// Cycles the password type through the enum, wrapping to 0, which assumes values numbered from
	/// 0 with no gaps. With three values, type 2 would move to 0. The count-th consecutive switch
	/// resets the type to Digest and throws UnauthorizedException. That exception is thrown inside
	/// a catch block, so it leaves ExecuteWithRetry.
	/// </summary>
	private void SwitchPasswordType()
	{
		int count = Enum.GetValues(typeof (SecurityPasswordType)).Length;
		if (++_authAttempts == count)
		{
			_authAttempts = 0;
			_context.Security.PasswordType =
				SecurityPasswordType.Digest;
			throw new UnauthorizedException();
		}

		int next = (int) _context.Security.PasswordType +
			1;
		if (next == count)
		{
			next = 0;
		}
		_context.Security.PasswordType =
			(SecurityPasswordType) next;
	}


	private bool IsAuthWebException(WebException exception)
	{
		// && binds tighter than ||, so this matches any message containing "401", or a message
		// containing both "403" and "basic".
		if (exception.Message.Contains("401") ||
			exception.Message.Contains("403") && exception.Message.IndexOf("basic", StringComparison.InvariantCultureIgnoreCase) != -1)
		{
			return true;
		}


		if (exception.Response != null)
		{
			System.IO.Stream stream = exception.Response.GetResponseStream();
			if (stream != null)
			{
				var httpResponse = exception.Response as HttpWebResponse;
				// Decodes the body with the response charset, or with ASCII when no charset is
				// given. ReadToEnd consumes the response stream.
				System.Text.Encoding encoding = httpResponse != null && !string.IsNullOrEmpty(httpResponse.CharacterSet)
					? System.Text.Encoding.GetEncoding(httpResponse.CharacterSet)
					: System.Text.Encoding.ASCII;
				string body;
				using (var reader = new System.IO.StreamReader(stream, encoding))
					body = reader.ReadToEnd();
				if (body.IndexOf("auth", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					return true;
				}
			}
		}

		return false;
	}


	private bool IsAuthError(Exception exception)
	{
		// The message is checked first, then the exception itself as a WebException, then its
		// inner exception.
		if (exception.Message.IndexOf("auth", StringComparison.InvariantCultureIgnoreCase) != -1)
		{
			return true;
		}


		var webException = exception as WebException;
		if (webException != null && IsAuthWebException(webException))
		{
			return true;
		}
		webException = exception.InnerException as WebException;
		if (webException != null && IsAuthWebException(webException))
		{
			return true;
		}
		return false;
	}
}
