using Gardalor;
using Gardalor.RealTimeFrameProviding;

class RtspArchiveFrameProvider : ArchiveMainStream
{
  private readonly ArchiveQueryBase2 _queryClient;

  /// <summary>
  /// Создает экземпляр контроллера с заданными параметрами подключения к камере и архиву.
  /// </summary>
  /// <param name="conParams">Параметры подключения к камере.</param>
  /// <param name="archiveSubParams">Параметры подключения к архиву.</param>
  public RtspArchiveFrameProvider(
    ConnectionParameters conParams,
    ArchiveSubStreamParameters archiveSubParams)
    : base(conParams, archiveSubParams)
  {
    _queryClient = new ArchiveQueryBase2(conParams);
  }

  protected override ArchiveQueryBase2 QueryClient => 
    _queryClient;
}
