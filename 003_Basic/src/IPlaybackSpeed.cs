/// <summary>Marks a transport whose PLAY request carries a playback speed (the Scale header).</summary>
public interface IPlaybackSpeed
{
}
