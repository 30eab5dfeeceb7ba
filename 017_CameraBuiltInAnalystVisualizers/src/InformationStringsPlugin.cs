#region

using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.GUI;

#endregion

/// <summary>
/// Плагин для регистрации InformationStringsVisualiser визуализатора в GUIClient
/// </summary>
internal class InformationStringsPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Уникальный идентификатор плагина
    /// </summary>
    public Guid Id => Guid.Parse("E5702AB4-6779-4827-90D7-B6765FC95805");

    /// <summary>
    /// Имя плагина
    /// </summary>
    public string Name => "Information Strings Visualizer";

    /// <summary>
    /// Описание плагина
    /// </summary>
    public string Description => string.Empty;

    public void Initialize(IPluginHost host)
    {
        // The visualizer is offered only for the camera built-in analyst.
        var contractorIds = new List<Guid>
        {
            PluginIds.CameraBuiltInAnalystId
        };

        // The visualizer is registered by type, so the host creates its instances.
        host.RegisterRTVisualizer(typeof(InformationStringsVisualiser), contractorIds);
    }
}
