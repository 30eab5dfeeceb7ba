/*
 * Menu entry that opens the car database window and reports whether the entry is usable.
 * ShowWindow picks one of two fixed ids depending on whether any plugin channels are found for the
 * configured root security object. It builds a car context with that id and an empty first id, and
 * asks that context's presenter to show the database. Availability is taken directly from the tool
 * set's CanUseDatabase.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.GUI;
using static Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Client.Common;

namespace PlateRecognition.Client.CarDatabase
{
    [System.Runtime.InteropServices.Guid("50d5a26a-367e-4668-a4d9-6a3d4cfab2ca")]
    internal class CarDatabaseToolPanelButton : IClientPluginMenuItem
    {
        public string Header => CarCatalog.CatalogHeader;

        public string ImageName => "AutoDatabase";
		
        public void ShowWindow(IPluginClientToolSet pluginToolSet)
        {
			// Permission here means at least one channel is returned for that root object and
			// analyst id.
			bool isPermitted = CarUtils.GetPluginChannels(pluginToolSet.ConfigReader.RootSecObjectDescription, CarUtils.AnalystVitId).Any();
			string id = isPermitted ? "B102C212-4E53-3BA0-83A3-E761274BCBA9" : "5E779E1C-6AC9-4561-A004-1F4B11760B31";

			CarContext.Create(pluginToolSet, Guid.Empty, Guid.Parse(id))
                      .DatabasePresenter.ShowDatabase();
        }

        public bool HasActivePlugins(IPluginClientToolSet pluginToolSet)
        {
            return pluginToolSet.CanUseDatabase;
        }
    }
}
