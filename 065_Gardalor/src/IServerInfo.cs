using System;

/// <summary>
/// Server identity and channel counts used for license checks.
/// </summary>
public interface IServerInfo
{
    Guid GroupId { get; }

    bool IsSpecialRecorderLicenseActive { get; } //информация о лицензии для специализированного регистратора

    Guid Id { get; }
    bool IsConfigured { get; }
    int GetAllChannelsCount();
    int GetCountOfChannelsWithNarrowActive();
}
