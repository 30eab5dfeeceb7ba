namespace MideDor.DevCon.Aebell.Models.BL_DVR_410_4D
{
  /// <summary>
  /// Значения поля flavor_id в заголовке пакетов RTP.
  /// </summary>
  /// <remarks>
  /// 253 = 0xFD
  /// </remarks>
  public enum Aebell_BL_DVR_PayloadType
  {
    /// <summary>
    /// Интра-фрейм.
    /// </summary>
    IFrame = 253,

    /// <summary>
    /// Предиктивный фрейм.
    /// </summary>
    PFrame = 252,

    /// <summary>
    /// Аудиопоток.
    /// </summary>
    Audio = 240
  }
}
