/*
 * Merges an attached system's configuration into a target storage. The attached config is sent to
 * the target first, then each plan's image data is copied, then the videowall config. A
 * ConfigStorageException in these copies is logged and skipped so the merge continues. The
 * attached storage is reset last, and only if no other exception escaped before that point.
 */
using System;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.StorageProviding;

internal class SystemMerger
{
    public static void MergeSystems(IConfigStorageServer targetStorage, IConfigStorageServer attachedStorage)
    {
        CommonConfig commonConfig = attachedStorage.ReceiveConfig();
        if (commonConfig == null)
        {
            throw new ConfigStorageException("Подан нулевой объект attachedConfigReader");
        }

        // The plan list is taken from the same config object that is sent to the target.
        System.Collections.Generic.List<Plan> plans = commonConfig.Plans;
        targetStorage.SendAttachSystemToStorage(commonConfig);
        if (plans != null)
        {
            foreach (Plan plan in plans)
            {
                // Plans with an empty image id or an empty plan id are skipped without fetching
                // data.
                if (plan.ImageId == Guid.Empty || plan.Id == Guid.Empty)
                {
                    continue;
                }

                try
                {
                    byte[] bytes = attachedStorage.ReceiveServerData(plan.ImageId);
                    // A null result saves nothing for that plan and is not logged.
                    if (bytes != null)
                    {
                        targetStorage.SaveServerData(bytes, plan.ImageId);
                    }
                }
                catch (ConfigStorageException e)
                {
                    LoggerProvider.LogException(e, $"Не удалось перенести план: {plan.ImageId} при мерже двух систем");
                }
            }
        }

        try
        {
            VideowallConfig videowall = attachedStorage.ReceiveVideowallConfig();
            targetStorage.SaveVideowallConfig(videowall);
        }
        catch (ConfigStorageException e)
        {
            LoggerProvider.LogException(e, "MergeSystems. Не удалось перенести видеостену при мерже двух систем.");
        }

        // Reached even when plan or videowall copies failed with a logged ConfigStorageException.
        attachedStorage.ResetStorage();
    }
}
