/*
 * Menu item that opens the face database for the light analyst: HasActivePlugins decides whether
 * it appears, and ShowWindow builds a face context for that analyst and asks its presenter to show
 * the database.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using static Localization.Strings.FaceRecognitionPlugin;

namespace FaceRecognition.Client.FaceDatabase
{
    [Guid("24385ce8-12ba-4de3-8c88-a9443a2a2169")]
    internal class LightFaceDatabaseToolPanelButton : IClientPluginMenuItem
    {
        public string Header => Catalog.DataBaseLight;

        public string ImageName => "FacesDatabase";

        /// <summary>
        /// Shown only when database use is allowed and at least one channel runs the light analyst.
        /// </summary>
        public bool HasActivePlugins(IPluginClientToolSet pluginToolSet)
        {
            if (!pluginToolSet.CanUseDatabase)
                return false;
            return ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, ClientFaceUtils.LightAnalystId).Any();
        }

        public void ShowWindow(IPluginClientToolSet pluginToolSet)
        {
            // No state saved by HasActivePlugins is read here, so unlike the complete-database
            // button this works whether or not that check ran first.
            var faceContext = FaceContext.Create(ClientFaceUtils.LightAnalystId, pluginToolSet, Guid.Empty);
            faceContext.DatabasePresenter.ShowFaceDatabase();
        }
    }
}
