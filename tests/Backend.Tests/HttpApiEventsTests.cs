using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The HTTP API's event requests: 081's request processors, registered by ConnectionModule, and the server commands
    // of the raw "command" request (ConfigStorageModule's RequestProcessorLocator), each answered by the running main
    // server (no licence key); and the JSON an event is written as.
    [Collection("Environment.ExitCode")]
    public class HttpApiEventsTests
    {
        private static Tuple<HttpStatusCode, string> Get(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create(response.StatusCode, reader.ReadToEnd());
        }

        // A signed-in user's search of the archive's events of one type ("specialarchiveevents"): the times and the
        // event type are required, each fault answered 400 with its reason; the events found are sent as JSON (none
        // here: without a licence the server keeps no archive).
        [Fact]
        public void SpecialArchiveEventsAreSearchedForASignedInUser()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var query = url + "specialarchiveevents?starttime=01.01.2020 0:00:00&endtime=02.01.2020 0:00:00";
                Assert.Equal(HttpStatusCode.Unauthorized, Get(query + "&eventid=" + Guid.NewGuid(), null).Item1);
                var noType = Get(query, "viewer");
                Assert.Equal(HttpStatusCode.BadRequest, noType.Item1);
                Assert.Contains("\"error_message\": \"eventid is required\"", noType.Item2);
                var badTime = Get(url + "specialarchiveevents?starttime=yesterday", "viewer");
                Assert.Contains("Parsing \\\"starttime\\\" parameter has failed", badTime.Item2);
                var found = Get(query + "&eventid=" + Guid.NewGuid(), "viewer");
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "[]"), found);
            });
        }

        // An event as the HTTP API writes it (each event "specialarchiveevents" finds): the fixed fields (the type's id,
        // the time, whether it is an alarm, the comment), then the type's own fields, as one JSON object.
        [Fact]
        public void AnEventIsWrittenAsOneJsonObjectOfItsFields()
        {
            var raised = new CameraBuiltInAreaEntranceEvent(new List<PointF> { new PointF(0.5f, 0.25f) })
            {
                EventTime = new DateTime(2020, 1, 2, 3, 4, 5, 6, DateTimeKind.Utc),
                Comment = "door"
            };
            var json = new EventJsonSerializer(null).SerializeEvent(new EventEnvelope(raised, Guid.Empty,
                EventCategories.Alarm, null, new EventDescription(raised.GetType())));
            var parsed = JObject.Parse(json);
            Assert.Equal(raised.GetType().GUID, Guid.Parse((string)parsed["EventId"]));
            Assert.Equal("02.01.2020 03:04:05.006", (string)parsed["Timestamp"]);
            Assert.True((bool)parsed["IsAlarmEvent"]);
            Assert.Equal("door", (string)parsed["Comment"]);
        }

        // The live events of the channels a signed-in user may watch ("event"): a filter must name an event type of
        // the HTTP API, and a request that reaches no running channel is answered with its reason.
        [Fact]
        public void LiveEventsAreAskedForByASignedInUserOfAKnownType()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                Assert.Equal(HttpStatusCode.Unauthorized, Get(url + "event", null).Item1);
                var unknown = Get(url + "event?filter=" + Guid.NewGuid(), "viewer");
                Assert.Equal(HttpStatusCode.BadRequest, unknown.Item1);
                Assert.Contains("\"error_message\": \"Wrong filter option. Event not found.\"", unknown.Item2);
                var none = Get(url + "event?filter=" + typeof(CameraBuiltInAreaEntranceEvent).GUID, "viewer");
                Assert.Contains("\"error_message\": \"Channels not found\"", none.Item2);
            });
        }

        // "getallregisteredevents" lists the event types of the server's catalog that the HTTP API gives, with names.
        [Fact]
        public void RegisteredEventsAreTheHttpApiEventTypes()
        {
            var passHash = ConfigStorageCommandsTests.AdminConfig();
            ConfigStorageCommandsTests.Channels = null;
            var run = ConfigStorageCommandsTests.RunWithRunningChannels(out var url);
            try
            {
                var listed = JArray.Parse(ConfigStorageCommandsTests.GetWithLogin(url + "command?type=getallregisteredevents", "admin", passHash))
                    .Select(e => (Guid)e["Id"]).ToList();
                var expected = EventCatalog.GetInstance().EventDescriptions.Values
                    .Where(d => !string.IsNullOrEmpty(d.GUIName) && d.EventType.GetCustomAttributes(true)
                        .OfType<Gardalor.RealTimeFrameProviding.EventIsUsedInHttpApiAttribute>().Any())
                    .Select(d => d.GUID).ToList();
                Assert.NotEmpty(listed);
                Assert.Equal(expected.OrderBy(g => g), listed.OrderBy(g => g));
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
