/*
 * Opens a websocket session by logging in through a session client, connecting the socket with the
 * returned session id, sending that id as a cookie line and checking the JSON reply code before
 * events are started. KeepConnectedAsync retries this whole sequence once a minute until it
 * succeeds or is cancelled. A failed socket connect logs the session out. A failure after
 * connecting disposes the socket, and its Disposed handler then calls logout.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalneTia.Settings;

public class WebSocketConnector {
    /// <summary>
    /// Wait between connection attempts: 60000 ms is one minute.
    /// </summary>
    private const int ReconnectDelayMs = 60000;

    private readonly bool _isSecureConnection;

    private readonly string _host;

    private readonly SessionClient  _sessionClient;

    public WebSocketConnector(BiostarGeneralSettings e) {
        _host = e.Host;
        _isSecureConnection = e.IsSecureConnectionEnabled;
        _sessionClient =
            new SessionClient(e.Host,
                              e.UserName,
                              e.Password,
                              e.IsSecureConnectionEnabled);
    }
    internal async Task<WebSocketClient > KeepConnectedAsync(CancellationToken e) {
        while (!e.IsCancellationRequested) {
            try {
                WebSocketClient  ws = await ConnectAsync(e);
                AppLogger.Logger.LogInfo($"CalneTia. Successful connected websocket to {_host}");
                return ws;
            } catch (Exception ex) {
                AppLogger.Logger.LogException(ex, $"CalneTia. Connection error to {_host}.");
                // The delay observes the token, so cancellation during the wait throws
                // OperationCanceledException out of the loop instead of reaching the throw below.
                await Task.Delay(ReconnectDelayMs, e);
            }
        }
        // Reached only when cancellation is seen at the loop check.
        throw new OperationCanceledException();
    }

    public async Task<WebSocketClient > ConnectAsync(
        CancellationToken e) {
        e.ThrowIfCancellationRequested();
            //Step 1. Get Session id axillary connection
            var sessionId = await _sessionClient.LoginAsync(e);
            //Step 2. Install Web Socket
            WebSocketClient  ws;
            try {
                ws =  await WebSocketClient.ConnectAsync(
                    _host,
                    _isSecureConnection,
                    e,
                    sessionId);
            } catch {
                try {
                    // Uses CancellationToken.None so logout still runs when the caller's cancelled
                    // token caused the connect failure.
                    await _sessionClient.LogoutAsync(sessionId, CancellationToken.None);
                } catch (Exception ex) {
                    AppLogger.Logger.LogException(ex, $"CalneTia. Logout after failed connect error.");
                }
                // Rethrows the original connect error; a logout failure is only logged.
                throw;
            }

            // Subscribed before the handshake, so the Dispose in the catch below also triggers the
            // logout handler.
            ws.Disposed += OnWebSocketDisposed;

            try {
                //Step 3. Request Web Socket
                var cookies = $"bs-session-id={sessionId}";
                await ws.SendTextAsync(cookies, e);
                //Step 4. Response from Web Socket
                var resultJson = await ws.ReceiveTextAsync(e);
                var res = JsonConvert.DeserializeObject<LoginResponse>(resultJson);
                // Any nonzero code, such as 1, counts as failure, and the raw JSON is put in the
                // message.
                if (res.Response.Code != 0) throw new WebSocketFailure($"Can't establish connection. Wrong response code:\r\n {resultJson}");
                //Step 5. Start events
                await _sessionClient.StartEventsAsync(sessionId, e);
            } catch {
                ws.Dispose();
                throw;
            }

        return ws;
    }

    private class StatusResponse {
        [JsonProperty("code")]
        public int Code {
            get;
            set;
        }
    }

    private class LoginResponse {
        [JsonProperty("Response")]
        public StatusResponse Response {
            get;
            set;
        }
    }

    /// <summary>
    /// Nothing awaits an async void handler, so its exceptions must be caught and logged here.
    /// </summary>
    private async void OnWebSocketDisposed(object sender, EventArgs evt) {
        var ws = (WebSocketClient)sender;
        try {
            await _sessionClient.LogoutAsync(ws.Host, CancellationToken.None);
        } catch (Exception ex) {
            AppLogger.Logger.LogException(ex, $"CalneTia. Dispose WebSocketClient error.");
        }
    }
}
