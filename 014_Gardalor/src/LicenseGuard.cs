/*
 * Checks the product license on timer callbacks, either by verifying a signed license file against
 * a hardware key or, when secure mode is off, by polling a dongle. OnLicenseCheck builds the
 * signed payload and key material into static fields and then verifies them. OnLicenseRecheck
 * reuses those fields, so it depends on an earlier OnLicenseCheck having filled them; both take
 * the same lock on the secure-mode path. A failed first check raises a system event through
 * ReportLicenseFailure, while a failed recheck raises a different event through
 * ReportLicenseViolation and sets LicenseViolated.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal static class LicenseGuard
{
    #region Variables
    /// <summary>
    /// Bytes from the hardware key, filled in PrepareLicenseData and read again by the recheck.
    /// </summary>
    private static byte[] _keyMaterial;
    /// <summary>
    /// Sixteen header bytes followed by one 64-byte decoded block per license block; reallocated on
    /// every first check and kept for the recheck's RSA verification.
    /// </summary>
    private static byte[] _signedPayload;
    private static readonly object SyncRoot = new object();
    /// <summary>
    /// Set only by ReportLicenseViolation; nothing here clears it.
    /// </summary>
    public static bool LicenseViolated = false;
    public static Timer LicenseCheckTimer;
    public static Timer LicenseRetryTimer;

    public static Timer LicenseWatchTimer;
    public static Timer LicenseExpiryTimer;
    /// <summary>
    /// Pause between dongle retries, so a dongle that fails all three tries blocks the calling
    /// thread about 20 seconds before the failure is reported.
    /// </summary>
    private const int RetryDelayMilliseconds = 10000;
    #endregion

    #region Dongle
    private static bool IsDongleValid()
    {
        return DongleValidator.Validate((Guardant.Handle)ServerContext.GetGuardantHandle());
    }

    #endregion

    #region LicenseCheck

    public static void OnLicenseCheck(object state)
    {
        try
        {
            if (CryptoHelper.IsSecureModeEnabled())
            {
                lock (SyncRoot)
                {
                    var signature = new byte[256];
                    var expectedSignature = new byte[256];
                    // Sized for the layout PrepareLicenseData writes, e.g. with 3 blocks this is
                    // 16 + 3 * 64 = 208 bytes.
                    _signedPayload = new byte[16 + 64 * CryptoHelper.GetBlockCount()];


                    PrepareLicenseData(signature, expectedSignature);

                    VerifyLicense(

                        signature, expectedSignature);
                }
            }
            else
            {
                // Если ключ не был подключен или развычтен - попытаться повторить проверку.
                if (!IsDongleValid())
                {
                    // The dongle gets three tries with a sleep between them, each failure logged;
                    // only the third failure is reported.
                    ErrorLogger.GetLogger(Module.aa<string>(191409536u))
                        .LogInfo(Module.ac<string>(2251165011u));
                    Thread.Sleep(RetryDelayMilliseconds);

                    if (!IsDongleValid())
                    {
                        ErrorLogger.GetLogger(Module.ac<string>(1756564672u))
                            .LogInfo(Module.ac<string>(141234287u));
                        Thread.Sleep(RetryDelayMilliseconds);

                        if (!IsDongleValid())
                        {
                            ErrorLogger.GetLogger(Module.z<string>(1178603392u))
                                .LogInfo(Module.ab<string>(2778385319u));
                            ReportLicenseFailure();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as one while loading the license or reading the key, counts as a
            // failed check and is reported.
            ErrorLogger.LogException(ex, Module.ac<string>(4210884039u));
            if (LogSettings.IsDebugLogging)
            {
                ErrorLogger.GetLogger(Module.ac<string>(1756564672u))
                    .LogInfo(Module.ac<string>(2100953315u));
            }
            ReportLicenseFailure();
        }
    }

    private static void PrepareLicenseData(byte[] signature, byte[] expectedSignature)
    {
        var licenseData = CryptoHelper.LoadLicenseData();
        var licenseFileType =
            CryptoHelper.GetLicFileType(licenseData);

        _keyMaterial =
            HaspValidator.GetKeyBytes(
                HaspValidator.GetKeyMaterialSource().KeyValue);

        // Bytes 8 to 23 of the license file become the payload header.
        Buffer.BlockCopy(licenseData, 8, _signedPayload, 0, 16);

        // Each block copies 60 source bytes into a 64-byte buffer, leaving four zero bytes before
        // decoding. Type-1 files place blocks every 60 bytes, other types every 312, so block 2
        // starts at 24 + 2 * 60 = 144 or at 24 + 2 * 312 = 648.
        for (var index = 0; index < CryptoHelper.GetBlockCount(); index++)
        {
            var block = new byte[64];
            if (licenseFileType == Gardalor.Protection.LicFileTypes.LicFileType1)
            {
                Buffer.BlockCopy(licenseData, 24 + index * 60,
                    block, 0, 60);
            }
            else
            {
                Buffer.BlockCopy(licenseData, 24 + index * 312,
                    block, 0, 60);
            }

            // The decoded block is written starting at 16 + index * 64, e.g. offset 144 for block
            // 2.
            PayloadDecoder.Decode(block).CopyTo(
                _signedPayload, 16 + index * 64);
        }

        // The signature comes from the key material after a 16-byte plus 60-per-block prefix, and
        // the expected copy comes from the license file after the 312-per-block region, whatever
        // the file type.
        Buffer.BlockCopy(_keyMaterial, 16 + 60 * CryptoHelper.GetBlockCount(), signature, 0, 256);
        Buffer.BlockCopy(licenseData, 24 + 312 * CryptoHelper.GetBlockCount(), expectedSignature, 0, 256);
    }

    private static void VerifyLicense(byte[] signature, byte[] expectedSignature)
    {
        // A mismatching byte reports a failure but does not return, so the RSA verification below
        // still runs.
        for (var index = 0; index < 256; index++)
        {
            if (expectedSignature[index] != signature[index])
            {
                if (LogSettings.IsDebugLogging)
                {
                    ErrorLogger.GetLogger(Module.aa<string>(191409536u)).LogInfo(Module.aa<string>(1196285518u));
                }

                ReportLicenseFailure();
            }
        }

        var cspParameters = new CspParameters();
        // KeyNumber 1 selects the exchange key slot, and PersistKeyInCsp false keeps the temporary
        // key container from being stored.
        cspParameters.KeyNumber = 1;
        using (var rsaProvider = new RSACryptoServiceProvider(2048, cspParameters)
        {
            PersistKeyInCsp = false
        })
        {
            try
            {
                // Loads the public key from an embedded XML string, then checks the key's
                // signature against a SHA-1 hash of the assembled payload.
                rsaProvider.FromXmlString(Module.y<string>(405995071u));

                if (!rsaProvider.VerifyData(_signedPayload, new SHA1CryptoServiceProvider(), signature))
                {
                    if (LogSettings.IsDebugLogging)
                    {
                        ErrorLogger.GetLogger(Module.y<string>(3665656156u)).LogInfo(Module.z<string>(2688418814u));
                    }

                    ReportLicenseFailure();
                }
            }
            finally
            {
                rsaProvider.PersistKeyInCsp = false;
            }
        }
    }

    private static void ReportLicenseFailure()
    {
        try
        {
            // Builds message event 35 with a fresh id as a director action event; a failure to
            // build or send it is only logged.
            var coreEvent =
                CoreEvent.CreateSystemEvent(
                    new ServerUcmMessageEvent(35, Guid.NewGuid()),
                    InitiatorProvider.GetInitiator(SystemInitiatorTypes.Unknown),
                    EventCategories.DirectorActionEvent)
                ;

            ServerContext.DistributeCoreEvent(coreEvent);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, Module.ac<string>(287962493u));
        }
    }
    #endregion

    #region LicenseRecheck

    public static void OnLicenseRecheck(object state)
    {
        try
        {
            if (CryptoHelper.IsSecureModeEnabled())
            {
                lock (SyncRoot)
                {
                    // Only the license file is reloaded. Key material and payload come from the
                    // last OnLicenseCheck, so if none has run, _keyMaterial is null, the copy
                    // throws and the catch reports a violation.
                    var licenseData = CryptoHelper.LoadLicenseData();
                    var signature = new byte[256];
                    var expectedSignature = new byte[256];


                    Buffer.BlockCopy(_keyMaterial, 16 + 60 * CryptoHelper.GetBlockCount(), signature,
                        0, 256);
                    Buffer.BlockCopy(licenseData, 24 + 312 * CryptoHelper.GetBlockCount(), expectedSignature,
                        0, 256);

                    ReverifyLicense(
                        signature, expectedSignature);
                }
            }
            else
            {
                // Если ключ не был подключен или развычтен - попытаться повторить проверку.
                if (!IsDongleValid())
                {
                    // Same three-try dongle poll as the first check, except that the final failure
                    // reports a violation.
                    ErrorLogger.GetLogger(Module.ac<string>(1756564672u))
                        .LogInfo(Module.aa<string>(486277354u));
                    Thread.Sleep(RetryDelayMilliseconds);

                    if (!IsDongleValid())
                    {
                        ErrorLogger.GetLogger(Module.z<string>(1178603392u))
                            .LogInfo(Module.ac<string>(590127630u));
                        Thread.Sleep(RetryDelayMilliseconds);

                        if (!IsDongleValid())
                        {
                            ErrorLogger.GetLogger(Module.aa<string>(191409536u))
                                .LogInfo(Module.aa<string>(328497762u));
                            ReportLicenseViolation();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, Module.z<string>(1701111842u));
            ReportLicenseViolation();
        }
    }

    private static void ReverifyLicense(byte[] signature, byte[] expectedSignature)
    {
        for (var index = 0; index < 256; index++)
        {
            if (expectedSignature[index] != signature[index])
            {
                if (LogSettings.IsDebugLogging)
                {
                    ErrorLogger.GetLogger(Module.ac<string>(1756564672u)).LogInfo(Module.z<string>(2030214166u));
                }

                ReportLicenseViolation();
            }
        }

        var cspParameters = new CspParameters();
        cspParameters.KeyNumber = 1;
        using (var rsaProvider = new RSACryptoServiceProvider(2048, cspParameters)
        {
            PersistKeyInCsp = false
        })
        {
            try
            {
                rsaProvider.FromXmlString(Module.y<string>(405995071u));

                // Verifies the payload kept from the first check, not one rebuilt from the
                // reloaded file.
                if (!rsaProvider.VerifyData(_signedPayload, new SHA1CryptoServiceProvider(), signature))
                {
                    if (LogSettings.IsDebugLogging)
                    {
                        ErrorLogger.GetLogger(Module.ab<string>(3748524332u)).LogInfo(Module.z<string>(1088659175u));
                    }

                    ReportLicenseViolation();
                }
            }
            finally
            {
                rsaProvider.PersistKeyInCsp = false;
            }
        }
    }

    private static void ReportLicenseViolation()
    {
        try
        {
            var coreEvent =
                CoreEvent.CreateSystemEvent(
                    new ServerFcmMessageEvent(),
                    InitiatorProvider.GetInitiator(SystemInitiatorTypes.Unknown),
                    EventCategories.DirectorActionEvent)
                ;
            ServerContext.DistributeCoreEvent(coreEvent);
            // Set only after the event has been distributed; if building or sending it throws, the
            // flag is left unchanged.
            LicenseViolated = true;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, Module.aa<string>(3424167824u));
        }
    }
    #endregion
}
