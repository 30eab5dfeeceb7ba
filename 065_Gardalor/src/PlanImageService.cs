/*
 * Keeps local plan image files in step with a config's plan list, using one folder per common
 * config id and one file per image id. LoadPlanImages collects plans that have no local file, asks
 * the server which of those images it lacks, then downloads and writes the rest one by one.
 * RemoveNonActualPlanImages deletes files whose GUID names match no plan's image id. Failures are
 * logged rather than thrown, per file where possible.
 */
using System;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Config;
using Macroscop;
using Gardalor.Util;
using System.IO;

public class PlanImageService : IService, IPlanImageService
{
    readonly _c2LOhU6kivL6KaEp1mT5LipyCwI _configProviderFactory;

    public PlanImageService(_c2LOhU6kivL6KaEp1mT5LipyCwI configProviderFactory)
    {
        _configProviderFactory = configProviderFactory;
    }

    public void LoadPlanImages(System.Collections.Generic.List<Plan> plans, Guid commonConfigId, string serverUrl, AuthInfo authInfo)
    {
        try
        {
            if (plans == null)
            {
                return;
            }
            // The first plan is skipped, and only the image ids of the remaining plans that have
            // no local file are collected.
            var existedPlans = plans
                .Skip(1)
                .Where(p => !DoesPlanImageFileExist(p, commonConfigId))
                .Select(p => p.ImageId).ToList();
            // Returns without contacting the server when every image is already present or when
            // the list holds a single plan.
            if (!existedPlans.Any())
            {
                return;
            }
            var serverUrls = new ServerUrls(serverUrl);
            ISingleUserConfigProvider singleUserConfigProvider = _configProviderFactory
                .CreateSingleUserConfigProvider(serverUrls, authInfo);
            var planIDsNotReceivedOnServer = singleUserConfigProvider.GetNonExistedPlans(existedPlans);
            // Except also removes duplicates, so two plans sharing an image id cause a single
            // download.
            var planIdsReceivedFromServer = existedPlans.Except(planIDsNotReceivedOnServer);
            foreach (var id in planIdsReceivedFromServer)
            {
                // Each id has its own try block, so one failed download or write is logged and the
                // loop moves on; null image data is skipped without writing a file.
                try
                {
                    var imageData = singleUserConfigProvider.GetPlan(id);
                    if (imageData == null)
                    {
                        continue;
                    }
                    FileStorage._OlD66Bd67oCAzfNbmVvFwwa3yp3(
                        GetPlanImagePath(commonConfigId, id), imageData);
                }
                catch (Exception e)
                {
                    ErrorLogger.ReportException(e,
                        "Не удалось считать и сохранить план на клиенте");
                }
            }
        }
        catch (Exception bf)
        {
            ErrorLogger.ReportException(bf, "Error occurred during plans' images loading");
        }
    }

    public void RemoveNonActualPlanImages(System.Collections.Generic.List<Plan> plans, Guid commonConfigId)
    {
        var folderPath = GetPlansFolderPath(commonConfigId);
        if (!Directory.Exists(folderPath))
        {
            return;
        }
        foreach (var filePath in Directory.GetFiles(folderPath))
        {
            try
            {
                Guid id;
                // Files whose name is not a GUID are logged and left in place rather than deleted.
                if (!Guid.TryParse(Path.GetFileName(filePath), out id))
                {
                    ErrorLogger._LeFMzWM1C5wd1bpPINAXuqHxwkL(
                        $"Wrong file in folder with plan images: {filePath}");
                    continue;
                }
                // A negative index means no plan in the list uses this image id, so its file is
                // deleted.
                if (PlansCommonProcessor.GetPlansIndexByImageId(id, plans) < 0)
                {
                    FileStorage._2Wn5PtLm4pOyBeryi9gmD7gOHmc(filePath);
                }
            }
            catch (Exception fu)
            {
                ErrorLogger.ReportException(fu, "Error occurred during deleting plans");
            }
        }
    }

    static string GetPlansFolderPath(Guid configId)
    {
        return Path.Combine(HashProvider._nW2wTVgttvmqGRl1VIncn8ScyKH(), configId.ToString());
    }

    static string GetPlanImagePath(Guid configId, Guid imageId)
    {
        return Path.Combine(GetPlansFolderPath(configId), imageId.ToString());
    }

    bool DoesPlanImageFileExist(Plan plan, Guid commonConfigId)
    {
        return FileStorage._crKsksAyPm8eD7kUchfbDIieLle((GetPlanImagePath(
            commonConfigId, plan.ImageId)));
    }
}
