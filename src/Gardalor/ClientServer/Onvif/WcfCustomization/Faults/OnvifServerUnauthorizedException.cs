/*
 * Rejects a request as unauthorized. IsHttpAuth tells the error handler whether to answer 401 with
 * a Digest challenge or 400 without one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Gardalor.ClientServer.Onvif.WcfCustomization.Faults
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
                     Justification = "Onvif Device Specification")]
    class OnvifServerUnauthorizedException : ApplicationException {
        public OnvifServerUnauthorizedException(string message, bool isHttpAuth) : base(message) => IsHttpAuth = isHttpAuth;
        public bool IsHttpAuth { get; }
    }
}
