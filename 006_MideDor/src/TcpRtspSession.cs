/// <summary>
/// Drives an RTSP handshake with a camera over one TCP connection. IsReady opens the socket, then
/// each Build*Request method formats an RTSP message that SendRequest writes and ReceiveResponse
/// reads back for the matching Parse*Response method to check. All builders share State: they
/// post-increment State.CSeq so each message carries a new sequence number, and each SETUP builder
/// also advances State.InterleavedChannel by two. AuthType decides whether an Authorization header
/// is added, and ParseDescribeResponse changes it after a 401 challenge so that later builders sign
/// with Basic or Digest credentials. Stop calls the base Stop before closing the socket.
/// </summary>
public abstract class TcpRtspSession : RtspClient3
{
    /// <summary>
    /// The single socket used by SendRequest and ReceiveResponse; it is null before IsReady
    /// succeeds and after Stop or a failed connect, and both I/O methods check for null before
    /// touching it.
    /// </summary>
    protected System.Net.Sockets.TcpClient TcpConnection;
    public TcpRtspSession( string host,
         string streamPath,
         MideDor.DevCon.GallaDor.Basic.RTP.Core.NetworkStreamType streamType,
         string userName,
         int port,
         string password,
         bool useTcpTransport,
         bool allowRetry )
        : base( host, streamPath, streamType, userName, port, password, useTcpTransport, allowRetry )
    {
    }

    public override bool Stop()
    {
        // The base session is stopped first, while the socket is still open, and its result is
        // kept so it can be returned if closing succeeds.
        bool result = base.Stop();
        try
        {
            if ( TcpConnection != null )
            {
                // One-millisecond send and receive timeouts are set before Close so a pending read
                // or write on the socket gives up almost at once.
                TcpConnection.SendTimeout = 1;
                TcpConnection.ReceiveTimeout = 1;
                TcpConnection.Close();
                TcpConnection = null;
            }
        }
        catch ( System.Exception ex )
        {
            Logger.LogError2( ex, "" );
            return false;
        }
        // Reached only if closing did not throw, so the caller gets the base Stop result; an
        // exception while closing gives false instead.
        return result;
    }

    protected override bool IsReady()
    {
        try
        {
            // A connection left over from an earlier attempt is closed and dropped, so each call
            // to IsReady starts from a fresh socket.
            if ( TcpConnection != null )
            {
                TcpConnection.Close();
                TcpConnection = null;
            }

            // The transport and retry flags from the constructor are passed to SocketFactory,
            // which builds the client; Connect then blocks until it reaches Host:Port or throws.
            TcpConnection = SocketFactory.CreateClient( UseTcpTransport, AllowRetry );
            TcpConnection.Connect( Host, Port );

            return true;
        }
        catch ( System.Exception ex )
        {
            // A client that was created but failed to connect is closed here, so TcpConnection is
            // null again after any failure.
            if ( TcpConnection != null )
            {
                TcpConnection.Close();
                TcpConnection = null;
            }
            Logger.Log( string.Format( "Неудачное установление соединения с камерой.\n{0}", ex.ToString() ) );
            return false;
        }
    }

