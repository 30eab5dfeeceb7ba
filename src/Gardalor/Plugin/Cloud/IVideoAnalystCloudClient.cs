namespace Gardalor.Plugin.Cloud
{
    /// <summary>
    /// An analyst client whose analyst may run in the cloud (091's LannoNiaClient): the client is told the most
    /// channels of a type the cloud takes.
    /// </summary>
    public interface IVideoAnalystCloudClient
    {
        void SetMaxCount(int count, int type);
    }
}
