/*
 * Holds the services that command executors receive as their event context. The serializer, index
 * storage, event delegate and face database provider are fixed at construction, while the archive
 * reader, recognition module and channel id can be set afterwards. IsDisabled is a plain flag with
 * no locking; FaceCommandService sets it, and executors such as AddGroupsCommandHandler check it
 * before doing work.
 */
using System.Collections.Concurrent;
using System.Windows;
using FaceRecognition;
using FaceRecognition.Common;

class FaceCommandHandler : IEventContext
{
	private readonly IIndexSerializer _indexSerializer;
	private readonly IFaceIndexStorage _indexStorage;
	private readonly IFaceDatabaseProvider _faceDatabaseProvider;
	/// <summary>
	/// Becomes true through FaceCommandService at shutdown; nothing here sets it back to false.
	/// </summary>
	private bool _isDisabled;

	public FaceCommandHandler(IIndexSerializer indexSerializer,
	                     IFaceIndexStorage indexStorage,
	                     Gardalor.Action_.GenerateEventDelegate generateEventDelegate,

	                     IFaceDatabaseProvider faceDatabaseProvider)
	{
		_indexSerializer = indexSerializer;
		_indexStorage = indexStorage;

		GenerateEventDelegate = generateEventDelegate;
		_faceDatabaseProvider = faceDatabaseProvider;
	}
	
	public IIndexSerializer IndexSerializer => _indexSerializer;
	public IFaceIndexStorage IndexStorage => _indexStorage;
	public Gardalor.Action_.GenerateEventDelegate GenerateEventDelegate { get; }

	public IFaceDatabaseProvider FaceDatabaseProvider => _faceDatabaseProvider;
	public Gardalor.Archiving.IArchiveEventsReader ArchiveEventsReader { get; set; }
	public IFaceRecognitionModule RecognitionModule { get; set; }
	public System.Guid ChannelId { get; set; }
	public bool IsDisabled
	{
		get { return _isDisabled; }
		set { _isDisabled = value; }
	}
}
