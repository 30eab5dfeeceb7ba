/*
 * Validates and applies a new server configuration sent by a client. _ValidateRequestSafe loads
 * the current settings and keeps the incoming ones in two fields. It then checks authorization,
 * archive drive sizes, the configuration version, the schema version, and whether any removed
 * network drive is still used as an archive drive. It returns the first error it finds, or null
 * when all checks pass. ProcessRequestInternal then reads those same fields, so it depends on
 * validation having run first on the same instance. It unlocks the server if needed, publishes
 * events, resolves the SSL certificate, detaches removed network drives and finally hands the
 * settings to the video server provider.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Gardalor.Config;
using Gardalor.Security;

using W = System.Windows;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfoAttribute(
        NeedAuth = true,
        NeedConfig = false,
        NeedLicense = false,
        NeedSameVersion = true,
        CanExecuteWhenIncorrectState = true)]
    public class ApplyServerSettingsRequestProcessor : RequestProcessor<ApplyServerSettingsRequest>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;
        private readonly IAuthorizator _authorizator;
        private readonly ServerStateHolder _serverStatesManager;
        private readonly VideoServerProvider _videoServerProvider;
        private readonly CoreEventsDistributor _coreEventsDistributor;
        private readonly ServerSideSslCertificateController _serverSideSslCertificateController;

        /// <summary>
        /// Lower bounds in megabytes for each archive drive: the maximum archive size and the
        /// minimum free space must each be at least 1000.
        /// </summary>
        private const int ArcMinMaxSize = 1000; //Мб
        private const int MinDriveFreeSpace = 1000; //Мб

        /// <summary>
        /// Filled by _ValidateRequestSafe and read later by ProcessRequestInternal and the SSL
        /// helpers; _currentSettings may be null when the provider has no settings yet, and every
        /// later use checks for that.
        /// </summary>
        private ServerSettings _currentSettings;
        private ServerSettings _appliedSettings;

        public ApplyServerSettingsRequestProcessor(
            PlatformServicesProvider platformServicesProvider,
            IAuthorizator authorizator,
            ServerStateHolder serverStatesManager,
            VideoServerProvider videoServerProvider,
            CoreEventsDistributor coreEventsDistributor,
            ServerSideSslCertificateController serverSideSslCertificateController)
        {
            _platformServicesProvider = platformServicesProvider;
            _authorizator = authorizator;
            _serverStatesManager = serverStatesManager;
            _videoServerProvider = videoServerProvider;
            _coreEventsDistributor = coreEventsDistributor;
            _serverSideSslCertificateController = serverSideSslCertificateController;
        }

        /// <summary>
        /// Возвращает сообщение представляющее запрос в нормальном строковом виде
        /// </summary>
        public override string ToString()
        {
            return "ApplyServerSettingsRequestProcessor";
        }

        protected override Exception _ValidateRequestSafe(ApplyServerSettingsRequest request)
        {
            // Both fields are assigned before any check, so they are overwritten even when
            // validation fails.
            _currentSettings = _videoServerProvider.GetServerSettings();
            _appliedSettings = request.ServerSettings;

            Logger.LogInfo("Применение серверных настроек: инициализация.");

            if (_appliedSettings == null)
                return new ServerRequestErrorException(global::Localization.Strings.ServerLib.ConfigIsNotSet);

            // Either a configure right or superuser credentials is enough, but a missing login is
            // rejected even for a superuser.
            bool canConfig = _authorizator.CanConfigure(request.AuthInfo) ||
                             _authorizator.AuthenticateSuperUser(request.AuthInfo);
            if (string.IsNullOrEmpty(request.Login) || !canConfig)
            {
                Logger.LogInfo("Применение серверных настроек: ошибка авторизации.");
                return new ServerRequestErrorException(global::Localization.Strings.Common.MsgWrongAuthentificate);
            }

            //проверяем корректность архивных дисков
            foreach (ArchiveDriveSettings arc in _appliedSettings.archiveDrivesList)
            {
                // Each archive drive is checked in list order, and the first rule it breaks ends
                // validation for the whole request.
                if (arc.MaxArchiveSize < ArcMinMaxSize)
                {
                    Logger.LogInfo("Применение серверных настроек: " +
                                   $"Некорректно задан максимальный размер архива для диска {arc.DriveName}. Размер не должен быть меньше {ArcMinMaxSize} Мб.");
                    return new ServerRequestErrorException(string.Format(global::Localization.Strings.ServerLib.IncorrectMaxArchiveSize1, arc.DriveName, ArcMinMaxSize));
                }
                if (arc.MinFreeSpace < MinDriveFreeSpace)
                {
                    Logger.LogInfo("Применение серверных настроек: " +
                                   $"Некорректно задан минимальный размер свободного места на диске {arc.DriveName}. Размер не должен быть меньше {MinDriveFreeSpace} Мб.");
                    return new ServerRequestErrorException(string.Format(global::Localization.Strings.ServerLib.IncorrectMinArchiveSize1, arc.DriveName, MinDriveFreeSpace));
                }

                // A drive that is not found gives null, and then only the two fixed minimums above
                // apply to it.
                DriveInfo d = _platformServicesProvider.GetPlatformServices().GetDrive(arc.DriveName);
                if (d != null)
                {
                    if (!d.IsReady)
                    {
                        Logger.LogInfo($"Применение серверных настроек: Не удалось применить настройки, т.к.возникли проблемы с архивным диском({arc.DriveName}), диск недоступен.");
                        return new ServerRequestErrorException(global::Localization.Strings.ServerLib.UnavailableArchiveDrive + " " + arc.DriveName);
                    }
                    // Whole megabytes, truncated, so 1,500,000,000 bytes gives 1430 MB.
                    int driveSize = (int)(d.TotalSize / 1024 / 1024); //Размер диска в Мб
                    // A negative size is only logged; the upper-bound checks below need driveSize
                    // > 0, so such a drive skips them and validation continues.
                    if (driveSize < 0)
                    {
                        Logger.LogInfo("Применение серверных настроек:" +
                                       $"Диска {arc.DriveName} : d.TotalSize = {d.TotalSize} б.");
                    }
                    // For example, on a 500,000 MB drive a MaxArchiveSize of 600,000 is rejected,
                    // while 400,000 passes.
                    if (arc.MaxArchiveSize > driveSize && driveSize > 0)
                    {
                        Logger.LogInfo("Применение серверных настроек:" +
                                       $"Некорректно задан максимальный размер архива для диска {arc.DriveName}. Размер не должен быть больше {driveSize} Мб.");
                        return new ServerRequestErrorException(string.Format(global::Localization.Strings.ServerLib.IncorrectMaxArchiveSize2, arc.DriveName, driveSize));
                    }
                    if (arc.MinFreeSpace > driveSize && driveSize > 0)
                    {
                        Logger.LogInfo("Применение серверных настроек:" +
                                       $"Некорректно задан минимальный размер свободного места на диске {arc.DriveName}. Размер не должен быть больше {driveSize} Мб.");
                        return new ServerRequestErrorException(string.Format(global::Localization.Strings.ServerLib.IncorrectMinArchiveSize2, arc.DriveName, driveSize));
                    }
                }               
            }

            // This is an optimistic version check: the client must send back the VersionId it last
            // read. An empty VersionId on the server turns the check off, so any incoming version
            // is accepted.
            if (_currentSettings != null)
            {
                //Корректная проверка возможности сохранения настроек на сервере, через сравнение идентификаторов
                if (_currentSettings.VersionId != Guid.Empty && request.ServerSettings != null &&
                    _currentSettings.VersionId != request.ServerSettings.VersionId)
                {
                    Logger.LogInfo($"Применение серверных настроек:" +
                                   $"Несовпадение версий, попытка применить устаревшую конфигурацию.");
                    return new ServerRequestErrorException(global::Localization.Strings.ServerLib.NewServerConfigIsVersionProblem);
                }
            }

            var serverSettingsSchemaVersion = SchemaVersionProvider.GetObjectVersion(typeof (ServerSettings));

            // Only an older schema is refused; an equal or newer schema version from the client
            // passes.
            if (request.ServerSettingsSchemaVersion < serverSettingsSchemaVersion)
            {
                Logger.LogInfo($"Применение серверных настроек:" +
                               $@"Несовпадение версий схемы, попытка применить конфигурацию с устаревшей схемой. Необходимо проверить версию конфигуратора.");
                return new ServerRequestErrorException(global::Localization.Strings.ServerLib.WrongServerSettingsSchema);
            }

            // A network drive counts as removed when its letter appears in the current settings
            // but not in the new ones. For example, current Y and Z with new Z alone marks Y as
            // removed; if Y is an archive drive in the current settings, the request fails. The
            // matching uses exact string equality between DriveLetter and DriveName.
            if (_currentSettings != null)
            {
                //Находим удаленные сетевые диски
                var newDrives = new HashSet<string>(_appliedSettings.networkDrives.Select(drive => drive.DriveLetter));
                var removedNetworkDrives = _currentSettings.networkDrives.Where(drive => !newDrives.Contains(drive.DriveLetter));
                foreach (var removedNetworkDrive in removedNetworkDrives)
                {
                    int usedArchiveDrivesCount = _currentSettings.archiveDrivesList.Count(d => d.DriveName == removedNetworkDrive.DriveLetter);
                    if (usedArchiveDrivesCount != 0)
                    {
                        // Удаленный диск определён как архивный в текущих настройках,
                        // поэтому новые настройки нельзя применять.
                        return new ServerRequestNetworkDiskUsedException(global::Localization.Strings.ServerLib.WrongServerNetworkDiskSettings);
                    }
                }
            }
            Logger.LogInfo("Применение серверных настроек: инициализация успешно завершена.");
            // Null means the request is valid.
            return null;
        }

        protected override void ProcessRequestInternal(ApplyServerSettingsRequest request)
        {
            // A locked server is unlocked first, so a configuration can still be applied in that
            // state.
            if (_serverStatesManager.GetServerState() == ServerStates.Locked)
            {
                Logger.LogInfo("Разблокировка сервера перед применением серверных настроек");
                ServerContext.UnlockServer();
            }

            ErrorLogger.UpdateStatus(this, "Примененяются новые настройки сервера.");

            Logger.LogInfo("Применение серверных настроек: запущено.");

            // Announces that a configuration apply has started, tagged with the client's name,
            // before any setting changes.
            var createServerConfigApplyEvent = Gardalor.RealTimeFrameProviding.CoreEvent.CreateSystemEvent(
                new Gardalor.RealTimeFrameProviding.ServerConfigApplyEvent(this.ClientData.ClientName),
                Gardalor.RealTimeFrameProviding.InitiatorProvider.GetInitiator(SystemInitiatorTypes.Server),
                Gardalor.RealTimeFrameProviding.EventCategories.Service);
            this._coreEventsDistributor.DistributeCoreEvent(createServerConfigApplyEvent);

            // The certificate is resolved first, then compared with the old settings' certificate
            // to decide whether to raise the change event, and only then stored in the settings to
            // be applied.
            var updatedCertificate = UpdateSslCertificateIfNeed(_appliedSettings.SslCertificate);
            DistributeSslCertificateChangedEventIfNeed(updatedCertificate);
            _appliedSettings.SslCertificate = updatedCertificate;

            // Removed network drives are detached before the new settings are handed over; with no
            // current settings there is nothing to compare, so nothing is detached.
            if (_currentSettings != null)
                DismountRemovedNetworkDrives(_currentSettings.networkDrives,_appliedSettings.networkDrives);

            _videoServerProvider.SetNewServerSettings(_appliedSettings);
        }

        /// <summary>
        /// Uses the same letter-based difference as validation: every current drive whose letter is
        /// absent from the new list is detached, one platform call per drive.
        /// </summary>
        private void DismountRemovedNetworkDrives(List<NetworkDriveSettings> currentNetworkDrives, List<NetworkDriveSettings> newNetworkDrives)
        {
            var newDrives = new HashSet<string>(newNetworkDrives.Select(drive => drive.DriveLetter));
            var removedNetworkDrives = currentNetworkDrives.Where(drive => !newDrives.Contains(drive.DriveLetter));
            var platformServices = _platformServicesProvider.GetPlatformServices();
            foreach (var removedNetworkDrive in removedNetworkDrives)
            {
                platformServices.DetachNetworkDrive(removedNetworkDrive);
            }
        }

        /// <summary>
        /// Three cases: a certificate with data goes to the controller's Update and its result is
        /// used. A self-signed certificate without data is rebuilt from its DefaultInfo, used for
        /// both info arguments, with null data. Anything else, including null, is returned
        /// unchanged.
        /// </summary>
        private SslCertificate UpdateSslCertificateIfNeed(SslCertificate sslCertificate)
        {
            if (sslCertificate?.Data != null)
                return _serverSideSslCertificateController.Update(sslCertificate);

            if (sslCertificate != null && sslCertificate.Type == CertificateType.SelfSigned)
            {
                var info = sslCertificate.DefaultInfo;
                return new SslCertificate(CertificateType.SelfSigned, info, info, null);
            }

            // no updates required
            return sslCertificate;
        }

        /// <summary>
        /// An event is raised only when the resolved certificate is not null and its Info.Name
        /// differs from the current settings' certificate name; with no current certificate, any
        /// non-null certificate triggers it. The initiator is the requesting user with an empty IP
        /// and the User role.
        /// </summary>
        private void DistributeSslCertificateChangedEventIfNeed(SslCertificate updatedSslCertificate)
        {
            // install and selfsigned return ssl cert with the same name and is not need
            if (updatedSslCertificate == null ||
                _currentSettings?.SslCertificate?.Info.Name == updatedSslCertificate.Info.Name)
                return;

            var eventData = new RealTimeFrameProviding.SslCertificateChangedEvent(
                Environment.MachineName, updatedSslCertificate.Info.Name);

            var initiator = new RealTimeFrameProviding.UserInitiator(
                id: this.User.Id, clientName: this.ClientData.ClientName, ip: "", role: UserRole.User);

            var sslChangedEvent = RealTimeFrameProviding.CoreEvent.CreateSystemEvent(
                eventData, initiator, RealTimeFrameProviding.EventCategories.Service);

            _coreEventsDistributor.DistributeCoreEvent(sslChangedEvent);
        }
    }
}
