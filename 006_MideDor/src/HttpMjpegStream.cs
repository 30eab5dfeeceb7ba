/*
 * Opens an MJPEG stream from a fixed CGI path on the camera, and writes resolution, frame rate and
 * compression settings to the camera's video page over HTTP. OpenStream works out the host and
 * port from the connection address, stores the resulting URL in ContentBase and then lets the base
 * class open the stream. SetCameraSettings is static and does not need an open stream. It sends
 * one form request for each setting that the camera is not left to choose, and logs each request
 * together with the camera's answer.
 */
using System;
using System.Text;
using System.Net;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;

	public class HttpMjpegStream:JpegStreamSource{
public HttpMjpegStream(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams){
				}
protected override bool OpenStream(System.Threading.CancellationToken cancellationToken){
				host=NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Host,conParams.Address);
				port=Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Port,"80"));
				Path2=@"/mjpeg.cgi";
				ContentBase=String.Format("http://{0}:{1}{2}",host,port,Path2);
				return base.OpenStream(cancellationToken);
				}
			protected string GetRequestHeader(){
				return null;
				}
			protected string GetRequestBody(){
				return null;
				}
				public static void SetCameraSettings(ConnectionParameters conParams,SubStreamParameters subParams)
				{
					// One credential object serves every request below. Each block runs only when
					// the matching camera-side setting is off, so from zero to three requests are
					// sent.
					NetworkCredential cr=new NetworkCredential(conParams.Login,conParams.Password);
					string host=NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Host,conParams.Address);
					int port=int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Port,"80"));
					//Разрешение
					if(!subParams.IsUsingCamResolutionSetting){
						int indexOfXchar=ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).IndexOf("x");
						// The width is the text between the fourth character and the first 'x' of
						// the resolution code. int.Parse throws if that text is not a number.
						int width=int.Parse(ResolutionFormatter.ToResolutionCode(subParams.VideoResolution).Substring(3,indexOfXchar-3));
						string selWidth="";
						// Each width maps to the largest camera step that does not exceed it, and
						// widths below 320 use the smallest step.
						if(width >= 640){
							selWidth="2";
						}else if(width >= 320){
							selWidth="1";
						}else{
							selWidth="0";
						}
						// The form field is sent to VIDEO.HTM on the raw address with
						// ConfigVideo=+Save+ appended. The answer is only logged and never
						// inspected.
						string answer= CameraHttpClient3.SendRequest(cr,string.Format("http://{0}/VIDEO.HTM",conParams.Address),string.Format("VideoResolution={0}&{1}",selWidth,@"ConfigVideo=+Save+"),Encoding.ASCII);
						Logger.Log("Смена разрешения."+Environment.NewLine+"Запрос: "+string.Format("VideoResolution={0}&{1}",selWidth,@"ConfigVideo=+Save+")+Environment.NewLine+"Ответ: "+answer);
					}
					//FPS
					if(!subParams.IsUsingCamFrameRateSetting){
						// LiveFrameRate is sent as is, with no mapping or range check.
						string answer=CameraHttpClient3.SendRequest(cr,string.Format("http://{0}/VIDEO.HTM",conParams.Address),string.Format("FrameRate={0}&{1}",subParams.LiveFrameRate,@"ConfigVideo=+Save+"),Encoding.ASCII);
						Logger.Log("Смена фпс."+Environment.NewLine+"Запрос: "+string.Format("FrameRate={0}&{1}",subParams.LiveFrameRate,@"ConfigVideo=+Save+")+Environment.NewLine+"Ответ: "+answer);
					}
					//Качество изображения
					if(!subParams.IsUsingCamCompressionSetting){
						string value="";
						// Levels are grouped in steps of 20. For example, 45 falls in [40,60) and
						// sends 2, while anything from 80 up to the range maximum sends 4.
						if(subParams.CompressionLevel>=subParams.CompressionRange.MinValue&&subParams.CompressionLevel<20){
							value="0";
						}else if(subParams.CompressionLevel>=20&&subParams.CompressionLevel<40){
							value="1";
						}else if(subParams.CompressionLevel>=40&&subParams.CompressionLevel<60){
							value="2";
						}else if(subParams.CompressionLevel>=60&&subParams.CompressionLevel<80){
							value="3";
						}else if(subParams.CompressionLevel>=80&&subParams.CompressionLevel<=subParams.CompressionRange.MaxValue){
							value="4";
						}
						string answer= CameraHttpClient3.SendRequest(cr,string.Format("http://{0}/VIDEO.HTM",conParams.Address),string.Format("CompressionRate={0}&{1}",value,@"ConfigVideo=+Save+"),Encoding.ASCII);
						Logger.Log("Смена сжатия."+Environment.NewLine+"Запрос: "+string.Format("CompressionRate={0}&{1}",value,@"ConfigVideo=+Save+")+Environment.NewLine+"Ответ: "+answer);
					}
				}
			}
