using System;

/// <summary>
/// Плагин
/// </summary>
[global::System.Runtime.InteropServices.Guid("D1DF4D7D-05D4-4895-8327-C095B9ACF7FB")]
sealed class CommonPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Уникальный идентификатор
    /// </summary>
    public Guid Id => new Guid("D1DF4D7D-05D4-4895-8327-C095B9ACF7FB");

    /// <summary>
    /// Имя
    /// </summary>
    public string Name => "MotionBlur.Common";

    /// <summary>
    /// Поставщик
    /// </summary>
    public string Provider => "Example Vendor Co.";

    /// <summary>
    /// Called by the server on load; stores the host's log manager so that the other modules of the
    /// product can write to the server log.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        LogManagerHolder.InitializeLogManager(host);
        host.RegisterAnalyst(typeof(MotionBlurAnalyst));
    }
}
