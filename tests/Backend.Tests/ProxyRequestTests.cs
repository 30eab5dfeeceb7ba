using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConfigStorage.RequestProcessors;
using Gardalor;
using Gardalor.ClientServer;
using Xunit;

namespace Backend.Tests
{
    // A proxy server passes a client's request on to the server it names (ProxyRedirectUrls) and hands that server's
    // answer back: the request the proxy answers is the ProxyServerStreamedRequest its parameters carry.
    public class ProxyRequestTests
    {
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        // The other server: keeps the requests it gets and answers each with the objects given (status 500 for an exception).
        private static HttpListener OtherServer(string url, List<ServerRequest> received, params object[] answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try
                    {
                        using (var body = new MemoryStream())
                        {
                            context.Request.InputStream.CopyTo(body);
                            received.Add((ServerRequest)BinarySerializer.DeserializeSafe(body.ToArray()));
                        }
                        if (answer.Length == 1 && answer[0] is Exception)
                            context.Response.StatusCode = 500;
                        foreach (var item in answer)
                            BinarySerializer.Serialize(context.Response.OutputStream, item);
                        context.Response.Close();
                    }
                    catch (IOException)
                    {
                        // The proxy closed a command's connection without reading an answer.
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static T Proxied<T>(T processor, ServerRequest request, string otherUrl) where T : ChannelHandle
        {
            request.IsProxy = true;
            request.ProxyRedirectUrls = new ServerUrls(otherUrl);
            processor.SetParameters(new RequestParameters(null, null, null, null, null, request.AuthInfo,
                new ProxyServerStreamedRequest(request.ServerUrls, request.ChannelId, request.AuthInfo, request)));
            return processor;
        }

        private static Guid Reversed(Guid id) => new Guid(id.ToByteArray().Reverse().ToArray());

        [Fact]
        public void ProxiedRequestsArePassedOnAndTheOtherServersAnswerHandedBack()
        {
            var otherUrl = $"http://127.0.0.1:{FreePort()}/";
            var received = new List<ServerRequest>();
            var other = OtherServer(otherUrl, received, "http://127.0.0.1:8080/", 42);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", "");
                // A command: passed on, no longer a proxy request, with its ids as the proxy names them there.
                var infoChannelId = Guid.NewGuid();
                var previousId = Guid.NewGuid();
                var subscribe = new SubscribeEventsRequest("http://127.0.0.1:1/", infoChannelId, null, null, previousId, auth);
                Assert.Empty(Proxied(new ProxyServerCommandProcessor(), subscribe, otherUrl).Process(subscribe));
                var passedOn = (SubscribeEventsRequest)received.Single();
                Assert.False(passedOn.IsProxy);
                Assert.Equal(otherUrl, passedOn.ServerUrl);
                Assert.Equal(Reversed(subscribe.Id), passedOn.Id);
                Assert.Equal(Reversed(infoChannelId), passedOn.InfoChannelId);
                Assert.Equal(Reversed(previousId), passedOn.PreviousRequestId);

                // A request for data: the other server's answer comes back as it wrote it.
                var ask = new GetStorageUrlRequest(new ServerUrls("http://127.0.0.1:1/"), auth);
                var answer = Proxied(new ProxyServerStreamedRequestProcessor(), ask, otherUrl).Process(ask);
                using (var bytes = new MemoryStream(answer.Cast<SerializedResponseData>().SelectMany(d => d.Bytes).ToArray()))
                {
                    Assert.Equal("http://127.0.0.1:8080/", BinarySerializer.DeserializeSafe(bytes));
                    Assert.Equal(42, BinarySerializer.DeserializeSafe(bytes));
                }
            }
            finally
            {
                other.Close();
            }
        }

        [Fact]
        public void TheOtherServersErrorIsThrownBackForACommand()
        {
            var otherUrl = $"http://127.0.0.1:{FreePort()}/";
            var other = OtherServer(otherUrl, new List<ServerRequest>(), new IncorrectLoginOrPasswordException("wrong password"));
            try
            {
                var subscribe = new SubscribeEventsRequest("http://127.0.0.1:1/", Guid.NewGuid(), null, null, Guid.Empty,
                    AuthInfo.CreateFromStrings("root", ""));
                var error = Assert.Throws<IncorrectLoginOrPasswordException>(
                    () => Proxied(new ProxyServerCommandProcessor(), subscribe, otherUrl).Process(subscribe));
                Assert.Equal("wrong password", error.Message);
            }
            finally
            {
                other.Close();
            }
        }
    }
}
