using System;
using System.Net;

using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils.Network;

/// <summary>
/// Этот класс реализует подключение с предварительным определением портов камеры.
/// </summary>
//
public class PortProbeCameraStream : Work_Shot_SNL9
{
	// Конструктор.
	//
	public PortProbeCameraStream( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
	{
		Channel = conParams.ChannelNum.ToString();
		if( conParams.ChannelNum == 0 ) {
			Channel = "1";
		}
	}
	
	// Открытие канала
	//
	protected override bool OpenConnection( CancellationToken b )
	{
		// Host and port are read again on every open; the port defaults to 80 when the address has
		// none.
		host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		_devicePort = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );

		string ret = "";

		// Если под главный поток.
		if( subParams.StreamType == StreamTypes.MainStream ) {
			ret = GetVideoPath();

		// Если под дополнительный поток.
		} else if( subParams.StreamType == StreamTypes.AdditionalStream ) {
			ret = GetAudioPath();
		}
		
		if( String.IsNullOrEmpty( ret ) ) {			// Если не задан авторизованный адрес, то попытка переподключения.
			return false;
		}
		
		return base.OpenConnection( b );
	}
	
	// Проверка, повторная проверка valid адреса видеопотока.
	//
	protected override string GetVideoPath()
	{
		// Stream index 1 is for the main stream and 2 for the additional stream; the index goes
		// into the session created by the base class.
		StreamIndex = "1";
		return GetPorts();
	}
	
	// Проверка, повторная проверка valid адреса дополнительного видеопотока.
	//
	protected override string GetAudioPath()
	{
		StreamIndex = "2";
		return GetPorts();
	}
	
	// Получаем от камеры порты для подключения и сразу же инициализируем результат.
	//
	private string GetPorts()
	{
		// Only the /english page is asked, using the host and HTTP port parsed from the address.
		string str = String.Format( "http://{0}:{1}{2}", host, _devicePort, "/english/deviceportparam.asp?ret=1" );
		string[] s = CameraHttpClient3.DoGetRequest( Credentials2, str );
		
		// Only the first line of the answer is logged.
		Logger.Log( "Определение портов для подключения." + Environment.NewLine + "Запрос: " + str + Environment.NewLine + "Ответ: " + s[0] );
		
		// The scan stops once both ports are found; zero means the field has not been seen yet.
		for( int i=0; i<s.Length; i++ ) {
			if( s[i].Contains( "form1.ControlPort.value" ) ) {
				// int.Parse throws if the field is not a number, which ends the open attempt with
				// an exception.
				_controlPort = int.Parse( ToolsStrings.GetFieldValue( s[i], "=", new char[] { ' ' }, new char[] { ';' } ) );
			} else if( s[i].Contains( "form1.TCPAVPort.value" ) ) {
				TcpAvPort = int.Parse( ToolsStrings.GetFieldValue( s[i], "=", new char[] { ' ' }, new char[] { ';' } ) );
			}
			if( _controlPort != 0 && TcpAvPort != 0 ) {
				break;
			}
		}
		
		// The ports count as found only when both are nonzero and differ, so if either field was
		// not found (zero) the result is null.
		if( TcpAvPort != 0 && _controlPort != 0 && TcpAvPort != _controlPort ) {
			return "OK";
		}
		return null;
	}
	
	// Установка или переустановка настроек.
	//
	public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
	{
		var cred = new NetworkCredential( conParams.Login, conParams.Password );
		string deviceUri = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Ip, conParams.Address );
		int port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );
		
		// Выбор качества
		if( subParams.IsUsingCamResolutionSetting == true ) {

		}
	}
}
