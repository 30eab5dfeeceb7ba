/*
 * Handles machine-level commands: restarting the application, powering the machine off or
 * restarting it, and installing a license file. Validation first checks that the current edition
 * supports the command type, then requires superuser or configure rights. ProcessRequestInternal
 * starts each action on a thread-pool work item or a dedicated thread and returns at once, so
 * termination happens after the request handler has finished. Every action terminates the current
 * process. Restart and license update then start a new process, while the power commands pass the
 * machine action to SaveSettingsBeforeQuit.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Util;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false,
        CanExecuteWhenIncorrectState = true)]
    public class NvrCommandsRequestProcessor : RequestProcessor<NvrCommandsRequest>
    {
        private readonly IAppTerminator _appTerminator;
        private readonly IAuthorizator _authorizator;
        private readonly ISystemControlService _systemControlService;

        public NvrCommandsRequestProcessor(PlatformServicesProvider platformServicesProvider,
            IAppTerminator appTerminator, IAuthorizator authorizator)
        {
            _appTerminator = appTerminator;
            _authorizator = authorizator;
            _systemControlService = platformServicesProvider.GetSystemControlService();
        }

        public override string ToString() => nameof(NvrCommandsRequestProcessor);

        protected override Exception _ValidateRequestSafe(NvrCommandsRequest request)
        {
            // Restart and both power commands are gated by the restart capability and
            // Licence_Update by the license capability. Any other type throws instead of returning
            // an exception.
            switch (request.CommandType1)
            {
                case NvrCommandsRequest.CommandType.Restart:
                case NvrCommandsRequest.CommandType.Turn_On:
                case NvrCommandsRequest.CommandType.Turn_Off:
                    if (!BrirarelEditionCapabilities.IsSupportRestart(
                        BrirarelEditionCapabilities.GetCurrentServerEdition()))
                        return new Exception("Перезагрузка не поддерживается.");
                    break;
                case NvrCommandsRequest.CommandType.Licence_Update:
                    if (!BrirarelEditionCapabilities.IsSupportInstallLicence(
                        BrirarelEditionCapabilities.GetCurrentServerEdition()))
                        return new Exception("Установка лицензии не поддерживается.");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The authorizator is also used through its IAuthenticator interface for the superuser
            // check; configure rights are accepted as well.
            if (_authorizator.As<IAuthenticator>().AuthenticateSuperUser(request.AuthInfo) ||
                _authorizator.CanConfigure(request.AuthInfo))
                return null;
            // A failed authorization goes through the anti-flood check before being denied.
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }

        protected override void ProcessRequestInternal(NvrCommandsRequest request)
        {
            if (request.CommandType1 == NvrCommandsRequest.CommandType.Restart)
            {
                // The application terminates with code 12 and then starts a new process. If
                // Terminate throws, the error is logged and the new process is still started.
                ThreadPool.QueueUserWorkItem(c =>
                {
                    try
                    {
                        try
                        {
                            _appTerminator.Terminate(12, "");
                        }
                        catch (Exception ex)
                        {
                            LoggerFactory.LogErrorWithMessage(ex , "nvr8659238");
                        }
                        ApplicationHost.StartNewProcessAndExecute(0);
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogErrorWithMessage(ex, "nvreiwoqqp");
                    }
                });
            }
            else if (request.CommandType1 == NvrCommandsRequest.CommandType.Turn_Off)
            {
                ThreadPool.QueueUserWorkItem(c =>
                {
                    try
                    {
                        // The machine shutdown is handed to SaveSettingsBeforeQuit as a callback,
                        // then the application terminates with code 0.
                        _appTerminator.SaveSettingsBeforeQuit(() => { _systemControlService.Shutdown(); });
                        _appTerminator.Terminate(0, "");
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogErrorWithMessage(ex, "fsdkdfodo");
                    }
                });
            }
            else if (request.CommandType1 == NvrCommandsRequest.CommandType.Turn_On)
            {
                ThreadPool.QueueUserWorkItem(c =>
                {
                    try
                    {
                        // Turn_On follows the same pattern, but its callback calls Restart on the
                        // system control service.
                        _appTerminator.SaveSettingsBeforeQuit(() => { _systemControlService.Restart(); });
                        _appTerminator.Terminate(0, "");
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogErrorWithMessage(ex, "Ошибка при выключении NVR");
                    }
                });
            }
            else if (request.CommandType1 == NvrCommandsRequest.CommandType.Licence_Update && request.Bytes != null)
            {
                // The bytes are passed to a dedicated thread, written to the license file path,
                // and followed by termination with code 12. A failed write or terminate is logged,
                // and a new process is started either way.
                ThreadWrapper.RunWithParameter(request.Bytes, threadArgs =>
                {
                    try
                    {
                        var bytes = threadArgs.Parameter as byte[];
                        try
                        {
                            FileHelper.WriteAllBytes(AppPaths.GetLicenseFilePath(), bytes);
                            _appTerminator.Terminate(12, "");
                        }
                        catch (Exception ex)
                        {
                            LoggerFactory.LogErrorWithMessage(ex, "nvrdfdfie");
                        }
                        ApplicationHost.StartNewProcessAndExecute(0);
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogErrorWithMessage(ex, "nvrfsddodfo");
                    }
                }, "Licence Update Thread");
            }
        }
    }
}
