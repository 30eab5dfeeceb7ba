/*
 * Runs an RTSP session whose requests, responses and media streams all use one TCP connection
 * obtained from the injected factory. EnsureConnected replaces any existing connection with a new
 * one. SendCommand and ReceiveResponse then hand that connection's stream to WriteRequest and
 * ReadResponse, turning errors into false or null. Responses are judged by their RTSP status code,
 * and a 401 to DESCRIBE records which authentication scheme the server asked for. Close2 runs the
 * inherited shutdown before closing the connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Gardalor.IpDevices.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

namespace Gardalor.IpDevices.Basic.EncodingFormats
{
    public class TcpRtspClient : RtspClientBase
	{
		/// <summary>
		/// Null before EnsureConnected succeeds and after Close2, so the stream properties throw
		/// NullReferenceException in those states.
		/// </summary>
		protected Gardalor.ITcpClient TcpConnection;

        protected readonly Gardalor.ITcpClientFactory ClientFactory;
	    public TcpRtspClient(RtspStreamOptions options, Gardalor.ITcpClientFactory clientFactory)
            : base(options)
	    {
	        ClientFactory = clientFactory;
	    }
		/// <summary>
		/// Audio, video and metadata all read from the same connection's stream.
		/// </summary>
		public override System.IO.Stream AudioStream
		{
			get { return TcpConnection.GetStream(); }
		}
		public override System.IO.Stream VideoStream
		{
			get { return TcpConnection.GetStream(); }
		}
		public override System.IO.Stream MetadataStream
		{
			get { return AudioStream; }
		}
		protected override string Target
		{
			// With Host "cam", Port 554 and Path "/live" this gives "cam:554/live"; Path is
			// appended directly, so it must bring its own leading slash.
			get { return string.Format("{0}:{1}{2}", Host, Port, Path); }
		}
		protected override string StreamTypeName
		{
			get { return "TCP"; }
		}

	    public override bool Close2()
	    {
	        // The base shutdown runs first. Its result is returned only if closing the TCP
	        // connection does not throw; an exception here returns false and leaves TcpConnection
	        // set.
	        var isSuccessfull = base.Close2();
	        try
	        {
	            if (TcpConnection != null) {
	                TcpConnection.SendTimeout = 1;
	                TcpConnection.ReceiveTimeout = 1;
	                TcpConnection.Close();
	                TcpConnection = null;
	            }
	        }
	        catch (Exception ex)
	        {
	            Logger.WriteExceptionInfo(ex, "");
	            return false;
	        }
	        return isSuccessfull;
	    }

	    protected static bool IsOkResponse(string byHa)
	    {
	        // The token GetValue returns for "RTSP/1.0" is taken as the status code. An empty
	        // token fails, only exactly 200 passes, and a non-numeric token makes Convert.ToInt32
	        // throw.
	        var res = SdpAttributeParser.GetValue(byHa, "RTSP/1.0", new char[]{' '}, new char[]{' '});
	        return res != string.Empty && Convert.ToInt32(res) == 200;
	    }

	    protected override bool EnsureConnected()
		{
            try
            {
                // An earlier connection is closed first, so each call ends with either a fresh
                // connection or none.
                if (TcpConnection != null)
                {
                    TcpConnection.Close();
                    TcpConnection = null;
                }
                TcpConnection = ClientFactory.CreateTcpClient(IsNarrowBandwidth, IsIpv6Enabled);
                // Push channels use the connection id text as the host to connect to, not Host.
                var hostToConnect = Settings.IsPushChannel ? Settings.ConnectionId.ToString() : Host;
                TcpConnection.Connect(hostToConnect,  Port);
                return true;
            }
            catch (Exception e)
            {
                // A client created before the failure is closed and cleared, and the failure is
                // logged and reported as false instead of thrown.
                if (TcpConnection != null)
                {
                    TcpConnection.Close();
                    TcpConnection = null;
                }
                Logger.Warning(string.Format("Неудачное установление соединения с камерой.\n{0}", e));
                return false;
            }
		}
		protected override bool SendCommand(string request, RtspCommandType commandType)
		{
            try
            {
                // A missing connection and a write exception both give false.
                if (TcpConnection?.GetStream()  != null) return WriteRequest(TcpConnection.GetStream(), request, commandType);
                return false;
            }
            catch (Exception e)
            {
                Logger.WriteExceptionInfo(e, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
                return false;
            }
		}
		protected override string ReceiveResponse(int len, RtspCommandType commandType)
		{
            try
            {
                // A missing connection and a read exception both give null.
                if (TcpConnection?.GetStream() != null) return ReadResponse(TcpConnection.GetStream(), HeaderTerminator, len, commandType, false);
                return null;
            }
            catch (Exception e)
            {
                Logger.WriteExceptionInfo(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
                return null;
            }
		}

        protected override bool ValidateDescribeResponse(string h)
        {
            var statusCodeStr = SdpAttributeParser.GetValue(h, "RTSP/1.0", new []{' '}, new []{' '});
            // A 401 after an auth type was already chosen means the credentials were refused, so
            // it throws. The first 401 picks the scheme from the challenge text, checking "Basic"
            // before "Digest", and returns false.
            if (statusCodeStr != "" && Convert.ToInt32(statusCodeStr) == 401)
            {
                if (AuthType != AuthenticationType.None)  throw new UnauthorizedException();
                if (h.Contains("Basic")) AuthType = AuthenticationType.Basic;
                else if(h.Contains("Digest"))
                {
                    AuthType = h.Contains("qop") ? AuthenticationType.DigestQopAuth : AuthenticationType.Digest;
                    StreamDescriptor.Authenticator = new DigestAuthenticator(h, "rtsp://"+Host+":"+Port+Path, "rtsp://"+Host+":"+Port+Path);
                }
                return false;
            }
            // No status, or any status other than 200, fails.
            if (statusCodeStr == string.Empty || Convert.ToInt32(statusCodeStr) != 200) return false;
            else return true;
        }
	    protected override bool ValidateSetupAudioResponse(string byHa)
	    {
	        return IsOkResponse(byHa);
	    }

	    protected override bool ValidateMetadataResponse(string byHa)
	    {
	        return IsOkResponse(byHa);
	    }

	    protected override bool ValidatePlayResponse(string byHa)
	    {
	        return IsOkResponse(byHa);
	    }

	    protected override bool ValidateTeardownResponse(string byHa)
	    {
	        return IsOkResponse(byHa);
	    }
	}
}
