/// <summary>
/// Options a track search command is deployed with (TrackSearchCommandBase.DeployProcedure).
/// </summary>
public class CommandOptions
{
}
