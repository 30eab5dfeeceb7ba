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
    // Issues 29-31 (part misc26b, session 26): first-commit drivers joined to the plug-ins that name them.
    [Collection("LogFacade.LogManager")]
    public class Join26MiscBTests
    {
        private static readonly Guid Tw310 = new Guid("ED1F390C-8041-4786-A6B6-CF0EC2424C94");

        // The Panasonic WV-TW310's archive (MacroscopPlugin11's ArchiveFragmentProvider12, made directly: the plug-in
        // registers the TW310 type only in 32-bit processes, and the tests run in a 64-bit one): the SD mode from
        // /admin/setup_sdcard.html names the folder ("alm" -> ALARM), the drive is the first whose listing holds it, and
        // each file time in a folder of the range is a one-minute fragment, read from the camera's FTP server.
        [Fact]
        public void Tw310ArchiveListsOneMinuteFragmentsFromTheSdCardOverFtp()
        {
            var commands = new List<string>();
            var http = new TcpListener(IPAddress.Loopback, 0);
            var ftp = new TcpListener(IPAddress.Loopback, 0);
            http.Start();
            ftp.Start();
            Serve(http, (reader, writer) =>
            {
                lock (commands) commands.Add(reader.ReadLine());
                while (reader.ReadLine() != "") { }
                writer.Write("HTTP/1.0 200 OK\r\nConnection: close\r\n\r\n<script>var gsSdMode = \"alm_rec\";</script>\r\n");
            });
            Serve(ftp, (reader, writer) => FtpSession(reader, writer, commands));
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Tw310, Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    Login = "admin", Password = "secret" }.ExtractConnectionParameters();
                conParams.ExternalNetworkPortStorage[21] = new ExternalNetworkPortInfo(((IPEndPoint)ftp.LocalEndpoint).Port, true);
                var folder = new DateTime(2026, 6, 1, 10, 15, 0, DateTimeKind.Local);
                var fragments = new ArchiveFragmentProvider12(conParams).GetArchiveFragments(folder.AddHours(-1).ToUniversalTime(), folder.AddHours(1).ToUniversalTime());

                Assert.Equal(new[] { folder.ToUniversalTime(), folder.AddMinutes(1).ToUniversalTime() }, fragments.Select(f => f.StartTime).ToArray());
                Assert.Equal(folder.AddMinutes(2).ToUniversalTime(), fragments[1].EndTime);
                lock (commands)
                {
                    Assert.Equal("GET /admin/setup_sdcard.html HTTP/1.1", commands[0]);
                    Assert.Contains(commands, c => c.StartsWith("LIST") && c.Contains("B:/ALARM/20260601"));
                }
            }
            finally
            {
                http.Stop();
                ftp.Stop();
            }
        }

        // A stand-in SD card: drive A holds nothing, B the ALARM folder with one folder of the day and its two recordings.
        private static void FtpSession(StreamReader reader, StreamWriter writer, List<string> commands)
        {
            TcpListener data = null;
            writer.Write("220 ready\r\n");
            string line, path = "";
            while ((line = reader.ReadLine()) != null)
            {
                lock (commands) commands.Add(line + " " + path);
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                if (verb == "USER") writer.Write("331 password\r\n");
                else if (verb == "PASS") writer.Write("230 in\r\n");
                else if (verb == "PWD") writer.Write("257 \"/\"\r\n");
                else if (verb == "CWD") { path = arg; writer.Write("250 ok\r\n"); }
                else if (verb == "QUIT") { writer.Write("221 bye\r\n"); return; }
                else if (verb == "EPSV" || verb == "EPRT") writer.Write("502 no\r\n");
                else if (verb == "PASV")
                {
                    data = new TcpListener(IPAddress.Loopback, 0);
                    data.Start();
                    int port = ((IPEndPoint)data.LocalEndpoint).Port;
                    writer.Write("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")\r\n");
                }
                else if (verb == "NLST" || verb == "LIST")
                {
                    lock (commands) commands[commands.Count - 1] = verb + " " + path + "/" + arg;
                    string where = path + "/" + arg;
                    string listing = verb == "NLST"
                        ? (where.Contains("B:") ? "ALARM\r\nLOG\r\n" : "")
                        : where.Contains("20260601")
                            ? "06-01-26  10:15AM              1048576 0001.mp4\r\n06-01-26  10:16AM              1048576 0002.mp4\r\n06-01-26  10:16AM                  512 0002.idx\r\n"
                            : "06-01-26  10:15AM       <DIR>          20260601\r\n05-01-26  09:00AM       <DIR>          20260501\r\n";
                    writer.Write("150 opening\r\n");
                    using (var client = data.AcceptTcpClient())
                    {
                        var bytes = Encoding.ASCII.GetBytes(listing);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    data.Stop();
                    writer.Write("226 done\r\n");
                }
                else writer.Write("200 ok\r\n");
            }
        }

        private static void Serve(TcpListener listener, Action<StreamReader, StreamWriter> session)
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
                                    session(reader, writer);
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
