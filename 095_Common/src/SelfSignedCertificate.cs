/*
 * Builds a self-signed RSA certificate through CryptoAPI interop and keeps it as
 * password-protected PFX bytes. The constructor does all the native work at once. A temporary key
 * container named by a fresh GUID gets an exportable exchange key, the subject name is encoded,
 * the certificate is self-signed, and it is placed in an in-memory store. That store is exported
 * as PFX, and the container is then deleted. ToX509Certificate2 later loads those bytes into the
 * machine key store and grants authenticated users read access to the private key. Native failures
 * surface through Check as exceptions built from the last Win32 error.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

internal class SelfSignedCertificate
{
    private const int ProvRsaFull = 1;
    private const int CryptNewKeySet = 0x8;
    private const int CryptDeleteKeySet = 0x10;
    private const int AtKeyExchange = 1;
    private const int CryptExportable = 1;
    private const int X509AsnEncoding = 0x1;
    private const int Pkcs7AsnEncoding = 0x10000;
    private const int CertX500NameStr = 3;
    private const int CertStoreCreateNewFlag = 0x2000;
    private const int CertStoreAddNew = 1;
    private const int CertKeyProvInfoPropId = 2;
    private const int ReportNoPrivateKey = 0x1;
    private const int ReportNotAbleToExportPrivateKey = 0x2;
    private const int ExportPrivateKeys = 0x4;

    [NotNull] private readonly string _friendlyName;
    /// <summary>
    /// The plain password is kept so ToX509Certificate2 can open the PFX bytes again later.
    /// </summary>
    [NotNull] private readonly string _password;
   [NotNull] private byte[] _certificateData;

    [NotNull]
    public byte[] CertificateData
    {
        get { return _certificateData; }
        private set { _certificateData = value; }
    }

    public SelfSignedCertificate([NotNull] string subjectName, [NotNull] string friendlyName, DateTime validFrom, DateTime validTo, string password)
    {
        _friendlyName = friendlyName;
        _password = password;
        // A SecureString copy is passed to the native export, which takes the password as an
        // unmanaged Unicode buffer.
        var securePassword = ToSecureString(password);
        CertificateData = CreateCertificateData(subjectName, validFrom, validTo, securePassword);
    }

    [NotNull]
    private static byte[] CreateCertificateData([NotNull] string subjectName, DateTime validFrom, DateTime validTo, [NotNull] System.Security.SecureString password)
    {
        // The subject becomes an X.500 string holding a single common name. For example,
        // "server01" gives "CN=server01".
        var subject = String.Format("CN={0}", subjectName);

        byte[] pfxData;

        var startTime = ToSystemTime(validFrom);
        var endTime = ToSystemTime(validTo);
        // A fresh GUID names the key container so each run gets its own container. The finally
        // block deletes the container again by this same name.
        var containerName = Guid.NewGuid().ToString();

        // Every native handle starts as zero or unallocated, so the finally block can tell which
        // ones were acquired and release only those.
        GCHandle handle = default(GCHandle);
        var provider = IntPtr.Zero;
        var key = IntPtr.Zero;
        var certificateContext = IntPtr.Zero;
        var store = IntPtr.Zero;
        var storeCertificateContext = IntPtr.Zero;
        var passwordPointer = IntPtr.Zero;
        // Marks the following try block as a constrained execution region, so the finally cleanup
        // is prepared before the native calls run.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // Create the key container named by the GUID - this is to avoid conflicts
            Check(NativeMethods.CryptAcquireContext(out provider, containerName, null, ProvRsaFull, CryptNewKeySet));

            //Generate the private key
            Check(NativeMethods.CryptGenKey(provider, AtKeyExchange, CryptExportable, out key));

            // Encode the subject
            var encodedLength = 0;
            // The subject string is pinned so its characters can be passed by address.
            // CertStrToName is called twice: first with a null buffer to learn the encoded length,
            // then again to fill a buffer of exactly that size.
            handle = GCHandle.Alloc(subject, GCHandleType.Pinned);
            if (!NativeCryptoInterop.CertStrToName(X509AsnEncoding | Pkcs7AsnEncoding, handle.AddrOfPinnedObject(), CertX500NameStr, IntPtr.Zero, null, ref encodedLength, out var errorString))
            {
                throw new ArgumentException(Marshal.PtrToStringUni(errorString));
            }
            var encodedSubject = new byte[encodedLength];
            if (!NativeCryptoInterop.CertStrToName(X509AsnEncoding | Pkcs7AsnEncoding, handle.AddrOfPinnedObject(), CertX500NameStr, IntPtr.Zero, encodedSubject, ref encodedLength, out errorString))
            {
                throw new ArgumentException(Marshal.PtrToStringUni(errorString));
            }
            // One handle variable is reused. The pin on the string must therefore be freed before
            // the encoded bytes are pinned, or the first pin would never be released.
            handle.Free();
            handle = GCHandle.Alloc(encodedSubject, GCHandleType.Pinned);
            var subjectBlob = new NativeCryptoInterop.CryptoApiBlob(encodedSubject.Length, handle.AddrOfPinnedObject());

            // The provider information names the container, provider type and key spec holding the
            // private key. This ties the certificate to the key generated above.
            var providerInformation = new NativeCryptoInterop.CryptKeyProviderInformation();
            providerInformation.ContainerName = containerName;
            providerInformation.ProviderType = ProvRsaFull;
            providerInformation.KeySpec = AtKeyExchange;
            certificateContext = NativeCryptoInterop.CertCreateSelfSignCertificate(provider, ref subjectBlob, 0, ref providerInformation, IntPtr.Zero, ref startTime, ref endTime, IntPtr.Zero);
            Check(certificateContext != IntPtr.Zero);

            // The encoded subject is no longer needed once the certificate exists, so its pin is
            // released here.
            handle.Free();
            // A new memory store holds only this certificate, so the PFX export contains just this
            // certificate and its key.
            store = NativeCryptoInterop.CertOpenStore("Memory", 0, IntPtr.Zero, CertStoreCreateNewFlag, IntPtr.Zero);
            Check(store != IntPtr.Zero);

            Check(NativeCryptoInterop.CertAddCertificateContextToStore(store, certificateContext, CertStoreAddNew, out storeCertificateContext));

            // The key provider property is set on the store's copy of the certificate, because
            // that copy is the one being exported.
            NativeCryptoInterop.CertSetCertificateContextProperty(storeCertificateContext, CertKeyProvInfoPropId, 0, ref providerInformation);
            passwordPointer = System.Runtime.InteropServices.Marshal.SecureStringToCoTaskMemUnicode(password);
            var pfxBlob = default(NativeCryptoInterop.CryptoApiBlob);
            // The first export call, made with an empty blob, only reports the needed size in
            // DataLength. The second call, after a pinned buffer of that size is attached, writes
            // the PFX bytes. The report flags make the export fail if the private key is missing
            // or cannot be exported.
            Check(NativeCryptoInterop.PFXExportCertStoreEx(store, ref pfxBlob, passwordPointer, IntPtr.Zero, ExportPrivateKeys | ReportNoPrivateKey | ReportNotAbleToExportPrivateKey));
            pfxData = new byte[pfxBlob.DataLength];
            handle = GCHandle.Alloc(pfxData, GCHandleType.Pinned);
            pfxBlob.Data = handle.AddrOfPinnedObject();
            Check(NativeCryptoInterop.PFXExportCertStoreEx(store, ref pfxBlob, passwordPointer, IntPtr.Zero, ExportPrivateKeys | ReportNoPrivateKey | ReportNotAbleToExportPrivateKey));

            handle.Free();
        }
        finally
        {
            // Cleanup is guarded by the zero and allocation checks, so a failure at any step frees
            // only what was acquired. The unmanaged copy of the password is zeroed before it is
            // freed.
            if (passwordPointer != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeCoTaskMemUnicode(passwordPointer);
            }
            if (handle.IsAllocated)
            {
                handle.Free();
            }
            if (certificateContext != IntPtr.Zero)
            {
                NativeCryptoInterop.CertFreeCertificateContext(certificateContext);
            }
            if (storeCertificateContext != IntPtr.Zero)
            {
                NativeCryptoInterop.CertFreeCertificateContext(storeCertificateContext);
            }
            if (store != IntPtr.Zero)
            {
                NativeCryptoInterop.CertCloseStore(store, 0);
            }

            if (key != IntPtr.Zero)
            {
                NativeMethods.CryptDestroyKey(key);
            }

            if (provider != IntPtr.Zero)
            {
                // Delete the keycontainer using the GUID.
                NativeMethods.CryptReleaseContext(provider, 0);
                // Reopening the context with the delete flag removes the temporary container, so
                // the private key then lives only inside the exported PFX bytes.
                NativeMethods.CryptAcquireContext(out provider, containerName, null, ProvRsaFull, CryptDeleteKeySet);
            }
        }

        return pfxData;
    }


    [NotNull]
    public System.Security.Cryptography.X509Certificates.X509Certificate2 ToX509Certificate2()
    {
        // The key is loaded into the machine key set, marked exportable, and persisted, so its
        // container outlives this certificate object.
        const System.Security.Cryptography.X509Certificates.X509KeyStorageFlags storageFlags =
            System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet |
            System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable |
            System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet;

        var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(CertificateData, _password, storageFlags);
        // The loaded key is cast to RSACryptoServiceProvider, matching the full RSA provider type
        // used when the key was created.
        var currentKey = (System.Security.Cryptography.RSACryptoServiceProvider) certificate.PrivateKey;
        // New CSP parameters point at the same provider and container as the loaded key, in the
        // machine store. They start from that key's current access rules.
        var parameters = new System.Security.Cryptography.CspParameters(currentKey.CspKeyContainerInfo.ProviderType, currentKey.CspKeyContainerInfo.ProviderName, currentKey.CspKeyContainerInfo.KeyContainerName) {Flags = System.Security.Cryptography.CspProviderFlags.UseMachineKeyStore | System.Security.Cryptography.CspProviderFlags.UseArchivableKey,  CryptoKeySecurity = currentKey.CspKeyContainerInfo.CryptoKeySecurity};
        // The added rule lets every authenticated user read the key, so accounts other than the
        // creating one can open the private key.
        parameters.CryptoKeySecurity.AddAccessRule(new System.Security.AccessControl.CryptoKeyAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null), System.Security.AccessControl.CryptoKeyRights.GenericRead, System.Security.AccessControl.AccessControlType.Allow));

        // The key object built from these parameters replaces the certificate's private key.
        var newKey = new System.Security.Cryptography.RSACryptoServiceProvider(parameters);

        certificate.PrivateKey = newKey;
        certificate.FriendlyName = _friendlyName;
        return certificate;
    }

    private static SystemTime ToSystemTime(DateTime dateTime)
    {
        // ToFileTime converts to UTC and treats an unspecified Kind as local time.
        // FileTimeToSystemTime then gives the SYSTEMTIME structure that the native certificate
        // call takes.
        var fileTime = dateTime.ToFileTime();
        SystemTime systemTime;
        Check(DumpProcessHelper.FileTimeToSystemTime(ref fileTime, out systemTime));
        return systemTime;
    }

    private static void Check(bool result)
    {
        if (!result)
        {
            // Converts the last Win32 error recorded for the failing native call into an HRESULT
            // and throws the matching exception.
            System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error());
        }
    }

    private static System.Security.SecureString ToSecureString(string value)
    {
        // Copies the string one character at a time into a SecureString, so a null value throws
        // when it is enumerated.
        var secureString = new System.Security.SecureString();
        var text = value;

        foreach (var character in text)
        {
            var current = character;

            secureString.AppendChar(current);
        }

        return secureString;
    }
}
