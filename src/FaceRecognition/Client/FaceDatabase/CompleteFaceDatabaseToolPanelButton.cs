/*
 * Menu entry that opens the complete face database window. It is enabled when the tool set can use
 * the database and at least one channel runs the complete analyst or visitor statistics.
 * HasActivePlugins must run before ShowWindow, because it sets the flag that ShowWindow reads to
 * pick the analyst id for the face context.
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
    [Guid("559D1822-EC5A-4D3D-B48E-36C72A143D62")]
    internal class CompleteFaceDatabaseToolPanelButton : IClientPluginMenuItem
    {
        private bool _isOnlyVisitorsEnabled;

        public string Header => Catalog.DataBaseComplete;

        public string ImageName => "FacesDatabase";

        public bool HasActivePlugins(IPluginClientToolSet pluginToolSet)
        {
            if (!pluginToolSet.CanUseDatabase)
                return false;
            var hasAnalyst = ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, ClientFaceUtils.CompleteAnalystId).Any();
            var hasVisitors = ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, ClientFaceUtils.VisitorStatisticsId).Any();
            // Example: no complete-analyst channels but one visitor channel gives true and sets
            // the flag, so ShowWindow opens the visitor-statistics context.
            _isOnlyVisitorsEnabled = !hasAnalyst && hasVisitors;
            return hasAnalyst || hasVisitors;
        }

        public void ShowWindow(IPluginClientToolSet pluginToolSet)
        {
            var faceContext =
                FaceContext.Create(_isOnlyVisitorsEnabled
                        ? ClientFaceUtils.VisitorStatisticsId
                        : ClientFaceUtils.CompleteAnalystId,
                    pluginToolSet, Guid.Empty);
            faceContext.DatabasePresenter.ShowFaceDatabase();
        }
    }
}
