using System;
using System.Net.Sockets;
using System.Text;

using Helpers;
using MacroscopSDK;

using Gardalor.RealTimeFrameProviding;

using Basic.Devices.ConnectionResources;
using Basic.Devices.Service;
using Basic.Devices.Service.AlarmInput;
using Basic.Devices.Service.Controller;
using Basic.Devices.Service.CustomMixed;
using Basic.Devices.Service.Events;
using Basic.Devices.Service.IO;
using Basic.Devices.Service.PTZ;
using Basic.Devices.Service.Relay;
using Basic.Devices.Service.Velocity;
using Basic.Devices.Service.Video;
using Basic.TaggedParameters;
using Basic.Logging;

public class AlarmIoController : DigitalOutputsBase
{
	public AlarmIoController(ConnectionParameters conParams):base(conParams)
	{
	}
	
	public override void DisableImpulseMode()
	{
		String requestString = null;
		
		requestString = String.Format("http://{0}{1}", HostAddress, "/goform/WEB_setAlarmIOParam?lg=1");
		String parameters = "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=1&AlarmOutName=&AlarmOutValidSignal=1&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++";
		
		string doRequestResult = CameraHttpClient3.SendRequest(this.ConnectionParams, requestString, parameters, Encoding.ASCII);

		DeviceCapabilities2.ImpulseModeSupports = false;
	}
	
	public override void ApplyAlarmOutput(int alarmNumber, int isActive)
	{
		String requestString = null;
		
		if (alarmNumber == 0)
		{
			requestString = String.Format("http://{0}{1}", HostAddress, "/goform/WEB_setAlarmIOParam?lg=1");
			String parameters = "AlarmInId=1&AlarmInName=&AlarmInValidLevel=2&AlarmOutId=" +
            ToAlarmOutId(alarmNumber) + "&AlarmOutName=&AlarmOutValidSignal=" + ToValidSignal(isActive) + "&AlarmMode=1&Frequency=0&AlarmTime=0&ID=YWRtaW46YWRtaW4%3D&B1=+++OK++";

			CameraHttpClient3.SendRequest(this.ConnectionParams, requestString, parameters, Encoding.ASCII);
		}
	}
	
	private int ToAlarmOutId(int alarmNumber){
		return alarmNumber + 1;
	}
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
