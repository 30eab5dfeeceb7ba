/*
 * Runs ONVIF calls under a per-key lock and retries them after recoverable failures.
 * InvokeWithRetry calls the action with the shared DeviceClientFactory. An endpoint-not-found or
 * HTTP 501 error triggers a one-time port lookup, and an authentication failure either triggers
 * that lookup or cycles the factory's password type. Success and expected failures come back as a
 * bool, while out-of-memory, unresolved endpoint errors and the UnauthorizedException raised after
 * every password type has failed are thrown. authAttempts and portLookupDone persist across calls
 * on the same instance.
 */
using Gardalor.IpDevices.Exceptions;
using Basic.Runtime;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using System;
using System.IO;
using System.Net;
using System.Text;


namespace CameraStreaming
{
    internal class OnvifRequestRetrier
    {
        /// <summary>
        /// Passed to ScopedLock for the whole of each InvokeWithRetry call, including every retry.
        /// </summary>
        private readonly string lockKey;
        private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters;
        private readonly DeviceClientFactory clientFactory;


        public OnvifRequestRetrier(DeviceClientFactory factory, string key, Gardalor.RealTimeFrameProviding.ConnectionParameters parameters)
        {
            clientFactory = factory;
            lockKey = key;
            connectionParameters = parameters;
        }

        /// <summary>
        /// Counts password-type switches since the last success, and is reset by any successful
        /// call or when SwitchPasswordType exhausts the cycle.
        /// </summary>
        private int authAttempts;
        /// <summary>
        /// Set by TryUpdatePort and never cleared, so the port lookup happens at most once per
        /// instance.
        /// </summary>
        private bool portLookupDone;


        public bool InvokeWithRetry(Action<DeviceClientFactory> action)
        {
            using (new StreamHelpers.ScopedLock<string>(lockKey))
            {
                while (true)
                {
                    try
                    {
                        action(clientFactory);
                        authAttempts = 0;
                        return true;
                    }
                    catch (System.ServiceModel.EndpointNotFoundException)
                    {
                        // A second not-found after the lookup is reported as false instead of
                        // being rethrown.
                        if (portLookupDone)
                        {
                            return false;
                        }
                        if (!TryUpdatePort(action))
                        {
                            // Rethrows the original EndpointNotFoundException when no externally
                            // defined port exists.
                            throw;
                        }
                        continue;
                    }
                    catch (System.TimeoutException)
                    {
                        return false;
                    }
                    catch (OutOfMemoryException)
                    {
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // ONVIF protocol errors are logged and reported as failure without any
                        // retry.
                        if (exception is OnvifException)
                        {
                            StreamHelpers.Logger.Warning(exception, "{6E70729C-4F92-4A17-B396-4178B5A8A888}");
                            return false;
                        }

                        // HTTP 501 is treated like a wrong port; when the lookup succeeds, the call
                        // is retried with the externally defined port.
                        if (IsNotImplemented(exception))
                        {
                            if (portLookupDone)
                            {
                                return false;
                            }
                            if (!TryUpdatePort(action))
                            {
                                return false;
                            }
                            continue;
                        }

                        // Auth failures try the one-time port lookup first and switch the password
                        // type only when the lookup was already done or found nothing. A
                        // successful lookup retries without switching, and the loop ends once
                        // SwitchPasswordType throws.
                        if (IsAuthFailure(exception))
                        {
                            if (!portLookupDone)
                            {
                                if (!TryUpdatePort(action))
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

                        StreamHelpers.Logger.Warning(exception, "{6E70729C-4F92-4A17-B396-4178B5A8A888}");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the lookup as done whatever the outcome, and returns true only when port 80 has an
        /// externally defined mapping.
        /// </summary>
        private bool TryUpdatePort(Action<DeviceClientFactory> action)
        {
            portLookupDone = true;
            if (connectionParameters.ExternalNetworkPortStorage.GetExternalPort(80).IsExternallyDefined)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Looks only at InnerException for a WebException whose status code is 501.
        /// </summary>
        private bool IsNotImplemented(Exception exception)
        {
            if (exception.InnerException is WebException webException)
            {
                if (StreamHelpers.HttpStatusHelper.GetStatusCode(webException) == HttpStatusCode.NotImplemented)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With N password types, the first N-1 auth failures each move to the next type and the
        /// Nth resets to Digest and throws. For example, with N = 3, failures one and two switch
        /// and failure three throws. The throw happens inside InvokeWithRetry's catch block, so it
        /// escapes the loop and the lock scope.
        /// </summary>
        private void SwitchPasswordType()
        {
            int typeCount = Enum.GetValues(typeof(SecurityPasswordType)).Length;
            if (++authAttempts == typeCount)
            {
                authAttempts = 0;
                clientFactory.GetSecurityBehavior().SetPasswordType(SecurityPasswordType.Digest);
                throw new UnauthorizedException();
            }
            // Advances to the next enum value and wraps from the last back to 0, which treats the
            // values as 0 to N-1.
            var nextType = (int)clientFactory.GetSecurityBehavior().GetPasswordType() + 1;
            if (nextType == typeCount)
            {
                nextType = 0;
            }

            clientFactory.GetSecurityBehavior().SetPasswordType((SecurityPasswordType)nextType);
        }

        /// <summary>
        /// A message containing "401", or "403" together with "basic" in any case, counts as an
        /// auth error. Otherwise the response body is read with the declared charset, or ASCII when
        /// none is given, and searched for "auth".
        /// </summary>
        private bool IsAuthError(WebException webException)
        {
            if (webException.Message.Contains("401") ||
                (webException.Message.Contains("403") &&
                 webException.Message.IndexOf("basic",
                     StringComparison.InvariantCultureIgnoreCase) != -1)) return true;
            if (webException.Response != null)
            {
                using (var responseStream = webException.Response.GetResponseStream())
                if (responseStream != null)
                {
                    var httpResponse = webException.Response as HttpWebResponse;
                    var encoding = httpResponse != null && !string.IsNullOrEmpty(httpResponse.CharacterSet)
                        ? Encoding.GetEncoding(httpResponse.CharacterSet)
                        : Encoding.ASCII;
                    using (var reader = new StreamReader(responseStream, encoding))
                    {
                        if (reader.ReadToEnd()
                            .IndexOf("auth", StringComparison.InvariantCultureIgnoreCase) != -1) 
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the exception's own message first, then the exception and its direct inner
        /// exception as WebExceptions, and does not inspect deeper nesting.
        /// </summary>
        private bool IsAuthFailure(Exception exception)
        {
            if (exception.Message.IndexOf("auth", StringComparison.InvariantCultureIgnoreCase) !=
                -1) return true;
            if (exception is WebException webException && IsAuthError(webException))
            {
                return true;
            }

            if (exception.InnerException is WebException innerWebException && IsAuthError(innerWebException))
            {
                return true;
            }

            return false;
        }
    }
}
