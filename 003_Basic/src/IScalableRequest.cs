/// <summary>Marks a transport whose PLAY request carries a Scale header.</summary>
public interface IScalableRequest
{
}
