/*
 * Checks the server's license at start-up by finding a Guardant or HASP hardware key, then
 * checking the license's device brands, edition and time limit. On first start it also reads two
 * registration blobs and writes parts of them to the key. ReadSystemKeyParameters drives the
 * sequence. It first calls InitializeLicensingEnvironment, which opens the key session
 * (guardantHandle or haspDevice) that the later key writes need, and then builds
 * LicenseParameters, which the checks read. Throughout, CheckHardwareKey picks the Guardant path
 * when true and the HASP path when false. Most failures print a message, report a ServerProblem
 * code and return false.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using Guardant;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.PlatformDependent.Daemon.Exceptions;

    public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
    {
        #region Licensing

        /// <summary>
        /// Returns true only when a key was found and a session to it is open; on Guardant that
        /// leaves guardantHandle set, on HASP haspDevice set.
        /// </summary>
        bool InitializeLicensingEnvironment()
        {
            // Any exception from the reset becomes a plain false, and the exception itself is
            // discarded, so only the generic init-failed problem is reported.
            try
            {
                ResetLicenseState();
            }
            catch (Exception)
            {
                Console.WriteLine(ProgramMessages.LICENSING_ENVIRONMENT_INIT_FAILED);
                ErrorLogWriter.OnCriticalError(this, ShellContextMessages.LICENSING_ENVIRONMENT_INIT_FAILED);
                ReportServerProblem(Gardalor.ServerProblems.LicensingEnvironmentInitFailed);
                return false;
            }

            // When IsLicenseTrial returns false, the method reports the daemon as not installed
            // and stops, before any key is looked for.
            if (!IsLicenseTrial())
            {
                Console.WriteLine(ProgramMessages.LICENSING_DAEMON_NOT_INSTALLED);
                ErrorLogWriter.OnCriticalError(this, ShellContextMessages.LICENSING_DAEMON_NOT_INSTALLED);
                ReportServerProblem(Gardalor.ServerProblems.LicensingDaemonNotInstalled);
                return false;
            }

            if (CheckHardwareKey())
            {
                uint features = GetHardwareKeyVersion();
                // A features value of zero means no usable Guardant key; any other value is logged
                // in hex, so 255 is written as "FF".
                if (features == 0)
                {
                    Console.WriteLine(ProgramMessages.LICENSING_KEY_SEARCH_FAILED);
                    ErrorLogWriter.OnCriticalError(this, ShellContextMessages.LICENSING_KEY_SEARCH_FAILED);
                    ReportServerProblem(Gardalor.ServerProblems.LicensingEnvironmentInitFailed);
                    return false;
                }

                logger.LogInfo("Found key. Features = " + features.ToString("X"));
                // guardantHandle is filled by reference and later used for Guardant decryption.
                // isRecordingEnabled stays true even if the transaction then fails.
                bool connected = DongleValidator.BasicStart(features, ref guardantHandle);
                if (connected)
                {
                    isRecordingEnabled = true;
                    connected = DongleValidator.LockKeyChannel(guardantHandle);
                }
                // Covers both BasicStart failing and LockKeyChannel failing after a successful
                // start; either way the caller receives false.
                if (!connected)
                {
                    Console.WriteLine("No key for this GalsaVel (Guardant)");

                    ClientNotifier.NotifyError(this, "Brirarel licensing daemon startup error (guardant)");

                    ReportServerProblem(Gardalor.ServerProblems.LicensingKeySearchFailed);
                    return false;
                }
            }
            else
            {
                // Waits for the daemon service to be running before the key is queried. If it
                // never starts, only a log line is written and the KeyNumber check below catches
                // the failure.
                TryUpDaemonService();
                HaspKeyCode header = HaspValidator.GetActiveKeyCode();

                // A KeyNumber of zero is treated as no key present.
                if (header.KeyNumber == 0)
                {
                    Console.WriteLine("No key for this device");
                    ClientNotifier.NotifyError(this, "Brirarel licensing daemon startup error (hasp)");
                    ReportServerProblem(Gardalor.ServerProblems.InvalidKey);
                    return false;
                }

                logger.LogInfo("Found key. Distributor id = " + header.KeyNumber + ", developer id = " + header.SecurityFlag);

                int fixedHaspId = HaspValidator.GetActiveKeyNumber();
                logger.LogInfo(string.Format("Key fixed id = {0}", fixedHaspId));
                // The key number read a second time must equal the one in the key header,
                // otherwise start-up is refused.
                if (fixedHaspId != header.KeyNumber)
                {
                    Console.WriteLine("Key id does not match");
                    ClientNotifier.NotifyError(this, "Brirarel licensing key id mismatch (hasp)");
                    ReportServerProblem(Gardalor.ServerProblems.KeyIdMismatch);
                    return false;
                }

                haspDevice = HaspValidator.CreateSession();
                if (haspDevice == null)
                {
                    Console.WriteLine("Cant connect to key");
                    ClientNotifier.NotifyError(this, "Brirarel licensing daemon startup error (hasp)");

                    ReportServerProblem(Gardalor.ServerProblems.LicensingKeyConnectionESC);
                    return false;
                }

                // On first start the key number, widened to ulong, is passed to
                // WriteProtectedBlocks before any registration data is processed.
                if (isFirstStart)
                {
                    WriteProtectedBlocks((ulong)header.KeyNumber);
                }
            }
            return true;
        }

        /// <summary>
        /// The order matters: the key session opened by InitializeLicensingEnvironment is needed by
        /// the first-start writes further down. Any exception inside, including the two thrown
        /// deliberately below, is logged and turned into false.
        /// </summary>
        bool ReadSystemKeyParameters()
        {
            try
            {
                if (!CheckSystemFlag()) return false;
                if (!InitializeLicensingEnvironment()) return false;
                var GrdHasps = GetSupportedCameraIndexes();
                LicenseParameters = CreateLicParams(GrdHasps);

                ErrorLogWriter.OnCriticalError(this, GetLicenseLogString(LicenseParameters));

                if (!VerifyLicenseOptions())
                {
                    Console.WriteLine(ProgramMessages.INVALID_FEATURE_SWITCH_SET);
                    ErrorLogWriter.OnCriticalError(this, ShellContextMessages.INVALID_FEATURE_SWITCH_SET);
                    ReportServerProblem(Gardalor.ServerProblems.InvalidSoftware);
                    return false;
                }
                if (!BrirarelEditionsIsEqual())
                {
                    Console.WriteLine(ProgramMessages.INVALID_SYSTEM_SOFTWARE);
                    ErrorLogWriter.OnCriticalError(this, ShellContextMessages.INVALID_SYSTEM_SOFTWARE);
                    ReportServerProblem(Gardalor.ServerProblems.InvalidSoftwareEdition);
                    return false;
                }
                // A null time limit means no expiry. Otherwise a limit earlier than the local
                // current time stops start-up.
                if (GetTimeLimit(LicenseParameters).HasValue)
                    if (GetTimeLimit(LicenseParameters).Value < DateTime.Now)
                    {
                        Console.WriteLine(ConcatStrings(ProgramMessages.SERVER_KEY_VALIDITY_EXPIRED, GetTimeLimitText(LicenseParameters)));
                        ErrorLogWriter.OnCriticalError(this, ConcatStrings(ShellContextMessages.SERVER_KEY_VALIDITY_EXPIRED, GetTimeLimitText(LicenseParameters)));
                        ReportServerProblem(Gardalor.ServerProblems.TimeByLicenseIsOut);
                        return false;
                    }

                // Without ChannelTimeBuffer, the read offsets below come from these values: with a
                // hardware key the first blob is read from 4 + 432 = 436, otherwise from 8 + 312 =
                // 320.
                var HaspDevCount = CheckHardwareKey() ? 4 : 8;
                var GuidsCnt = 40;
                var InfoChannelDataLen = CheckHardwareKey() ? 432 : 312; // Bytes

                if (isFirstStart)
                {
                    byte[] seed = DecodeBase64("gardalorRegistration");
                    var tempOut = new char[seed.Length];

                    for (int i = 0; i < tempOut.Length; i++)
                        tempOut[i] = (char)seed[i];

                    string regKey = CreateStringFromChars(tempOut);

                    var bite = GetStringBytes(CombinePath(GetAppVersion(), regKey));
                    // The file content must be non-null even when ChannelTimeBuffer is set,
                    // because this check runs before the buffer replaces the content.
                    if (bite == null)
                        throw CreateException("Unexpected registration content");

                    if (ChannelTimeBuffer != null)
                    {
                        bite = ChannelTimeBuffer;
                    }

                    DateTime K2C;
                    byte[] r;
                    var strm = CreateMemoryStream(bite);
                    try
                    {
                        var brdr = CreateBinaryReader(strm);
                        try
                        {
                            // The absolute Seek that follows sets the position regardless of this
                            // 4-byte read.
                            if (CheckHardwareKey())
                                ReadUInt32Value(brdr);

                            if (ChannelTimeBuffer == null)
                            {
                                SeekStream(strm, HaspDevCount + InfoChannelDataLen, SeekOrigin.Begin);
                            }
                            else
                            {
                                SeekStream(strm, 252L, SeekOrigin.Begin);
                            }

                            // With no ChannelTimeBuffer, EntrySize + 120 bytes are skipped before
                            // the timestamp. With a buffer nothing is skipped, so the Int64 is
                            // read directly at offset 252.
                            byte[] l = new byte[EntrySize + 3 * GuidsCnt];
                            if (ChannelTimeBuffer == null)
                            {
                                ReadStreamBytes(strm, l, 0, l.Length);
                            }
                            // The eight bytes are read little-endian as a FILETIME. A negative
                            // value makes FromFileTimeUtc throw, which the outer catch turns into
                            // false.
                            K2C = DateTime.FromFileTimeUtc(ReadInt64Value(brdr));

                            r = new byte[244];
                            ReadStreamBytes(strm, r, 0, r.Length);
                        }
                        finally
                        {
                            if (brdr != null)
                                DisposeResource(brdr);
                        }
                    }
                    finally
                    {
                        if (strm != null)
                            DisposeResource(strm);
                    }

                    licenseDate = K2C;

                    // The 244 bytes and the timestamp as eight bytes go to the key: on Guardant
                    // through algorithm 2 with CFB decrypt mode, on HASP into file 2.
                    if (CheckHardwareKey())
                    {
                        DongleValidator.WriteDataToKey(guardantHandle, ToGrdAlgNum(2u), r, AddGrdAm(GrdAM.CFB, GrdAM.Decrypt), BitConverter.GetBytes(K2C.ToFileTimeUtc()));
                    }
                    else
                    {
                        HaspValidator.WriteFile(haspDevice, 2, r, K2C.ToFileTimeUtc());
                    }
                    // Kept in keyBytes; licenseDate above keeps the timestamp from this same blob.
                    keyBytes = r;

                    // The second blob is read from the updates folder under the same registration
                    // name, with the same layout as the first but at doubled offsets.
                    byte[] content = GetStringBytes(Path.Combine(AppPaths.GetUpdatesFolder(), regKey));

                    if (content == null)
                        throw new Exception("Unexpected key content");

                    if (ChannelTimeBuffer != null)
                        content = ChannelTimeBuffer;

                    DateTime LDT;
                    byte[] challangeResponse;
                    using (var stream = new MemoryStream(content))
                    {
                        using (var reader = new BinaryReader(stream))
                        {
                            if (CheckHardwareKey())
                                reader.ReadUInt32();

                            if (ChannelTimeBuffer == null)
                            {
                                // For example, with a hardware key this seeks to 4 + 432 * 2 =
                                // 868, without one to 8 + 312 * 2 = 632; with a ChannelTimeBuffer
                                // it uses the fixed 504.
                                stream.Seek(HaspDevCount + InfoChannelDataLen * 2, SeekOrigin.Begin);
                            }
                            else
                            {
                                stream.Seek(504L, SeekOrigin.Begin);
                            }

                            var bite2 = new byte[EntrySize + 3 * GuidsCnt];
                            if (ChannelTimeBuffer == null)
                            {
                                stream.Read(bite2, 0, bite2.Length);
                            }

                            LDT = DateTime.FromFileTimeUtc(reader.ReadInt64());

                            challangeResponse = new byte[244];
                            stream.Read(challangeResponse, 0, challangeResponse.Length);
                        }
                    }

                    // The timestamp and the 244-byte block are stored on
                    // InfoChannelRequestProcessor, so they are shared beyond this class.
                    InfoChannelRequestProcessor.K2CLdt = LDT;

                    // The same write as for the first blob, but with algorithm number 4 on
                    // Guardant and file 4 on HASP.
                    if (CheckHardwareKey())
                    {
                        DongleValidator.WriteDataToKey(guardantHandle, (GrdAlgNum)4, challangeResponse, AddGrdAm(GrdAM.CFB, GrdAM.Decrypt), BitConverter.GetBytes(LDT.ToFileTimeUtc()));
                    }
                    else
                    {
                        HaspValidator.WriteFile(haspDevice, 4, challangeResponse, LDT.ToFileTimeUtc());
                    }
                    InfoChannelRequestProcessor.K2CScb = challangeResponse;
                }

                return true;

            }
            catch (Exception ex)
            {
                LoggerFactory.LogError(ex, "Read parameters error");
                return false;
            }

        }

        /// <summary>
        /// Collects the brand name of every registered device capability and lets the validator
        /// decide, together with the product type and the server feature flag, whether the set is
        /// allowed.
        /// </summary>
        bool VerifyLicenseOptions()
        {
            var brandNames = PluginFactory.GetDeviceRegistry().Capabilities.Values.Select(a => a.DevTypeBrandName).ToList();
            return new CameraPluginLicenseValidator(GetProductType(LicenseParameters), brandNames, IsServerFeatureEnabled()).IsAllowed();
        }

        bool BrirarelEditionsIsEqual()
        {
            var keyEdition = DetermineProductEdition(LicenseParameters);
            // A key with no edition passes without comparing anything.
            if (keyEdition == ProductEditions.None)
            {
                return true;
            }
            var keyVendor = GetProductEditionText(keyEdition);
            var machineVendor = GetServiceInfoText(CreateServiceInfo());

            // The key's edition text must equal the installed service's text, ignoring case under
            // the invariant culture.
            return CompareStrings(keyVendor, machineVendor, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Polls up to EntrySize times, 500 ms apart. If the service is running at the first check
        /// it returns at once; a later success adds one extra 500 ms sleep, so success on the third
        /// check sleeps 1.5 s in total.
        /// </summary>
        private void TryUpDaemonService()
        {
            try
            {
                var daemon = GetServiceManager(archiveSession);
                var serviceName = GetServiceName(GetServiceSettings(archiveSession));

                for (var i = 0; i < EntrySize; i++)
                {
                    if (GetServiceStatus(daemon, serviceName) == ServiceControllerStatus.Running)
                    {
                        if (i != 0)
                            Sleep(500);
                        return;
                    }
                    Sleep(500);
                }

                // Reached only when the service never reported Running; the caller continues
                // anyway.
                WriteLogMessage("Failed to connect to Daemon");
            }
            catch (DaemonNotFoundException ex)
            {
                ReportError(this, ex, "Daemon not found");
            }
        }
        #endregion
    }
