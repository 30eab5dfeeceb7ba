/*
 * Builds the text of each RTSP request and checks each reply's status code, over one TcpClient
 * held in Connection. Connect opens that socket through SocketFactory, and SendCommand and
 * ReceiveResponse pass text through the base class's static WriteCommand and ReadResponse on its
 * stream. The Build and Validate pairs cover OPTIONS, DESCRIBE, SETUP for video, audio and
 * metadata, PLAY and TEARDOWN. Every builder reads and then increments the shared
 * SessionInfo.CSeq, so the order in which they are called sets the sequence numbers.
 * ValidateDescribeResponse can change Authentication after a 401 reply, and that changes the
 * Authorization header every later builder writes.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;

namespace MideDor.MimeNo.KD.Basic.RTP.Core
{
    public abstract class RtspConnectionBase : RtspClientBase
    {
        /// <summary>
        /// Null before the first successful Connect, after any failed Connect and after Stop;
        /// SendCommand and ReceiveResponse check for null and report failure rather than throwing.
        /// </summary>
        protected TcpClient Connection;

        /// <summary>
        /// Every argument goes straight to the base constructor; this class adds no state of its
        /// own here.
        /// </summary>
        public RtspConnectionBase(string hostname, string url, RtspStreamType streamtype, string userName,
            int channel, string password, bool trafficStat, bool useSsl)
            : base(hostname, url, streamtype, userName, channel, password, trafficStat, useSsl)
        {
        }

        /// <summary>
        /// The base Stop runs first and its result is kept, so whatever the base does while
        /// stopping still has the socket open; the socket is closed only afterwards.
        /// </summary>
        public override bool Stop()
        {
            bool result = base.Stop();
            try
            {
                if (Connection != null)
                {
                    // Both timeouts are cut to one millisecond just before Close; if any of these
                    // steps throws, the catch below returns false even when the base Stop
                    // succeeded.
                    Connection.SendTimeout = 1;
                    Connection.ReceiveTimeout = 1;
                    Connection.Close();
                    // Clearing the field makes later SendCommand or ReceiveResponse calls return
                    // false or null at once instead of touching a disposed client.
                    Connection = null;
                }
            }
            catch (Exception ex)
            {
                // The log context is the three values joined by colons and ended with a period,
                // for example "True:False:cam.".
                Logger.LogError2(ex, string.Concat(new object[] { EnableKeepAlive, ":", UseTcpTransport, ":", Host, "." }));
                return false;
            }
            return result;
        }

        /// <summary>
        /// Returns true only once the TCP connect has completed; on any exception it logs the full
        /// exception text and returns false instead of rethrowing.
        /// </summary>
        protected override bool Connect()
        {
            try
            {
                // A client left from an earlier call is closed first, so calling Connect again
                // replaces the socket instead of leaving the old one open.
                if (Connection != null)
                {
                    Connection.Close();
                    Connection = null;
                }
                // Keep-alive and transport choices reach the socket only through SocketFactory;
                // this class sets no socket options itself.
                Connection = SocketFactory.CreateClient(EnableKeepAlive, UseTcpTransport);
                // The connect call blocks until it connects or throws; a refused or unreachable
                // host lands in the catch below.
                Connection.Connect(Host, Port);
                return true;
            }
            catch (Exception ex)
            {
                // The half-built client is closed and cleared, so Connection is null whenever
                // Connect returns false.
                if (Connection != null)
                {
                    Connection.Close();
                    Connection = null;
                }
                Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Writes the command through the base class's static WriteCommand on the connection's
        /// network stream. With no connection it returns false, and an exception from GetStream or
        /// from the write is logged and also returns false.
        /// </summary>
        protected override bool SendCommand(string strCommand, RtspCommandType command)
        {
            try
            {
                if (Connection != null && Connection.GetStream() != null)
                {
                    return RtspClientBase.WriteCommand(Connection.GetStream(), strCommand, command);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
                return false;
            }
        }

        /// <summary>
        /// Reads one reply through the base class's static ReadResponse, passing HeaderTerminator
        /// and dataSize on. A null result means either that there is no connection or that the read
        /// threw, and the caller cannot tell which.
        /// </summary>
        protected override string ReceiveResponse(int dataSize, RtspCommandType command)
        {
            try
            {
                if (Connection != null && Connection.GetStream() != null)
                {
                    return RtspClientBase.ReadResponse(Connection.GetStream(), HeaderTerminator, dataSize, command);
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
                return null;
            }
        }

        /// <summary>
        /// Chooses one of three header sets. Basic builds fresh credentials from Username and
        /// Password. Any other type except None reuses the Authorization value that DESCRIBE
        /// stored. Otherwise no Authorization line is sent. The Session line is always present;
        /// string.Format writes a null SessionId as an empty value.
        /// </summary>
        protected override string BuildOptionsRequest()
        {
            string strDescribeCommand;
            if (Authentication == AuthenticationType.Basic)
            {
                // CSeq++ puts the current value in the header and then advances it: with
                // SessionInfo.CSeq at 3 the request carries "CSeq: 3" and the counter becomes 4.
                strDescribeCommand = string.Format(
                    "OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n", SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId, Base64Encoder.Encode(string.Format("{0}:{1}", Username, Password)));
            }
            else if (Authentication != AuthenticationType.None && !string.IsNullOrEmpty(SessionInfo.Authorization))
            {
                // A Digest type with nothing stored yet falls through to the plain variant below,
                // so an OPTIONS sent before an authorized DESCRIBE has no Authorization line.
                strDescribeCommand = string.Format(
                    "OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n", SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId, SessionInfo.Authorization);
            }
            else
            {
                strDescribeCommand = string.Format(
                    "OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n", SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId);
            }
            return strDescribeCommand;
        }

        /// <summary>
        /// The token found after "RTSP/1.0" between spaces is used as the status code, and only 200
        /// passes; 401 or 404 return false. A token that is not a number makes Convert.ToInt32
        /// throw out of this method.
        /// </summary>
        protected override bool ValidateOptionsResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildDescribeRequest()
        {
            string strDescribeCommand = "";
            // Если при подключении используется без авторизации.
            if (Authentication == AuthenticationType.None)
            {
                strDescribeCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n", Host, Path, SessionInfo.CSeq++, ClientInfo.UserAgent);
            }
            else
            {
                // If Authentication matches none of the three branches below, this stays empty and
                // the request goes out with an empty Authorization value.
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    // Digest without qop is computed over the method name DESCRIBE and the URI
                    // taken from the parsed challenge.
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    // int.Parse throws if DigestFieldFive is not a decimal integer, and this
                    // builder has no catch of its own.
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // The header is stored so that OPTIONS can send the same Authorization value
                // after DESCRIBE; SETUP, PLAY and TEARDOWN compute their own.
                SessionInfo.Authorization = strAuthorization;
                strDescribeCommand = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, Path, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.Authorization);
            }
            return strDescribeCommand;
        }

        /// <summary>
        /// A 401 reply never passes. It only picks the scheme for the next attempt, so the caller
        /// can rebuild DESCRIBE with credentials. The checks are plain substring tests on the whole
        /// reply, and Digest wins over Basic when both words appear. A 401 that names neither
        /// scheme leaves Authentication unchanged.
        /// </summary>
        protected override bool ValidateDescribeResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode != "" && Convert.ToInt32(strCode) == 401)
            {
                if (response.Contains("Digest") && !response.Contains("qop"))
                {
                    Authentication = AuthenticationType.DigestNoneQop;
                    SessionInfo.Challenge = new DigestChallenge9(response, "rtsp://" + Host + Path);
                }
                else if (response.Contains("Digest") && response.Contains("qop"))
                {
                    // The qop block is the text the parser returns between a double quote and a
                    // comma after "qop=".
                    string strQopBlock = TextParser.GetFieldValue(response, "qop=", new char[] { '"' }, new char[] { ',' });
                    if (strQopBlock.Contains("auth-int"))
                    {
                        // Throwing here makes the exception leave this method instead of a false
                        // result, so the caller's handler, not the retry path, sees an auth-int
                        // challenge.
                        throw new Exception("На камере используется Digest-аутентификация с полем qop со значением auth-int.");
                    }
                    Authentication = AuthenticationType.DigestAuthQop;
                    SessionInfo.Challenge = new DigestChallenge9(response, "rtsp://" + Host + Path);
                }
                else if (response.Contains("Basic"))
                {
                    // Basic needs no parsed challenge, so SessionInfo.Challenge is left as it was.
                    Authentication = AuthenticationType.Basic;
                }
                return false;
            }

            // Any status other than 401 and 200, for example 404, fails here without changing
            // Authentication.
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        protected override string BuildSetupVideoRequest()
        {
            string strSetupCommand = "";
            string strMediaStreamName = SessionInfo.ContentBase;
            // Если при подключении не требуется авторизация.
            if (Authentication == AuthenticationType.None)
            {
                // This variant asks for interleaved channels 0-1 and sends no Session header. The
                // last-character check calls Substring on ContentBase and throws if ContentBase is
                // empty.
                strSetupCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", SessionInfo.VideoControlUrl == "" ? strMediaStreamName + (strMediaStreamName.Substring(strMediaStreamName.Length - 1) == "/" ? SessionInfo.VideoTrack : "/" + SessionInfo.VideoTrack) : SessionInfo.VideoControlUrl, SessionInfo.CSeq++, ClientInfo.UserAgent);
            }
            else
            {
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "SETUP", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // This variant builds its URI by putting VideoTrack straight after ContentBase,
                // and its Transport line names no interleaved channels.
                strSetupCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", SessionInfo.ContentBase, SessionInfo.VideoTrack, SessionInfo.CSeq++, ClientInfo.UserAgent, strAuthorization);
            }
            return strSetupCommand;
        }

        /// <summary>
        /// Only status 200 counts as a successful video SETUP; a non-numeric status token throws
        /// from Convert.ToInt32.
        /// </summary>
        protected override bool ValidateSetupVideoResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the second SETUP. It carries SessionInfo.SessionId in a Session header, so it
        /// joins the existing session instead of opening a new one.
        /// </summary>
        protected override string BuildSetupAudioRequest()
        {
            // Если путь содержит символ ?, отсекаем часть после него.
            int nIndex = Path.IndexOf("?");
            string strMediaStreamName = string.Empty;
            if (nIndex == -1)
            {
                strMediaStreamName = Path;
            }
            else
            {
                // IndexOf finds the first '?', so Path "/live?ch=1" gives "/live".
                strMediaStreamName = Path.Substring(0, nIndex);
            }

            string strSetupCommand = "";
            string strMediaStreamURL = SessionInfo.ContentBase;
            // Если при подключении не требуется авторизация.
            if (Authentication == AuthenticationType.None)
            {
                // Audio uses interleaved channels 2-3, next to video's 0-1. The URI falls back to
                // ContentBase plus AudioTrack with one slash when AudioControlUrl is empty.
                strSetupCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=2-3\r\n\r\n", SessionInfo.AudioControlUrl == "" ? strMediaStreamURL + (strMediaStreamURL.Substring(strMediaStreamURL.Length - 1) == "/" ? SessionInfo.AudioTrack : "/" + SessionInfo.AudioTrack) : SessionInfo.AudioControlUrl, SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent);
            }
            else
            {
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "SETUP", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // As in the video builder, this variant puts AudioTrack straight after ContentBase
                // and lists no interleaved channels.
                strSetupCommand = string.Format("SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", SessionInfo.ContentBase, SessionInfo.AudioTrack, SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent, strAuthorization);
            }
            return strSetupCommand;
        }

        /// <summary>
        /// Same 200-only test as the other validators; a 401 here does not change Authentication.
        /// </summary>
        protected override bool ValidateSetupAudioResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests the metadata track on interleaved channels 4-5. Both branches here use the same
        /// URI rule: MetadataControlUrl if it is set, otherwise ContentBase and MetadataTrack
        /// joined with one slash.
        /// </summary>
        protected override string BuildSetupMetadataRequest()
        {
            string strSetupCommand = "";
            string strMediaStreamURL = SessionInfo.ContentBase;
            // Если при подключении не требуется авторизация.
            if (Authentication == AuthenticationType.None)
            {
                strSetupCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\n\r\n", SessionInfo.MetadataControlUrl == "" ? strMediaStreamURL + (strMediaStreamURL.Substring(strMediaStreamURL.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack) : SessionInfo.MetadataControlUrl, SessionInfo.CSeq++, SessionInfo.SessionId, ClientInfo.UserAgent);
            }
            else
            {
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "SETUP", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // The header order differs from the unauthenticated variant; RTSP headers are not
                // ordered, so only the added Authorization line changes the meaning.
                strSetupCommand = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=4-5\r\nSession: {2}\r\nAuthorization: {3}\r\nUser-Agent: {4}\r\n\r\n", SessionInfo.MetadataControlUrl == "" ? strMediaStreamURL + (strMediaStreamURL.Substring(strMediaStreamURL.Length - 1) == "/" ? SessionInfo.MetadataTrack : "/" + SessionInfo.MetadataTrack) : SessionInfo.MetadataControlUrl, SessionInfo.CSeq++, SessionInfo.SessionId, strAuthorization, ClientInfo.UserAgent);
            }
            return strSetupCommand;
        }

        /// <summary>
        /// A metadata SETUP passes only on 200; any other code returns false.
        /// </summary>
        protected override bool ValidateSetupMetadataResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// PLAY targets ContentBase, the whole presentation, and carries the session from the SETUP
        /// replies.
        /// </summary>
        protected override string BuildPlayRequest()
        {
            string strPlayCommand = "";
            // Если при подключении не требуется авторизация.
            if (Authentication == AuthenticationType.None)
            {
                // "Range: npt=0.000-" asks to play from time zero with no end time; the
                // authenticated variant below sends no Range line.
                strPlayCommand = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n", SessionInfo.ContentBase, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId);
            }
            else
            {
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "PLAY", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                strPlayCommand = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionInfo.ContentBase, SessionInfo.CSeq++, ClientInfo.UserAgent, strAuthorization, SessionInfo.SessionId);
            }
            return strPlayCommand;
        }

        /// <summary>
        /// Only 200 passes. Because the status token comes from the first "RTSP/1.0" in the reply
        /// text, it is read before any following headers.
        /// </summary>
        protected override bool ValidatePlayResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TEARDOWN is addressed to ContentBase with the current SessionId, and like every builder
        /// it uses up one CSeq value.
        /// </summary>
        protected override string BuildTeardownRequest()
        {
            string strTeardownCommand = "";
            // Если при подключении не требуется авторизация.
            if (Authentication == AuthenticationType.None)
            {
                strTeardownCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n", SessionInfo.ContentBase, SessionInfo.CSeq++, ClientInfo.UserAgent, SessionInfo.SessionId);
            }
            else
            {
                string strAuthorization = "";
                // Если при подключении используется авторизация типа Basic Authentication.
                if (Authentication == AuthenticationType.Basic)
                {
                    strAuthorization = "Basic " + BasicAuthEncoder.EncodeBasic(Username, Password);
                }
                // Если при подключении используется авторизация типа Digest Authentication без qop.
                else if (Authentication == AuthenticationType.DigestNoneQop)
                {
                    // Digest without qop is computed with the method name TEARDOWN, in the same
                    // way the other builders use their own method names.
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigest(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, "TEARDOWN", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                // Если при подключении используется авторизация типа Digest Authentication с qop.
                else if (Authentication == AuthenticationType.DigestAuthQop)
                {
                    strAuthorization = "Digest " + BasicAuthEncoder.EncodeDigestQop(Username, Password, SessionInfo.Challenge.Realm, SessionInfo.Challenge.Nonce, int.Parse(SessionInfo.Challenge.DigestFieldFive), SessionInfo.Challenge.DigestFieldFour, SessionInfo.Challenge.Qop, "DESCRIBE", SessionInfo.Challenge.DigestMethodOrUri, "");
                }
                strTeardownCommand = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionInfo.ContentBase, SessionInfo.CSeq++, ClientInfo.UserAgent, strAuthorization, SessionInfo.SessionId);
            }
            return strTeardownCommand;
        }

        /// <summary>
        /// The teardown reply passes only on status 200; an empty status token returns false before
        /// any conversion is attempted.
        /// </summary>
        protected override bool ValidateTeardownResponse(string response)
        {
            string strCode = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
            if (strCode == string.Empty || Convert.ToInt32(strCode) != 200)
            {
                return false;
            }
            return true;
        }
    }
}
