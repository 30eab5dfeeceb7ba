/*
 * Reads framed packets from a stream and hands their payloads to subscribers, sets a camera's
 * alarm output through HTTP form posts, and turns UDP alarm messages into a timed digital-output
 * pulse. FrameReader collects bytes in the base-class buffer and parses a fixed-size header. It
 * reads until the whole packet is buffered, copies out the payload and passes it to the listeners
 * whose origin id matches the header flags. It then moves any leftover bytes to the start of the
 * buffer. UdpAlarmListener takes the alarm source id from each datagram and drives the matching
 * output on and then off.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Data;
using System.Text;

using Gardalor.RealTimeFrameProviding;

public class FrameReader: StreamReaderBase
{
	private List<FrameInformation> _lstLstn;
	public FrameReader(Stream st, List<FrameInformation> lstn) : base(st)
	{
		_lstLstn = lstn;
        mFindPackageHeaderLength = IdentifierCode2.MAX_PACKAGE_HEADER_LENGTH;
    }

	public void ReadFrames(CancellationToken ct)
	{
		int nReadSize = 0;
		// Each pass asks for at most one header length. The loop ends when Read returns zero, and
		// cancellation is checked only after a Read has returned.
		while ( (nReadSize = mStream.Read(mBuf, mWritePos, IdentifierCode2.MAX_PACKAGE_HEADER_LENGTH) ) > 0 &&  !ct.IsCancellationRequested )
		{
            mWritePos += nReadSize;

			mReadSize = mWritePos - mReadPos;

			if( nReadSize <= 0 ) {
				throw new Exception("Error reading from socket 1");
			}
			// With fewer buffered bytes than a header, nothing is parsed and the loop reads again.
			if (mReadSize >= mFindPackageHeaderLength)
			{
                IdentifierCode2 idc = new IdentifierCode2(mBuf, mReadPos, IdentifierCode2.MAX_PACKAGE_HEADER_LENGTH);

				if ( idc.Word0 == IdentifierCode2.IndexMask ) {
					// PayloadEnd is the packet's full length counted from mReadPos. It must fit in
					// the buffer, and Length24 can never exceed it.
					if ( idc.PayloadEnd < 0 || idc.PayloadEnd > mBuf.Length - mReadPos ||
						idc.Length24 < 0 || idc.Length24 > idc.PayloadEnd ) {
						throw new Exception("Invalid GARVOLIX package length.");
					}
					while( mReadSize < idc.PayloadEnd ) {
						// Only the missing bytes are requested, so the read stops at the packet's
						// end.
						nReadSize = mStream.Read(mBuf, mWritePos, (idc.PayloadEnd - mReadSize));
						mWritePos += nReadSize;
						mReadSize = mWritePos - mReadPos;

						if( nReadSize <= 0 ) {
							throw new Exception("Error reading from socket 2");
						}
					}
                
					mReadPos += idc.PayloadEnd;
					mReadSize = mWritePos - mReadPos;

					// The payload is the last Length24 bytes of the packet. For example, a packet
					// at offset 0 with PayloadEnd 100 and Length24 80 yields bytes 20 to 99.
					byte[] target = new byte[idc.Length24];
					Buffer.BlockCopy(mBuf, mReadPos - idc.Length24, target, 0, idc.Length24);
									
					//subscriber
					foreach (var d in _lstLstn)
					{
						// Every listener with a matching origin id gets the same array, and with
						// no match the packet is dropped.
						if (d.mOriginId == idc.Flags)
						{
							d.DecodedCallbackMethod(target, idc.Kind);
						}
					} // end foreach
				}
                else
                {
                    string posInfo = null;
                    // The header bytes are written as decimal values into the exception message.
                    for (int i = 0; i < IdentifierCode2.MAX_PACKAGE_HEADER_LENGTH; ++i)
                    {
                        posInfo += mBuf[mReadPos + i].ToString() + " ";
                    }
                    throw (new Exception("Invalid Identifier GARVOLIX package." + "The data begin on " + posInfo + "  ."));
                }
                // mBuf処理終わり

				if (mReadSize != 0)
				{
					// Unconsumed bytes move to index 0, so the next Read appends after them at
					// mWritePos.
					Buffer.BlockCopy(mBuf, mReadPos, mBuf, 0, mReadSize);
				}
				mReadPos = 0;
				mWritePos = mReadSize;

			} // end if

		} // end while
	}
}

/// <summary>
/// IPカメラのアラーム入出力制御。
/// </summary>
public class AlarmIoController : AlarmControllerBase
{
    /// <summary>
    /// 新しいインスタンスを初期化する
    /// </summary>
    /// <param name="conParams">接続情報</param>
    public AlarmIoController(ConnectionParameters conParams)
        : base(conParams)
	{
	}

    /// <summary>
    /// DIで接続を初期化する
    /// </summary>
	public override void ApplyDefaultAlarmConfig()
    {
        // Posts a fixed parameter set for output id 1 and then marks impulse mode as unsupported.
        CameraHttpClient3.MakeHttpRequest(
                new HttpConnectorFactory(),
                String.Format("http://{0}{1}",
                     mConnectionParameters.IPAddress, "/goform/WEB_setAlarmIOParam?lg=1"),
                string.Format("AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=1&AlarmOutName=&AlarmOutValidSignal=1&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++"), Encoding.ASCII);
        OutputCapabilities.ImpulseModeSupports = false;
    }

    /// <summary>
    /// DI入力を行う
    /// </summary>
    /// <param name="outIndex">DI入力の出力先</param>
    public override void SetAlarmOutput(int outIndex, int state)
    {
        // Only index 0 sends a request, and any other index does nothing.
        if(outIndex == 0)
        {
            CameraHttpClient3.MakeHttpRequest(
                new HttpConnectorFactory(),
                String.Format("http://{0}{1}",
                    mConnectionParameters.IPAddress, "/goform/WEB_setAlarmIOParam?lg=1"),
                string.Format("AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=" + getIndex(outIndex) + "&AlarmOutName=&AlarmOutValidSignal=" + getval(state) + "&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++"), Encoding.ASCII);
        }
    }

    /// <summary>
    /// Converts the 0-based index to the 1-based id in the form, so 0 becomes 1.
    /// </summary>
    private int getIndex(int i)
    {
        return i + 1;
	}

    /// <summary>
    /// State 1 maps to signal "2" and any other state maps to "1".
    /// </summary>
    private string getval(int i)
    {
        if(i == 1)
        {
            return "2";
        } else
        {
            return "1";
        }
    }

}

public class UdpAlarmListener : ListenerImpl
{
    protected System.Net.Sockets.UdpClient udpClient;
    protected Int32 listenPort;
    protected String localAddress;

    protected System.Net.IPEndPoint _ep;

    private volatile bool isRunning = false;

    public UdpAlarmListener(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The endpoint uses the first local host address and the fixed port 30004.
        IPHostEntry ipAdr = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
        localAddress = ipAdr.AddressList[0].ToString();
        listenPort = 30004;
        _ep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(localAddress), listenPort);
    }

    protected override string GetStreamName() { throw new NotSupportedException(); }
    protected override string GetStreamUrl() { throw new NotSupportedException(); }
    /// <summary>
    /// No camera request is made here. It only sets the flag that keeps the receive loop running.
    /// </summary>
    protected override bool InitAccessToCamera(CancellationToken ct) { return isRunning = true; }
    protected override void CloseSocket()
    {
        // Clearing the flag ends the receive loop once the current Receive returns.
        isRunning = false;
        if (udpClient != null)
        {
            udpClient.Close();
            udpClient = null;
        }
    }
    protected override void StartReceiveFromCamera(CancellationToken ct)
    {
            System.Net.IPEndPoint remoteEP = null;
            udpClient = SocketFactory2.BeginListen(_ep.Address.ToString(), new int?(_ep.Port), base.GetLocalIP(), base.GetRtpPort(), false, false);
            while (isRunning && !ct.IsCancellationRequested)
            {
                // Receive blocks, so the flags are checked only between datagrams.
                byte[] rcvBytes = udpClient.Receive(ref remoteEP);
                if (rcvBytes != null && rcvBytes.Length > 0)
                {
                    String rcvMsg = System.Text.Encoding.ASCII.GetString(rcvBytes, 0, rcvBytes.Length);

                    // 1-Base
                    string ch = ResponseParser.GetStrBetween(rcvMsg, "AlarmSourceId=", new char[] { '"' }, new char[] { '"' });
                    // The output is held on for three seconds on this receive thread, and no
                    // datagram is read during that time.
                    SendAsyncDIOut(GetAlarmOutIndex(ch), 1);
                    System.Threading.Thread.Sleep(3000);
                    SendAsyncDIOut(GetAlarmOutIndex(ch), 0);
                }
            } // end while
    }

    private int GetAlarmOutIndex(string str)
    {
        int i;
        // A value that fails to parse leaves i at 0, so the method returns -1. For example, "2"
        // gives index 1.
        int.TryParse(str, out i); // 1-Base
        return i - 1; // 0-Base
    }
}
