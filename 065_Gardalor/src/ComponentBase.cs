/// <summary>
/// The base of the client's named parts that keep their own log (the multicast packet buffer, the info channel).
/// </summary>
public abstract class ComponentBase
{
}
