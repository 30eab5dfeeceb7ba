/*
 * Bundles the plugin tool set, the client-side plate database cache and the database presenter.
 */
using Gardalor;
using PlateRecognition.Client.CarDatabase;

namespace PlateRecognition.Client.Common
{
    interface ICarContext
    {
        IPluginClientToolSet PluginToolSet { get; }
        PlateDatabaseClientCache ClientCache { get; }
        ICarDatabasePresenter DatabasePresenter { get; }
    }
}
