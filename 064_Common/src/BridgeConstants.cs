/// <summary>
/// Статические параметры Gate
/// </summary>
public static class BridgeConstants
{
	/// <summary>
	/// Системное имя Gate
	/// </summary>
	public const string BridgeName = @"GateBridge";
}
