/*
 * Registers the tracker analyst with the host as a plugin: Initialize stores the host's
 * application info in the static HostAppInfo before registering TrackerAnalyst. Id returns the
 * same GUID as the class attribute.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Gardalor;

[Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274")]
public class MacroscopPlugin:Gardalor.IPlugin
{
    #region IPlugin Members

    /// <summary>
    /// Уникальный идентификатор расширения
    /// </summary>
    public Guid Id
    {
        get { return new Guid( "72C46AA5-D44C-44D6-9FCF-45AB8F568274" ); }
    }

    /// <summary>
    /// Наименование продукта
    /// </summary>
    public string ProductName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Наименование расширения
    /// </summary>
    public string Name
    {
        // The name is the localized tracker plugin name with a .Server suffix.
        get { return Localization.Strings.Tracker.Plugins.TrackerPluginName + ".Server"; }
    }

    /// <summary>
    /// Инициализация
    /// </summary>
    /// <param name="host"></param>
    public void Initialize( Gardalor.IPluginHost host )
    {
        HostAppInfo.AppInfo = host.GetAppInfo();
        host.RegisterAnalyst( typeof( TrackerAnalyst ) );
    }

    #endregion
}
