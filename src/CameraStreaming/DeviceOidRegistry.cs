/*
 * Fills the base registry with fixed SNMP object identifiers when an instance is constructed. It
 * registers five model OIDs that differ only in their last component, 0 through 4, and one extra
 * OID from the neighbouring 4.2.3 branch. Nothing else is registered.
 */
namespace CameraStreaming
{
    internal class DeviceOidRegistry : OidRegistryBase
    {
        #region рабочий енумератор

        public DeviceOidRegistry()
        {
            RegisterModelOids(new[]
                {
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.2.1.1.2.0"),
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.2.1.1.2.1"),
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.2.1.1.2.2"),
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.2.1.1.2.3"),
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.2.1.1.2.4"),
                
                });
            RegisterExtraOids(new[]
                {
                    new ObjectIdentifier("1.3.6.1.4.1.42019.4.2.3.1.1.2.0")
                
                });
        }
        #endregion
    }
}
