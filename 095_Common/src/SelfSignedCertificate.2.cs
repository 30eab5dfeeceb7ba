using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

/// <summary>
/// Builds a self-signed certificate with a new key at construction and keeps it as
/// password-protected PFX bytes.
/// </summary>
public class SelfSignedCertificate
{
    public byte[] PfxData { get; private set; }
    private readonly string _friendlyName;
    /// <summary>
    /// Kept as plain text because ToX509Certificate needs it to open PfxData.
    /// </summary>
    private readonly string _pfxPassword;

    public SelfSignedCertificate(string issuedTo, string friendlyName, DateTime validFrom, DateTime validTo, string pfxPassword)
    {
        _friendlyName = friendlyName;
        _pfxPassword = pfxPassword;
        SecureString securePassword = ToSecureString(pfxPassword);
        PfxData = CreatePfx(issuedTo, validFrom, validTo, securePassword);
    }

    /// <summary>
    /// Создает новый самоподписанный сертификат с открытым ключом
    /// </summary>
    /// <param name="issuedTo">Имя сертификата</param>
    /// <param name="validFrom">Начало действия сертификата</param>
    /// <param name="validTo">Конец действия сертификата</param>
    /// <param name="pfxPassword">Пароль от сертификата</param>
    /// <returns></returns>
    private static byte[] CreatePfx(string issuedTo, DateTime validFrom, DateTime validTo, SecureString pfxPassword)
    {
        string subject = string.Format("CN={0}", issuedTo);
        byte[] result;
        TimeValue startTime = ToTimeValue(validFrom);
        TimeValue endTime = ToTimeValue(validTo);
        // The same GUID names the key container and goes into keyProvInfo, so the certificate
        // refers to this key. The finally block also uses it.
        string containerName = Guid.NewGuid().ToString();
        GCHandle pinnedData = default(GCHandle);
        IntPtr provider = IntPtr.Zero;
        IntPtr key = IntPtr.Zero;
        IntPtr certContext = IntPtr.Zero;
        IntPtr memoryStore = IntPtr.Zero;
        IntPtr storeCertContext = IntPtr.Zero;
        IntPtr passwordPtr = IntPtr.Zero;
        // Makes the finally block below run as a constrained region, so native handles are
        // released.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Check(AdvapiNative._l21eWWzAQHezmyi6jcDRoNGDRkl(out provider, containerName, null, 1, 8));
            Check(AdvapiNative._6UsQoaRXfmJ8NpdGGkjavK4d2WS(provider, 1, 1, out key));
            IntPtr errorString;
            int encodedSize = 0;
            // The subject string is pinned so its address stays valid during the native calls.
            pinnedData = GCHandle.Alloc(subject, GCHandleType.Pinned);
            // The first call passes no buffer and only sets encodedSize; the second fills
            // encodedName. On failure, errorString's text becomes the exception message.
            if (!NCryptNativeMethods._L6yN3NkSe6u7tFZDoFNQ3THLLAO(65537, pinnedData.AddrOfPinnedObject(), 3, IntPtr.Zero, null, ref encodedSize, out errorString))
            {
                throw new ArgumentException(Marshal.PtrToStringUni(errorString));
            }

            byte[] encodedName = new byte[encodedSize];
            if (!NCryptNativeMethods._L6yN3NkSe6u7tFZDoFNQ3THLLAO(65537, pinnedData.AddrOfPinnedObject(), 3, IntPtr.Zero, encodedName, ref encodedSize, out errorString))
            {
                throw new ArgumentException(Marshal.PtrToStringUni(errorString));
            }

            // The handle must be freed before it is reused, or the first pin would stay allocated.
            pinnedData.Free();
            pinnedData = GCHandle.Alloc(encodedName, GCHandleType.Pinned);

            // nameBlob points into the pinned encodedName, so the pin must outlive the certificate
            // creation call.
            NCryptNativeMethods._5M4pTlZlVdqckm0FiC87aPTYABE nameBlob = new NCryptNativeMethods._5M4pTlZlVdqckm0FiC87aPTYABE(encodedName.Length, pinnedData.AddrOfPinnedObject());
            NCryptNativeMethods._oODBZkUqNpwWP36zUeEZUBIxVdg keyProvInfo = default(NCryptNativeMethods._oODBZkUqNpwWP36zUeEZUBIxVdg);
            keyProvInfo._TtxoNYpZQn81bRqCmXLhv96W3DB = containerName;
            keyProvInfo._r94eWhOL9g677k24aCeJ0SR6H0p = 1;
            keyProvInfo._SUf6p0MBz0JMIOeqCh53ny4FrYc = 1;
            certContext = NCryptNativeMethods._18zR6SeZkXHo8GnS9GQKOHJSoIA(provider, ref nameBlob, 0, ref keyProvInfo, IntPtr.Zero, ref startTime, ref endTime, IntPtr.Zero);
            Check(certContext != IntPtr.Zero);
            pinnedData.Free();
            //Создаем пустое хранилище
            memoryStore = NCryptNativeMethods._mwdCWqkU3ps2qz69QbQCHQ59bv0("Memory", 0, IntPtr.Zero, 8192, IntPtr.Zero);
            Check(memoryStore != IntPtr.Zero);
            //В нем временно хранится зашифрованный private key
            Check(NCryptNativeMethods._eAqSIVG10OREJVfniv1vQzw3OKH(memoryStore, certContext, 1, out storeCertContext));
            NCryptNativeMethods._fUvpKsL8h5WBM6zPvwVN4byVvCF(storeCertContext, 2, 0, ref keyProvInfo);
            //Получается пароль для шифрования pfx
            passwordPtr = Marshal.SecureStringToCoTaskMemUnicode(pfxPassword);
            NCryptNativeMethods._5M4pTlZlVdqckm0FiC87aPTYABE pfxBlob = default(NCryptNativeMethods._5M4pTlZlVdqckm0FiC87aPTYABE);
            // Two passes: the first sets the blob length, then a buffer of that size is pinned and
            // the call repeated.
            Check(NCryptNativeMethods._i0M6MqwVB2A6MwiaFXrL35Stc8z(memoryStore, ref pfxBlob, passwordPtr, IntPtr.Zero, 7));
            result = new byte[pfxBlob._2oUSo69d2FFMMOracjHJjNJzQbj];
            pinnedData = GCHandle.Alloc(result, GCHandleType.Pinned);
            pfxBlob._duIyTg2ozsESIQX1fjVAX8UV2al = pinnedData.AddrOfPinnedObject();
            Check(NCryptNativeMethods._i0M6MqwVB2A6MwiaFXrL35Stc8z(memoryStore, ref pfxBlob, passwordPtr, IntPtr.Zero, 7));
            pinnedData.Free();
        }
        finally
        {
            if (passwordPtr != IntPtr.Zero)
            {
                // Clears the unmanaged password copy before freeing it.
                Marshal.ZeroFreeCoTaskMemUnicode(passwordPtr);
            }

            // The normal path has already freed it, so the check prevents a second Free.
            if (pinnedData.IsAllocated)
            {
                pinnedData.Free();
            }

            if (certContext != IntPtr.Zero)
            {
                NCryptNativeMethods._RkDQJa979L8SxbW1Dj1bIosUsoO(certContext);
            }

            if (storeCertContext != IntPtr.Zero)
            {
                NCryptNativeMethods._RkDQJa979L8SxbW1Dj1bIosUsoO(storeCertContext);
            }

            if (memoryStore != IntPtr.Zero)
            {
                NCryptNativeMethods._Ruj5OTbKJtyWQX8J6xOBoupAo6g(memoryStore, 0);
            }

            if (key != IntPtr.Zero)
            {
                AdvapiNative._yNMO9Ybum24ef0ndsuvQxcvAP6I(key);
            }

            if (provider != IntPtr.Zero)
            {
                AdvapiNative._zoWaXCW3uxvyQ44qapD5f9KDYbt(provider, 0);
                AdvapiNative._l21eWWzAQHezmyi6jcDRoNGDRkl(out provider, containerName, null, 1, 16);
            }
        }
        return result;
    }

    /// <summary>
    /// Создает и возвращает X590 самоподписанный сертификат
    /// </summary>
    public X509Certificate2 ToX509Certificate()
    {
        // MachineKeySet and PersistKeySet keep the private key in the machine key store after this
        // object is gone, where the machine-store certificate can reach it.
        X509Certificate2 cert = new X509Certificate2(
            PfxData,
            _pfxPassword,
            X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        // Throws InvalidCastException if the key is not an RSACryptoServiceProvider.
        RSACryptoServiceProvider key = (RSACryptoServiceProvider)cert.PrivateKey;
        CspParameters parameters = new CspParameters(key.CspKeyContainerInfo.ProviderType, key.CspKeyContainerInfo.ProviderName, key.CspKeyContainerInfo.KeyContainerName)
        {
            Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseArchivableKey,
            CryptoKeySecurity = key.CspKeyContainerInfo.CryptoKeySecurity
        };
        // Grants Authenticated Users read access to the key container. Opening the provider with
        // these parameters applies the rule.
        parameters.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), CryptoKeyRights.GenericRead, AccessControlType.Allow));
        RSACryptoServiceProvider key2 = new RSACryptoServiceProvider(parameters);
        cert.PrivateKey = key2;
        cert.FriendlyName = _friendlyName;
        return cert;
    }

    private static TimeValue ToTimeValue(DateTime dt)
    {
        // ToFileTime does not shift Utc-kind values, so UtcNow inputs stay UTC.
        long val = dt.ToFileTime();
        TimeValue ft;
        Check(KernelNative._XfB8IFARyy2s8fEY4bW321gkIwC(ref val, out ft));
        return ft;
    }

    private static void Check(bool mustBeTrue)
    {
        if (!mustBeTrue)
        {
            // Reads the last Win32 error, so it must run right after the failed native call.
            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }
    }

    /// <summary>
    /// A null string throws NullReferenceException.
    /// </summary>
    private static SecureString ToSecureString(string str)
    {
        SecureString secureString = new SecureString();
        string text = str;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            secureString.AppendChar(c);
        }
        return secureString;
    }
}
