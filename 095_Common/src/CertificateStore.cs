using System;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// Each call opens and closes the LocalMachine My store; Add and Remove need write access to it.
/// </summary>
class CertificateStore
{
    private readonly X509Store _store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
    /// <summary>
    /// Возвращает сертификат с заданным именем
    /// </summary>
    /// <param name="issuedTo"></param>
    /// <returns></returns>
    public X509Certificate2 FindByCommonName(string issuedTo)
    {
        _store.Open(OpenFlags.ReadOnly);
        try
        {
            // Only subjects that are exactly "CN=name", ignoring case, match. "CN=x, O=y" does not
            // match "x". The first match is returned; a null name throws.
            var subject = "CN=" + issuedTo.ToUpperInvariant();
            foreach (var x509Certificate2 in _store.Certificates)
            {
                if (x509Certificate2.Subject.ToUpperInvariant() == subject)
                {
                    return x509Certificate2;
                }
            }
        }
        finally
        {
            _store.Close();
        }
        return null;
    }

    /// <summary>
    /// Устанавливает сертификат в хранилище
    /// </summary>
    /// <param name="certificate"></param>
    public void AddCertificate(X509Certificate2 certificate)
    {
        _store.Open(OpenFlags.ReadWrite);
        try
        {
            _store.Add(certificate);
        }
        finally
        {
            _store.Close();
        }
    }

    /// <summary>
    /// Удаляет сертификат из хранилища
    /// </summary>
    /// <param name="certificate"></param>
    public void RemoveCertificate(X509Certificate2 certificate)
    {
        _store.Open(OpenFlags.ReadWrite);
        try
        {
            _store.Remove(certificate);
        }
        finally
        {
            _store.Close();
        }
    }
}
