/*
 * Opens a named door on the Zalleren REST server when the action runs on the server. Run copies
 * the stored connection values into general settings. It loads the door tree and finds the first
 * door whose name contains the configured text. It then gets an access token and posts an open
 * command for that door ID. Failures are logged and are not passed back to the caller.
 */
using Gardalor.Action_;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VelvoVik.Settings;

namespace VelvoVik.Settings.ExternalActionSettings
{
    [ActionTargetHost(ActionTarget.Server)]
    [ActionGUILocalizedName("Plugins.Integration.Zalleren.ActionSettings.ActionName"),
        Serializable]
    [System.Runtime.InteropServices.GuidAttribute("00A8CCDC-504F-49EF-9A4D-74D8342D46B2")]
    [GardalorSerializable]
    public class ZallerenOpenDoorExternalAction : ExternalAction
    {
        /// <summary>
        /// Zalleren Open Door Settings
        /// </summary>
        private ZallerenOpenDoorSettings _zallerenOpenDoorSettings = new ZallerenOpenDoorSettings();
        /// <summary>
        /// Settings for the action
        /// </summary>
        public ZallerenOpenDoorSettings ZallerenOpenDoorSettings
        {
            get { return _zallerenOpenDoorSettings; }
            set { _zallerenOpenDoorSettings = value; }
        }
       
        /// <summary>
        /// Reported as configured in every case, so the host never waits for setup before running
        /// it.
        /// </summary>
        public override bool IsConfigurated { get; } = true;
        public override string Description { get; } = string.Empty;

        /// <summary>
        /// Start action
        /// </summary>
        /// <remarks>Called from Server!</remarks>
        public override async void Run(RawEvent rawEvent)
        {
            // Both the tree client and the token request are built from this one settings object.
            var _zallerenGeneralSettings = new ZallerenGeneralSettings()
            {
                UserName = _zallerenOpenDoorSettings.UserName,
                Password = _zallerenOpenDoorSettings.Password,
                ServerPath = _zallerenOpenDoorSettings.ServerPath,
                RestServerPort = _zallerenOpenDoorSettings.RestServerPort,
                ClientId = _zallerenOpenDoorSettings.ClientId
            };
            // Run is async void, so an exception after an await would not reach the caller; this
            // catch logs it instead.
            try
            {
                var doorTreeClient = new DoorTreeClient(_zallerenGeneralSettings);

                var doorsFromServer = await doorTreeClient.LoadDoorTree();
                var doorIdByName = FindDoorIdByName(doorsFromServer, _zallerenOpenDoorSettings.DoorName);
                // If no door name matches, nothing is sent and nothing is logged.
                if (doorIdByName != null)
                {
                    var apiToken = await TokenRequests.GetAccessTokenAsync(_zallerenGeneralSettings);
                    var res = await OpenDoorQueryResponse(apiToken, doorIdByName.Id);
                    VelvoVik2.Logger.LogDebug(res);
                }
            }
            catch (Exception ex)
            {
                VelvoVik2.Logger.LogException(ex, "An error occured while running open door action");
            }
        }

        /// <summary>
        /// Searches the top-level doors first, then each group's own Doors list in order; the first
        /// name that contains the text is returned. For example, "Door1" matches "Door10" if it
        /// comes first. Returns null if nothing matches.
        /// </summary>
        private NamedItem FindDoorIdByName(GroupHierarchy doors, string doorName)
        {
            var door = doors.Doors.Find(x => x.Name.Contains(_zallerenOpenDoorSettings.DoorName));
            if (door != null)
                return door;
            foreach (GroupNode groupDoor in doors.Groups)
            {
                door = groupDoor.Doors.Find(d => d.Name.Contains(doorName));
                if (door != null)
                    break;
            }
            return door;
        }

        private async Task<string> OpenDoorQueryResponse(string apiToken, int doorId)
        {
            var client = new HttpClient();
            // The door ID is sent as a form-encoded DoorId field.
            var vals = new Dictionary<string, string> { { "DoorId", doorId.ToString() }};
            var serverpath = $"http://{_zallerenOpenDoorSettings.ServerPath}:{_zallerenOpenDoorSettings.RestServerPort}/api/v1/commands/door/open";
            var content = new FormUrlEncodedContent(vals);
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(serverpath),
                Headers = {
                    { HttpRequestHeader.Authorization.ToString(), $"Bearer {apiToken}" },
                    { HttpRequestHeader.Accept.ToString(), "application/json" }
                }
            };
            request.Content = content;
            var response = client.SendAsync(request).Result;
            // An error status is raised as an exception so it is logged as a failure by the caller.
            var result = await response.Content.ReadAsStringAsync();
            // The body is already read into result, so only the status code is used after this
            // point.
            response.Dispose();
            request.Dispose();
            client.Dispose();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Open door request failed with status {(int)response.StatusCode}: {result}");
            return result;
        }
    }
}
