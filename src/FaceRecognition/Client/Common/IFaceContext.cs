/*
 * Gathers what client-side face components share: the analyst's identity, the plugin tool set, the
 * cached face database and its presenter, temperature-alarm settings (globally and per channel),
 * and loading and saving of the user's database settings.
 */
using System;
using Gardalor;
using FaceRecognition.Client.FaceDatabase;

namespace FaceRecognition.Client.Common
{
    internal interface IFaceContext
    {
        Guid AnalystId { get; }
        IPluginClientToolSet PluginToolSet { get; }
        FaceDatabaseClientCache DatabaseCache { get; }
        IFaceDatabasePresenter DatabasePresenter { get; }
        bool IsTemperatureDetectionEnabled();
        double GetAlarmTemperatureDegreesCelsiusOrDefault(Guid channelId);
        bool IsTemperatureDetectionEnabledOnChannel(Guid channelId);
        UserDatabaseSettings GetUserDatabaseState();
        bool SaveUserDatabaseState(UserDatabaseSettings settings);
    }
}
