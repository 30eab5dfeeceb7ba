/*
 * Answers a face recognition database size request with one value: the largest
 * MaxFaceRecognDatabaseSize in the license parameters of the servers in the stored config.
 * _PrepareDataForSending computes it, puts it into a one-item queue exposed to the base class as
 * queueReader, and marks the work as done.
 */
namespace ConfigStorage.RequestProcessors
{
/// <summary>
/// The request may run without auth and without a matching version, but it needs a config and a
/// license.
/// </summary>
[Gardalor.ClientServer.RequestProcessorRegInfoAttribute(NeedSameVersion = false, NeedAuth = false, NeedConfig = true, NeedLicense = true, CanExecuteWhenIncorrectState = false)]
internal class FaceRecognDatabaseSizeRequestProcessor : Gardalor.ClientServer.StreamedRequestProcessor<Gardalor.ClientServer.FaceRecognitionLicense.FaceRecognDatabaseSizeRequest, object>
{
private readonly IConfigStorageReader _configStorageReader;
private Gardalor.DataQueue<object> _queue;
private bool _workDone;
private int _result;
private System.Guid _channelId;

protected override bool _WorkDone
{
get
{
return _workDone;
}
}

public FaceRecognDatabaseSizeRequestProcessor(IServiceInitializer configStorageService)
{
// A capacity of one matches MaxSentObjects below, since exactly one result is enqueued.
_queue = new Gardalor.DataQueue<object>(1, false, false);
_configStorageReader = configStorageService.ConfigStorageReader;
queueReader = _queue;
base.MaxSentObjects = (byte)1;
_result = 0;
}

protected override void _Initialize(Gardalor.ClientServer.FaceRecognitionLicense.FaceRecognDatabaseSizeRequest request)
{
_channelId = request.ChannelId;
}

protected override void _PrepareDataForSending(Gardalor.ClientServer.FaceRecognitionLicense.FaceRecognDatabaseSizeRequest request)
{
System.Collections.Generic.IEnumerable<Gardalor.Config.LicParams> servers = System.Linq.Enumerable.Select(_configStorageReader.GetConfig().Servers, (Gardalor.Config.SecServer server) => { return server.LicParams; });
// The largest limit across all servers wins; for servers with limits 100 and 500 the reply is 500.
_result = System.Linq.Enumerable.Max(System.Linq.Enumerable.Select(servers, (Gardalor.Config.LicParams licParams) => { return licParams.MaxFaceRecognDatabaseSize; }));
_queue.Enqueue(_result);
// Setting the flag after enqueueing means _WorkDone reports completion only once the value is
// queued.
_workDone = true;
}

protected override void _Release()
{
_queue = null;
}
}
}
