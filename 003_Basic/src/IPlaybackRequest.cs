/// <summary>Marks a transport that sends an archive PLAY request (a time range and a scale) in place of a live one.</summary>
public interface IPlaybackRequest
{
}
