/*
 * Handles a request to unblock the server. It unlocks the server through ServerContext and then
 * asks the app terminator to restart the application, giving a specific restart reason and a short
 * text. No authentication is required for this request, and it may run while the server is in an
 * incorrect state.
 */
namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfoAttribute(
        NeedAuth = false,
        NeedConfig = false,
        NeedLicense = true,
        NeedSameVersion = false,
        CanExecuteWhenIncorrectState = true)]
    public class UnblockServerRequestProcessor : RequestProcessor<UnblockServerRequest>
    {
        private readonly IAppTerminator _appTerminator;
        public UnblockServerRequestProcessor(IAppTerminator appTerminator)
        {
            this._appTerminator = appTerminator;
        }

        /// <summary>
        /// Возвращает сообщение представляющее запрос в нормальном строковом виде
        /// </summary>
        public override string ToString()
        {
            return "UnblockServerRequestProcessor";
        }

        protected override void ProcessRequestInternal(UnblockServerRequest request)
        {
            Logger.LogInfo("Разблокировка сервера: запущено.");

            // The unlock happens before the restart request, so the restarted application starts
            // from the unlocked state.
            ServerContext.UnlockServer();
            Logger.LogInfo("Разблокировка сервера: перезапускаем программу.");
            _appTerminator.RestartApplication(RestartReason.RebootToUnblockServerByRequest, "unblock server");

            return;
        }
    }
}
