/*
 * Base for the ONVIF service descriptors: subclasses supply a path and a namespace, and this class
 * turns them into the service address and the service list entry. Every subclass reports the same
 * version, 2.21, and defines its own capabilities object.
 */
namespace Gardalor.ClientServer.Onvif.ServiceImplementations.ServiceInfos
{
    using System;
    using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;

    internal abstract class OnvifServiceImplementationInfo<T>
    {
        #region Public Methods and Operators

        public Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Service GetOnvifService(string serverAddressWithPort)
        {
            // The version is fixed here and so identical for every service; changing it changes
            // all of them at once.
            return new Service
            {
                Namespace = Namespace,
                XAddr = GetXAddr(serverAddressWithPort),
                Version = new OnvifVersion
                {
                    Major = 2,
                    Minor = 21
                }
            };
        }

        public abstract T GetCapabilities(string serverAddressWithPort);

        protected string GetXAddr(string serverAddressWithPort)
        {
            // Plain concatenation with no separator handling: the address must not end with a
            // slash, or the result contains a double slash, since every path begins with one.
            return $"{serverAddressWithPort}{ServiceQuery}";
        }
        #endregion

        #region Protected Properties

        protected abstract string ServiceQuery { get; }

        protected abstract string Namespace { get; }
        #endregion
    }
}
