/// <summary>
/// Binds the program's SSL certificate to a local port, so that HTTPS on that port uses it.
/// </summary>
public interface ISslCertificateBinder
{
	void BindCertificateToPort(int port);
}