    protected override bool SendRequest( string request,
                                                  MideDor.DevCon.GallaDor.Basic.RTP.Core.RtspCommandType commandType )
    {
        try
        {
            // GetStream on a TcpClient that is not connected throws InvalidOperationException; the
            // catch below turns that into a false result instead of letting it escape.
            if ( TcpConnection != null && TcpConnection.GetStream() != null )
            {
                return RtspClient3.WriteRequest( TcpConnection.GetStream(), request, commandType );
            }
            return false;
        }
        catch ( System.Exception ex )
        {
            Logger.LogError2( ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения." );
            return false;
        }
    }

    protected override string ReceiveResponse( int timeout,
                                                     MideDor.DevCon.GallaDor.Basic.RTP.Core.RtspCommandType commandType )
    {
        try
        {
            if ( TcpConnection != null && TcpConnection.GetStream() != null )
            {
                // Reading is handed to RtspClient3.ReadResponse with HeaderTerminator and the
                // caller's timeout; a null result means there was no socket or the read threw.
                return RtspClient3.ReadResponse( TcpConnection.GetStream(), HeaderTerminator, timeout, commandType );
            }
            return null;
        }
        catch ( System.Exception ex )
        {
            Logger.LogError2( ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения." );
            return null;
        }
    }

	protected override string BuildOptionsRequest()
	{
		// Unlike the other builders, this one always sends a Basic Authorization header, the
		// Base64 of "user:password", whatever AuthType holds. It also sends the current SessionId.
		// CSeq++ inserts the current number and then advances it, so a CSeq of 1 goes out as
		// "CSeq: 1" and leaves 2 for the next request.
		string request = string.Format( "OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
								   State.CSeq++,
								   ClientInfo.UserAgent,
								   State.SessionId,
								   Base64Encoder.Encode( string.Format( "{0}:{1}", UserName, Password ) ) );

		return request;
	}

	protected override bool ParseOptionsResponse(string response)
	{
		// The token after "RTSP/1.0" up to the next space is taken as the status code, so
		// "RTSP/1.0 200 OK" gives "200".
		string statusCode = ResponseParser.GetFieldValue( response, "RTSP/1.0", new char[]
			{
				' '
			},  new char[]
			{
				' '
			} );
		// An empty token means failure. A non-numeric token makes Convert.ToInt32 throw, and this
		// method does not catch it.
		if ( statusCode == string.Empty || System.Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	protected override string BuildDescribeRequest()
	{
		string request = "";
		// The zero value of AuthType sends the request without an Authorization header; the other
		// three values each pick a credential scheme.
		if (this.AuthType == 0)
		{
			request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", new object[]
			{
				this.Host,
				this.StreamPath,
				this.State.CSeq++,
				ClientInfo.UserAgent
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				// The digest response without qop is computed from the stored challenge's realm
				// and nonce. The method name "DESCRIBE" is part of it, so each builder passes its
				// own method string.
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "DESCRIBE", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				// int.Parse throws if the stored NonceCount is not a plain decimal number.
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "DESCRIBE", this.State.Challenge.RequestUri, "");
			}
			// The computed header is stored in State.Authorization as well as being put into this
			// request.
			this.State.Authorization = authorization;
			request = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", new object[]
			{
				this.Host,
				this.StreamPath,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.Authorization
			});
		}
		return request;
	}

	protected override bool ParseDescribeResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' '
		},  new char[]
		{
			' '
		});
		// A 401 reply is treated as an authentication challenge and always returns false. If the
		// text contains "Basic", Basic auth is chosen, and that test comes first even when
		// "Digest" also appears.
		if (statusCode != "" && System.Convert.ToInt32(statusCode) == 401)
		{
			if (response.Contains("Basic"))
			{
				this.AuthType = MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic;
			}
			else if (response.Contains("Digest"))
			{
				this.AuthType = MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop;
				this.State.Challenge = new DigestChallenge11(response, "rtsp://" + this.Host + this.StreamPath);
			}
			return false;
		}
		// Any status other than 401 succeeds only if it is exactly 200. An empty status gives
		// false before any conversion is tried.
		return !(statusCode == string.Empty) && System.Convert.ToInt32(statusCode) == 200;
	}

	protected override string BuildSetupVideoRequest()
	{
		string request = "";
		// When VideoUrl is empty, ContentBase must be non-empty, because its last character is
		// read with Substring(Length - 1) to decide whether a slash is needed.
		string contentBase = this.State.ContentBase;
		if (this.AuthType == 0)
		{
			// Each post-increment of InterleavedChannel inserts the current value and then
			// advances it; C# evaluates the array elements left to right, so a channel of 0 yields
			// "interleaved=0-1" and leaves 2 for the next SETUP. This unauthenticated video SETUP
			// carries no Session header, unlike the audio and metadata ones.
			request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={3}-{4}\r\n\r\n", new object[]
			{
				(this.State.VideoUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.VideoControl : ("/" + this.State.VideoControl))) : this.State.VideoUrl,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "SETUP", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "SETUP", this.State.Challenge.RequestUri, "");
			}
			this.State.Authorization = authorization;
			// This login path uses VideoUrl if set, otherwise ContentBase plus a single slash plus
			// VideoControl.
			request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={5}-{6}\r\n\r\n", new object[]
			{
				(this.State.VideoUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.VideoControl : ("/" + this.State.VideoControl))) : this.State.VideoUrl,
				"",
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.Authorization,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		return request;
	}

	protected override bool ParseSetupVideoResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' '
		},  new char[]
		{
			' '
		});
		if (statusCode == string.Empty || System.Convert.ToInt32(statusCode) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildSetupAudioRequest()
	{
		string contentBase = this.State.ContentBase;
		string request = "";
		if (this.AuthType == 0)
		{
			// Audio SETUP sends the SessionId kept in State alongside the next free pair of
			// interleaved channels; after a video SETUP starting at 0 this is "interleaved=2-3".
			request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n\r\n", new object[]
			{
				(this.State.AudioUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.AudioControl : ("/" + this.State.AudioControl))) : this.State.AudioUrl,
				this.State.CSeq++,
				this.State.SessionId,
				ClientInfo.UserAgent,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "SETUP", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "SETUP", this.State.Challenge.RequestUri, "");
			}
			this.State.Authorization = authorization;
			// As with video, the login path uses AudioUrl if set, otherwise ContentBase plus a single slash plus AudioControl.
			request = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={6}-{7}\r\n\r\n", new object[]
			{
				(this.State.AudioUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.AudioControl : ("/" + this.State.AudioControl))) : this.State.AudioUrl,
				"",
				this.State.CSeq++,
				this.State.SessionId,
				ClientInfo.UserAgent,
				this.State.Authorization,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		return request;
	}

	protected override bool ParseSetupAudioResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' '
		},  new char[]
		{
			' '
		});
		if (statusCode == string.Empty || System.Convert.ToInt32(statusCode) != 200)
		{
			return false;
		}
		return true;
	}

	protected override string BuildSetupMetadataRequest()
	{
		string request = "";
		string contentBase = this.State.ContentBase;
		if (this.AuthType == 0)
		{
			// The metadata stream URL is resolved the same way as audio and video: MetadataUrl if
			// set, otherwise ContentBase joined to MetadataControl with exactly one slash between
			// them.
			request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={4}-{5}\r\n\r\n", new object[]
			{
				(this.State.MetadataUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.MetadataControl : ("/" + this.State.MetadataControl))) : this.State.MetadataUrl,
				this.State.CSeq++,
				this.State.SessionId,
				ClientInfo.UserAgent,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "SETUP", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "SETUP", this.State.Challenge.RequestUri, "");
			}
			this.State.Authorization = authorization;
			// The placeholders are not in array order: Transport uses items 5 and 6, the two
			// interleaved channel numbers, while Session, Authorization and User-Agent use items 2
			// to 4. The channel numbers are still taken last, after CSeq.
			request = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={5}-{6}\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n", new object[]
			{
				(this.State.MetadataUrl == "") ? (contentBase + ((contentBase.Substring(contentBase.Length - 1) == "/") ? this.State.MetadataControl : ("/" + this.State.MetadataControl))) : this.State.MetadataUrl,
				this.State.CSeq++,
				this.State.SessionId,
				this.State.Authorization,
				ClientInfo.UserAgent,
				this.State.InterleavedChannel++,
				this.State.InterleavedChannel++
			});
		}
		return request;
	}

	protected override bool ParseSetupMetadataResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' ' },  new char[]
		{
			' '
		} );
		if ( statusCode == string.Empty || System.Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	protected override string BuildPlayRequest()
	{
		string request = "";
		if (this.AuthType == 0)
		{
			// PLAY targets ContentBase, the aggregate URL, instead of a per-stream URL. This
			// unauthenticated form asks for "Range: npt=0.000-", an open-ended range starting at
			// zero; the authenticated form below sends no Range header.
			request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n", new object[]
			{
				this.State.ContentBase,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.SessionId
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "PLAY", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "PLAY", this.State.Challenge.RequestUri, "");
			}
			this.State.Authorization = authorization;
			// The header built above is inserted again here from State.Authorization, together
			// with the SessionId.
			request = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", new object[]
			{
				this.State.ContentBase,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.Authorization,
				this.State.SessionId
			});
		}
		return request;
	}

	protected override bool ParsePlayResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' ' },  new char[]
		{
			' '
		} );
		if ( statusCode == string.Empty || System.Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}

	protected override string BuildTeardownRequest()
	{
		string request = "";
		if (this.AuthType == 0)
		{
			// TEARDOWN is addressed to ContentBase with the current SessionId. Like every builder,
			// it uses up one CSeq value.
			request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", new object[]
			{
				this.State.ContentBase,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.SessionId
			});
		}
		else
		{
			string authorization = "";
			if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.Basic)
			{
				authorization = "Basic " + BasicAuthEncoder.EncodeBasic(this.UserName, this.Password);
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestNoneQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigest(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, "TEARDOWN", this.State.Challenge.RequestUri, "");
			}
			else if (this.AuthType == MideDor.DevCon.GallaDor.Basic.RTP.Core.AuthenticationType.DigestAuthQop)
			{
				authorization = "Digest " + BasicAuthEncoder.EncodeDigestWithQop(this.UserName, this.Password, this.State.Challenge.Realm, this.State.Challenge.Nonce, int.Parse(this.State.Challenge.NonceCount), this.State.Challenge.ClientNonce, this.State.Challenge.Qop, "TEARDOWN", this.State.Challenge.RequestUri, "");
			}
			this.State.Authorization = authorization;
			request = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", new object[]
			{
				this.State.ContentBase,
				this.State.CSeq++,
				ClientInfo.UserAgent,
				this.State.Authorization,
				this.State.SessionId
			});
		}
		return request;
	}

	protected override bool ParseTeardownResponse(string response)
	{
		string statusCode = ResponseParser.GetFieldValue(response, "RTSP/1.0", new char[]
		{
			' ' },  new char[]
		{
			' '
		} );
		// As with the other replies, only status 200 counts as success; an empty status gives
		// false, and a non-numeric one throws from Convert.ToInt32.
		if ( statusCode == string.Empty || System.Convert.ToInt32( statusCode ) != 200 )
		{
			return false;
		}
		return true;
	}
}
