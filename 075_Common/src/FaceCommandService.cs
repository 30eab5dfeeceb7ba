/*
 * Runs face commands for one channel. Initialize builds a FaceCommandHandler context from the
 * supplied services. ExecuteAsync then gets an executor for each command from
 * CommandExecutorProvider and runs it with that context and the given analyzer, throwing
 * FaceException if Initialize has not been called. Shutdown disables the current context and
 * records the shutdown, so a context created by a later Initialize starts disabled.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Gardalor;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Settings;

class FaceCommandService : IFaceCommandHandler
{
	private bool _isShutdown;
	private FaceCommandHandler _handler;
	private readonly CommandExecutorProvider _executorFactory = new CommandExecutorProvider();

	public void Initialize( FaceRecognition.Settings.ChannelSettings channelSettings,
						 IIndexSerializer indexSerializer,
						 IFaceIndexStorage storage,
						 Gardalor.Action_.GenerateEventDelegate generateEvent,

						 IFaceDatabaseProvider faceDatabaseProvider,
						 Gardalor.Archiving.IArchiveEventsReader archiveEventsReader = null, IFaceRecognitionModule recognitionModule = null,
						 Guid channelId = default(Guid))
	{
		// Each call replaces the earlier context, so only _isShutdown carries the disabled state
		// over to the new one.
		_handler = new FaceCommandHandler(indexSerializer, storage, generateEvent, faceDatabaseProvider) { ArchiveEventsReader = archiveEventsReader, RecognitionModule = recognitionModule, ChannelId = channelId };
		if( _isShutdown )
		{
			_handler.IsDisabled = true;
		}
	}

	public void Shutdown()
	{
		// The field is read once into a local, so the null check and the assignment use the same
		// instance.
		var indexStorage = _handler;
		if( indexStorage != null )
		{
			indexStorage.IsDisabled = true;
		}
		_isShutdown = true;
	}

	public async Task< FaceCommandResult > ExecuteAsync(FaceCommand faceRecognitionCommand,
	                                                    IFaceAnalyzer faceAnalyzer)
	{
		if( _handler == null )
			throw new FaceException( "Невозможно выполнить Face-команду, т.к. еще не было инициализации." );

		return await _executorFactory
			.CreateExecutor( faceRecognitionCommand )
			.ExecuteAsync( faceRecognitionCommand, _handler, faceAnalyzer );
	}
}
