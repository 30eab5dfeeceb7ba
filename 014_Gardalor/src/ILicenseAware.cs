/*
 * Service whose license parameters can be both read and replaced.
 */
using Gardalor;
using Gardalor.Config;

interface ILicenseAware : IService
{
    LicParams LicenseParameters { get; set; }
}
