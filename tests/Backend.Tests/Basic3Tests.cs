using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.Exceptions;
using Xunit;

namespace Backend.Tests
{
    public class Basic3Tests
    {
        // A device's CGI page on loopback: answers with the given body once the Basic login matches.
        private static HttpListener Device(string password, string body, out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/cgi-bin/param.cgi";
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        if (identity.Name == "admin" && identity.Password == password)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(body);
                            context.Response.ContentType = "text/plain";
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"cam\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void CgiKeyValuesAreReadAfterTheDevicesBasicChallenge()
        {
            string url;
            using (Device("secret", "Brightness=50\r\nTitle=a=b\r\nno pair here\r\n", out url))
            {
                var values = CgiHttpClient.GetKeyValues(new NetworkCredential("admin", "secret"), url);

                Assert.Equal(2, values.Count);
                Assert.Equal("50", values["Brightness"]);
                // The split is on the last '='.
                Assert.Equal("b", values["Title=a"]);
            }
        }

        [Fact]
        public void CgiRequestWithAWrongPasswordThrowsUnauthorized()
        {
            string url;
            using (Device("secret", "Brightness=50", out url))
            {
                Assert.Throws<UnauthorizedException>(() => CgiHttpClient.GetKeyValues(new NetworkCredential("admin", "wrong"), url));
            }
        }

        [Fact]
        public void PortIsTakenFromTheAddressOrTheDefault()
        {
            // Addresses as the device settings hold them: host, optional port, path.
#pragma warning disable 618
            Assert.Equal(8080, AddressParser.ParsePort("127.0.0.1:8080/axis-cgi"));
            Assert.Equal(80, AddressParser.ParsePort("127.0.0.1"));
#pragma warning restore 618
        }
    }
}
