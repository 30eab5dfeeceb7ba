using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaPeopleCounting;

// ReSharper disable once CheckNamespace
public class CameraPlateRecognitionPlugin: IPlugin
{
    #region Implementation of IPlugin

    /// <summary>
    ///     Идентификатор плагина.
    /// </summary>
    public Guid Id => new ("CDF50D71-80FD-4033-93E9-7E8ED408A306");

    /// <summary>
    ///     Имя плагина.
    /// </summary>
    public string? Name => "Camera plate recognition plugin";

    /// <summary>
    ///     Описание плагина.
    /// </summary>
    public string? Description => string.Empty;

    /// <summary>
    ///     Метод инициализации плагина.
    /// </summary>
    /// <param name="host">Представляет версию IPluginHost, предоставляемую приложением при обращении к плагину via IPlugin.</param>
    public void Initialize(IPluginHost host)
    {
        // These are the event ids passed in together with the visualizer type below.
        var events = new List<Guid>
                         {
                             PluginIds.AreaPeopleCounterUpdatedEventId
                         };

        // The visualizer is registered by type, not as an instance.
        host.RegisterRTVisualizer(typeof(PlateRecognitionPluginVisualizer), events);
    }

    #endregion
}
