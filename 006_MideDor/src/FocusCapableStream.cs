using Gardalor;
using Gardalor.RealTimeFrameProviding;
using FocusStreamBase = OnvifPtzController;

/// <summary>
/// Класс для работы с камерами Uniview с поддержкой ручной фокусировки.
/// </summary>
public class FocusCapableStream : FocusStreamBase
{
    public FocusCapableStream(ConnectionParameters conParams) : base(conParams, false) { }

    #region Получение информации о параметрах камеры

    public override void Reinitialization()
    {
        base.Reinitialization();

        // Set after the base call so the base capability query cannot overwrite it; manual focus
        // is reported for every device.
        Capabilities.ManualFocusSupports = true;
    }

    #endregion
}
