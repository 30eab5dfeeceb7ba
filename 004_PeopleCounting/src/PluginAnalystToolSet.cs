using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;

/// <summary>The tools a client hands the analyst it runs itself (a settings editor's preview): archive, configuration, resizer.</summary>
class PluginAnalystToolSet : IPluginAnalystToolSet
{
    public PluginAnalystToolSet(IArchiveEventsReader archiveEventsReader, IPluginsConfigReader configReader,
        IImageResizer imageResizer, object owner)
    {
        ArchiveEventsReader = archiveEventsReader;
        ConfigReader = configReader;
        ImageResizer = imageResizer;
    }

    public IArchiveEventsReader ArchiveEventsReader { get; }

    public IPluginsConfigReader ConfigReader { get; }

    public IImageResizer ImageResizer { get; }
}
