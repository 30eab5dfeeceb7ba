using Gardalor;
using Gardalor.Config;
using System;
using System.Collections.Generic;

/// <summary>
/// Обслуживание локального кэша картинок на клиенте
/// </summary>
public interface IPlanImageService : IService
{
    /// <summary>
    /// Fills the local cache with the images of the given plans for one common config.
    /// </summary>
    void LoadPlanImages(List<Plan> plans, Guid commonConfigId, string serverUrl, AuthInfo authInfo);
    /// <summary>
    /// Removes cached images not used by the given plans.
    /// </summary>
    void RemoveNonActualPlanImages(List<Plan> plans, Guid commonConfigId);
}
