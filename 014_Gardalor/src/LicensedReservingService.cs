/*
 * Stores license parameters in a single read-write property and has no other logic.
 */
using Gardalor.Config;
using Gardalor;

class LicensedReservingService : ILicenseAware, IService, ILicenseParametersReader
{
    public LicParams LicenseParameters { get; set; }
}
