/*
 * Declares a handler that Initialize gives channel settings, serializer, index storage, event
 * delegate and database provider, with the archive reader, engine and channel id optional;
 * ExecuteAsync runs one command with an analyzer.
 */
using FaceRecognition.Commands;
using FaceRecognition.Settings;

interface IFaceCommandHandler
{
	void Initialize(FaceRecognition.Settings.ChannelSettings channelSettings, IIndexSerializer indexSerializer, IFaceIndexStorage storage,
		Gardalor.Action_.GenerateEventDelegate generateEvent, IFaceDatabaseProvider faceDatabaseProvider,
		Gardalor.Archiving.IArchiveEventsReader archiveEventsReader = null, IFaceRecognitionModule recognitionModule = null,
		System.Guid channelId = default(System.Guid));
	void Shutdown();
	System.Threading.Tasks.Task<FaceCommandResult> ExecuteAsync(FaceCommand command, IFaceAnalyzer analyzer);
}
