using System;

/// <summary>
/// <para>Специальный объект-обертка для ответа на запрос.</para>
/// <para>Помимо самого ответа, содержит результат обработки, а также идентификатор канала
/// и время начала архива, указанные в запросе, если таковые указаны.</para>
/// </summary>
internal class HandlingResponse {
    public readonly Gardalor.ClientServer.Rtsp.Responses.HandlingResult Result;
    public readonly Gardalor.ClientServer.Rtsp.Responses.Action Method;
    public readonly IBinaryStreamReader Session;
    public readonly RtspResponseBase Response;
    private readonly DateTime? _startTime;
    private readonly Guid? _channelId;

    /// <summary>
    /// Bundles the reply with the handling result. Method defaults to None, while session, channel
    /// and start time stay null unless the request supplied them.
    /// </summary>
    public HandlingResponse(RtspResponseBase response, Gardalor.ClientServer.Rtsp.Responses.HandlingResult result, Gardalor.ClientServer.Rtsp.Responses.Action method = Gardalor.ClientServer.Rtsp.Responses.Action.None, IBinaryStreamReader session = null, Guid? channelId = null, DateTime? startTime = null) {
        this._channelId = channelId;
        this._startTime = startTime;
        this.Response = response;
        this.Method = method;
        this.Result = result;
        this.Session = session;
    }

    /// <summary>
    /// Set once in the constructor; callers must handle null when the request named no channel.
    /// </summary>
    public Guid? ChannelId { get => this._channelId; }
    public DateTime? StartTime{ get => this._startTime; }
}
