/*
 * Declares a service that returns a licensed archive provider for an integer index.
 */
using Gardalor;

public interface IArchiveRegistry : IService
{
  ILicensedArchiveProvider GetArchive(int index);
}
