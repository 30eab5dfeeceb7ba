using Gardalor;
using Gardalor.Analysis;
using Gardalor.Serialization;
using HeatMaps.Common;
using System;
using System.Runtime.Serialization;

// To migrate from old version into new one

/// <summary>
/// Миграция настроек тепловых карт со старой на новую версию
/// </summary>
public class HeatMapSettingsCompatibility : AnalystGeneralSettingsCompatibilityAttribute
{
    /// <summary>
    /// Десериализация
    /// </summary>
    public override object Deserialize(byte[] data)
    {
        var binder = new HeatMapSettingsBinder();
        return data.DeserializeObjectV1<SerializationBinder>(binder);
    }
}

internal class HeatMapSettingsBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        // если эта та самая версия (которая пошла у всех поголовно)
        // то маппим старый дефолтный тип HeatMapGeneralSettings в новый, который у /Common/ перетащил тип
        if (typeName.Contains(typeof(HeatMapGeneralSettings).Name))
            return typeof(HeatMapGeneralSettings);
        
        // если другой - то ничего не удалось сделать - хардкорный резерв
        return null;
    }
}
