/*
 * Exposes one shared tracker configuration, built on SettingsFileBase with tracker.xml and a
 * schema version, plus the channel list read from its document.
 */
using System;

public class TrackerConfig : SettingsFileBase
{
    public readonly static Version SchemaVersion = new Version(1, 0, 0);
    public const string TrackerFileName = "tracker.xml";

    static object _syncRoot = new object();
    private static volatile TrackerConfig _instance;

    private ChannelList _channels;

    public static TrackerConfig Instance     //По идее – синглтон
    {
        get
        {
            // Double-checked locking: the volatile field lets the unlocked check see a fully built
            // instance, and the second check under the lock keeps two threads from both creating
            // one.
            if (_instance == null)
            {
                lock (_syncRoot)
                    if (_instance == null)
                        _instance = new TrackerConfig();
            }
            return _instance;
        }
    }

    public static void ReleaseInstance()                         //Сбросить текущие параметры: для синглтонов можно сложить все сюда
    {
        if (_instance != null)
        {
            // Release is called on the existing object, but _instance stays assigned, so Instance
            // afterwards returns that same object.
            lock (_syncRoot)
               if (_instance != null) _instance.Release();
        }
    }

	public ChannelList Channels { get { return _channels; } }
	private TrackerConfig  ()  : base(SchemaVersion, TrackerFileName)
    {
        _channels = new ChannelList(Document, OptionsNode);
    }

}
