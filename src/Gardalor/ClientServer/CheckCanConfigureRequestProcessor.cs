/*
 * Lets a client check whether its user may configure the server. All the logic is in validation:
 * the request is rejected with ServerAccessDeniedException when the auth info does not resolve to
 * a user, or when the user's group lacks CanConfigure. Processing itself does nothing, so a normal
 * reply means permission was granted. The attribute lets the check run even when the server is in
 * an incorrect state.
 */
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ConfigProviding;
using System;

namespace Gardalor.ClientServer;

[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, CanExecuteWhenIncorrectState = true, NeedSameVersion = false)]
class CheckCanConfigureRequestProcessor : RequestProcessor<CheckCanConfigureCommand>
{
    private readonly IAuthorizator _authorizator;
    #region IRequestProcessor Members

    public CheckCanConfigureRequestProcessor(IAuthorizator authorizator) => _authorizator = authorizator;

    public override string ToString() => "CheckCanConfigureCommand";

    protected override Exception? _ValidateRequestSafe(CheckCanConfigureCommand request)
    {
        var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);
        if (user == null || !user.Group.CanConfigure)
        {
            // The exception carries this processor's type name; returning null below marks the
            // request as valid.
            return new ServerAccessDeniedException(GetType().Name);
        }
        return null;
    }

    /// <summary>
    /// На этом запросе ничего не происходит. Общие проверки перечислены в _ValidateRequestSafe.
    /// Ответ получается, если у пользователя есть право на конфигурирование.
    /// </summary>
    protected override void ProcessRequestInternal(CheckCanConfigureCommand request)
    {
    }

    #endregion
}
