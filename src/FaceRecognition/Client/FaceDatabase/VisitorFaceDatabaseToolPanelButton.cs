/*
 * Menu entry that opens the face database for the visitor-statistics analyst. It is offered only
 * where database use is allowed and that analyst exists without the complete analyst.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using static Localization.Strings.FaceRecognitionPlugin.Catalog;

namespace FaceRecognition.Client.FaceDatabase
{
    [Guid("01AF1DA2-12AA-4B77-B34B-FFB62E49D4B5")]
    internal class VisitorFaceDatabaseToolPanelButton : IClientPluginMenuItem
    {
        public string Header => DataBaseComplete;

        public string ImageName => "FacesDatabase";

        /// <summary>
        /// Returns true only when database use is allowed, some channel has the visitor-statistics
        /// analyst, and no channel has the complete analyst. For example, if both analysts are
        /// present it returns false.
        /// </summary>
        public bool HasActivePlugins(IPluginClientToolSet pluginToolSet)
        {
            if (!pluginToolSet.CanUseDatabase)
            {
                return false;
            }

            var hasAnalytics = ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, ClientFaceUtils.CompleteAnalystId)
                .Any();
            var hasVisitorAnalytics = ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, ClientFaceUtils.VisitorStatisticsId)
                .Any();

            return !hasAnalytics && hasVisitorAnalytics;
        }

        public void ShowWindow(IPluginClientToolSet pluginToolSet)
        {
            // Uses the visitor-statistics analyst id, matching the condition checked in
            // HasActivePlugins.
            var faceContext = FaceContext.Create(ClientFaceUtils.VisitorStatisticsId, pluginToolSet, Guid.Empty);
            faceContext.DatabasePresenter.ShowFaceDatabase(false);
        }
    }
}
