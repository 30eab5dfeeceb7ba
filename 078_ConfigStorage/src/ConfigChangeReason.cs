/// <summary>
/// Why the host's store backup was replaced (ServerConfigService.UpdateMultiServerBackuper); no caller names a value.
/// </summary>
internal enum ConfigChangeReason
{
}
