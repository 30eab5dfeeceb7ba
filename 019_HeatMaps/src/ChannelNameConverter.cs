using System;
using System.Globalization;
using System.Windows.Data;
using Gardalor;

/// <summary>
/// Конвертер, преобразующий, по ID истинного и виртуального каналов, имя истинного канала.
/// </summary>
public class ChannelNameConverter : IValueConverter
{
    internal static IPluginsConfigReader PluginsConfigReader { get; set; }

    /// <summary>
    /// Конвертирует Guid в имя канала.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-Guid values, including null, show as an empty name instead of throwing.
        if (!(value is Guid)) return "";
        // The reader is a static set by the presentation control before its XAML loads; converting
        // before that throws.
        if (PluginsConfigReader == null) throw new GardalorException("Считыватель конфигурации для плагинов не был задан в конвертере.");

        var channelId = (Guid) value;
        var channel = PluginsConfigReader.FindChannel(channelId);
        return channel.Name;
    }

    /// <summary>
    /// Конвертация из <see cref="string" /> в <see cref="Guid" />.
    /// Игнорируем.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
