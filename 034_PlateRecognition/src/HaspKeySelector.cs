/*
 * Picks the protection key to use, once per process. Keys are read, and only those with at least
 * one feature whose UnusableFlag is 0 are kept. The rest are ordered hardware ("HL") before
 * software ("SL") and logged, and the first is returned. With PublicationOnly, concurrent first
 * calls may each run the reader, but only one result is kept. An exception is not cached, so a
 * failed lookup is retried on the next call.
 */
using PlateRecognition;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public static class HaspKeySelector
{
    private static readonly Lazy<HaspKeyInfo> _activeHaspKeyInfo = new Lazy<HaspKeyInfo>(GetActualKeyInfo, LazyThreadSafetyMode.PublicationOnly);

    public static HaspKeyInfo GetHaspKeyInfo()
    {
        return _activeHaspKeyInfo.Value;
    }

    private static HaspKeyInfo GetActualKeyInfo()
    {
        return FindBestHaspKey(HaspKeyReader.ReadHaspKeys());
    }

    private static HaspKeyInfo FindBestHaspKey(List<HaspKeyInfo> haspKeyInfos)
    {
        // An empty list throws, and that exception reaches the caller of GetHaspKeyInfo.
        if (!haspKeyInfos.Any())
        {
            throw new CarException("Не найдены подходящие hasp-ключи.");
        }

        var activeHaspKeyInfos = haspKeyInfos.Where(k => k.Features.Any(ki => ki.UnusableFlag == 0)).ToList();

        if (!activeHaspKeyInfos.Any())
        {
            throw new CarException("Все найденные hasp-ключи просрочены.");
        }

        var activeKeyCount = activeHaspKeyInfos.Count;

        if (activeKeyCount > 1)
        {
            PlateRecognitionCommon.Logger.LogError($"Подходящих hasp-ключей найдено больше одного: {activeKeyCount}. " + "Пытаемся загрузить первый.");
        }

        // List.Sort is not stable, so keys that compare equal may come out in any order.
        activeHaspKeyInfos.Sort(CompareLoadPriority);
        var message = activeHaspKeyInfos.Aggregate("Key load priority:", (current, haspKeyInfo) => current + HaspInfoExtensions.ToDisplayString(haspKeyInfo));
        PlateRecognitionCommon.Logger.LogInfo(message);

        var selectedKey = activeHaspKeyInfos.First();
        PlateRecognitionCommon.Logger.LogInfo($"Used Key:{HaspInfoExtensions.ToDisplayString(selectedKey)}");
        return selectedKey;
    }

    /// <summary>
    /// A negative result puts i first. "HL" ranks above "SL", and among two "SL" keys one
    /// containing "AdminMode" ranks first. Comparing "SL" with "HL" returns 1, which moves the HL
    /// key to the front.
    /// </summary>
    private static int CompareLoadPriority(HaspKeyInfo i, HaspKeyInfo j)
    {
        var lhsKey = i.ProtectionType;
        var rhsKey = j.ProtectionType;

        if (lhsKey.Contains("SL") && rhsKey.Contains("HL"))
        {
            return 1;
        }

        if (lhsKey.Contains("HL") && rhsKey.Contains("SL"))
        {
            return -1;
        }

        if (lhsKey.Contains("HL") && rhsKey.Contains("HL"))
        {
            return 0;
        }

        if (lhsKey.Contains("SL") && rhsKey.Contains("SL"))
        {
            if (!lhsKey.Contains("AdminMode") && rhsKey.Contains("AdminMode"))
            {
                return 1;
            }

            if (lhsKey.Contains("AdminMode") && !rhsKey.Contains("AdminMode"))
            {
                return -1;
            }
        }

        return 0;
    }
}
