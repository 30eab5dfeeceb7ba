/*
 * Drives a device's alarm output over HTTP by posting a fixed form to the device's alarm I/O
 * settings page, using the inherited Address and Credential with ASCII encoding. Reinitialization
 * posts default settings and marks impulse mode unsupported; SetOutput posts the same form with
 * the output id and active level filled in by two helper conversions.
 */
using System;
using System.Net.Sockets;
using System.Text;

using MacroscopSDK;

using Gardalor.RealTimeFrameProviding;

using Basic.Logging;

public class AlarmIoController : DigitalOutputsControllerBase
{
	public AlarmIoController(ConnectionParameters conParams):base(conParams)
	{
	}
	
	public override void Reinitialization()
	{
		String requestString = null;
		
		requestString = String.Format("http://{0}{1}", Address, "/goform/WEB_setAlarmIOParam?lg=1");
		String parameters = "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=1&AlarmOutName=&AlarmOutValidSignal=1&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++";
		
		string doRequestResult = HttpDeviceHelper.PostFormText(Credential, requestString, parameters, Encoding.ASCII);

		// Cleared once the post returns, whatever text the device sent back.
		Capabilities.ImpulseModeSupports = false;
	}
	
	public override void SetOutput(int alarmNumber, int isActive)
	{
		String requestString = null;
		
		// Only output number 0 sends a request; any other number does nothing.
		if (alarmNumber == 0)
		{
			requestString = String.Format("http://{0}{1}", Address, "/goform/WEB_setAlarmIOParam?lg=1");
			String parameters = "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=" +
            ToAlarmOutId(alarmNumber) + "&AlarmOutName=&AlarmOutValidSignal=" + ToValidSignal(isActive) + "&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++";

			HttpDeviceHelper.PostFormText(Credential, requestString, parameters, Encoding.ASCII);
		}
	}
	
	/// <summary>
	/// Zero-based output number to the device's one-based id, e.g. 0 becomes 1.
	/// </summary>
	private int ToAlarmOutId(int alarmNumber){
		return alarmNumber + 1;
	}
	/// <summary>
	/// Maps 1 to level "2" and any other value, including 0, to "1", the same level
	/// Reinitialization posts.
	/// </summary>
	private String ToValidSignal(int isActive)   //isActive==1 включить
	{
		if (isActive == 1)
		{
			return "2";
		}
		else
		{
			return "1";
		}
	}
}
