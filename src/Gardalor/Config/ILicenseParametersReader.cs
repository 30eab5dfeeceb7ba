namespace Gardalor.Config
{
	/// <summary>
	/// The licence the server holds, as its request processors read it (LicensedReservingService, the holder the
	/// server's start sets): null until a licence is loaded.
	/// </summary>
	public interface ILicenseParametersReader
	{
		LicParams LicenseParameters { get; }
	}
}
