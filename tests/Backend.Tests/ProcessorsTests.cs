using System;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    // The RTSP/HTTP request's credentials as the server reads them from its Authorization header.
    public class ProcessorsTests
    {
        [Fact]
        public void ParseAuthorization_ReadsBasicCredentials_NullWithoutThem()
        {
            var header = Convert.ToBase64String(Encoding.UTF8.GetBytes("operator:5f4dcc3b:x"));
            var request = "DESCRIBE rtsp://127.0.0.1/live RTSP/1.0\r\nCSeq: 2\r\nAuthorization: Basic " + header + "\r\n\r\n";

            var authInfo = AuthorizationParser.ParseAuthorization(request);

            Assert.Equal("operator", authInfo.UserName);
            Assert.Equal("5f4dcc3b:x", authInfo.Password);
            Assert.Null(AuthorizationParser.ParseAuthorization("OPTIONS * RTSP/1.0\r\nCSeq: 1\r\n\r\n"));
        }
    }
}
