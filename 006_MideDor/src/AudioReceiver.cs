using System;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

class AudioReceiver : AudioFrameReceiverBase
{
  #region Константы

  private const string audioMuteModeStr = "AudioMute={0}";
  /// <summary>
  /// Размер буфера
  /// </summary>
  private const int audioBufferSize = 256; 

  /// <summary>
  /// Частота аудио данных
  /// </summary>
  private const int audioFrequency = 16000;

  /// <summary>
  /// Битность моно аудиоканала
  /// </summary>
  private const int audioBitDepth = 16;

  /// <summary>
  /// Количество каналов (1 канала - моно)
  /// </summary>
  private const int audioChannelCount = 1;
  #endregion
  #region Поля

  /// <summary>
  /// The same array is refilled by every read and passed to OnAudioData each time.
  /// </summary>
  private readonly byte[] _audioBuffer = new byte[audioBufferSize];

  #endregion
  public AudioReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    // When the address has no explicit part, host falls back to the whole address and port to 80;
    // a non-numeric port makes int.Parse throw.
    host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
    port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    Path = "/audio.cgi";
    ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path);
  }

  protected override bool OpenStream(System.Threading.CancellationToken token)
  {
    // почему-то для аудио камеры требуется "раздеть", перед тем как она захочет выдать нам аудио.
    EsablishAudioStream(true);

    // теперь "одеваем" нормальный http-продьюсер
    base.OpenStream(token);

    // посылаем первый читающий запрос.
    StreamExtensions.ReadFully(networkStream, _audioBuffer, 0, 44);
    return true;
  }

  protected override void ClearSources()
  {
    EsablishAudioStream(false);
    base.ClearSources();
  }

  private void EsablishAudioStream(bool mute)
  {
    var request = new HttpResponseReader();
    string commandStr = "/audiocontrol.cgi";

    // The flag is inverted on the wire: true sends AudioMute=0, as StartAudio does before opening
    // the stream, and false sends AudioMute=1 when stopping.
    string postData = String.Format(audioMuteModeStr, mute ? 0 : 1);
    CgiRequestExecutor.ExecutePostRequest(request, ConParams, commandStr, postData);
  }


  protected override void PlaybackLoop(System.Threading.CancellationToken token)
  {
    while (true)
    {
      // В буфер будет записан следующий блок аудиоданных.
      StreamExtensions.ReadFully(
        networkStream,
        _audioBuffer,
        0,
        audioBufferSize);

      // На всякий случай.
      if (_audioBuffer == null || _audioBuffer.Length == 0)
      {
        throw new Exception("HTTP_TDP_FrameReceiver. Парсер возвратил пустой массив.");
      }
      // Вызов колбэка для фрейма.
      OnAudioData(_audioBuffer);
    }
  }

  private void OnAudioData(byte[] audioData)
  {
    // Данные из аудио-потока будем использовать без копирования.
    var referencedAudio = memoryManager.CreateReferencedBytesFrom(audioData);

    // Each frame carries 256 bytes, which is 128 samples of 16-bit mono, or 8 ms at 16 kHz.
    var audioFrame = new RawPCMFrame(
      referencedAudio,
      audioFrequency,
      audioBitDepth,
      audioChannelCount,
      GBitOrder.LittleEndian);

    // Обновление времени поступления фрейма.
    FrameProviderBase2.StampFrame(audioFrame);
    // Вызов колбэка для фрейма.
    base.PushFrame(audioFrame);
  }
}
