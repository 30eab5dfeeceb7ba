using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part mis1, session 36): the LTV T series' archive list (006 LtvCameraPlugin.cs's
    // ArchiveFragmentsProvider3, on the FTP file lister FtpFileClient), made through the registry and read from a
    // stand-in camera FTP server on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Mis1Tests
    {
        private const string TSeriesTypeId = "EE9B2020-0685-4EBF-A6F4-30E8129EF9D5";

        // The recordings' names hold start and end as local MMddyyHHmmss; names without them are skipped, and only
        // files overlapping the asked range are kept.
        [Fact]
        public void TSeriesArchiveListsTheRecordingsTheCameraNamesOverFtp()
        {
            var commands = new List<string>();
            var ftp = new TcpListener(IPAddress.Loopback, 0);
            ftp.Start();
            Serve(ftp, commands, "031524143000_031524150000.avi\r\nindex.txt\r\n031524160000_031524163000.avi\r\n031424100000_031424103000.avi\r\n");
            try
            {
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 21, new ExternalNetworkPortInfo(((IPEndPoint)ftp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });

                var day = new DateTime(2024, 3, 15, 0, 0, 0, DateTimeKind.Local);
                var fragments = service.ArchiveProvider.GetArchiveFragments(day.AddHours(14).ToUniversalTime(), day.AddHours(15.5).ToUniversalTime());

                Assert.Equal(new[] { day.AddHours(14.5).ToUniversalTime() }, fragments.Select(f => f.StartTime).ToArray());
                Assert.Equal(day.AddHours(15).ToUniversalTime(), fragments[0].EndTime);
                lock (commands)
                    Assert.Contains("USER admin", commands);
            }
            finally
            {
                ftp.Stop();
            }
        }

        // A stand-in FTP server in active mode: NLST's listing goes to the address the client's PORT named.
        private static void Serve(TcpListener listener, List<string> commands, string listing)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                using (var reader = new StreamReader(stream, Encoding.ASCII))
                                using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true })
                                {
                                    IPEndPoint data = null;
                                    writer.Write("220 ready\r\n");
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        lock (commands) commands.Add(line);
                                        string verb = line.Split(' ')[0].ToUpperInvariant();
                                        if (verb == "USER") writer.Write("331 password\r\n");
                                        else if (verb == "PASS") writer.Write("230 in\r\n");
                                        else if (verb == "PWD") writer.Write("257 \"/\"\r\n");
                                        else if (verb == "QUIT") { writer.Write("221 bye\r\n"); return; }
                                        else if (verb == "EPSV" || verb == "EPRT" || verb == "PASV") writer.Write("502 no\r\n");
                                        else if (verb == "PORT")
                                        {
                                            var b = line.Substring(5).Split(',').Select(s => Convert.ToInt32(s.Trim())).ToArray();
                                            data = new IPEndPoint(new IPAddress(new[] { (byte)b[0], (byte)b[1], (byte)b[2], (byte)b[3] }), b[4] * 256 + b[5]);
                                            writer.Write("200 ok\r\n");
                                        }
                                        else if (verb == "NLST")
                                        {
                                            writer.Write("150 opening\r\n");
                                            using (var dataClient = new TcpClient())
                                            {
                                                dataClient.Connect(data);
                                                var bytes = Encoding.ASCII.GetBytes(listing);
                                                dataClient.GetStream().Write(bytes, 0, bytes.Length);
                                            }
                                            writer.Write("226 done\r\n");
                                        }
                                        else writer.Write("200 ok\r\n");
                                    }
                                }
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
        }
    }
}
