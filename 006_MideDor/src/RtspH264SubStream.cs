/*
 * Sets up an RTSP H.264 source for a camera and, through a static method, sends HTTP requests that
 * change its stream settings. The constructor takes the host from the connection address and uses
 * the fixed port 554 with the path /rtsph264. SetCameraSettings sends one request for resolution
 * and frame rate and another for compression, each only when the matching camera-setting flag is
 * false, and logs every request together with its response.
 */
using System;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;


    
	public class RtspH264SubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
	{
        #region Инициализация

        public RtspH264SubStream( ConnectionParameters conParams, SubStreamParameters subParams ) : base( conParams, subParams )
        {
            // The host part of the address is used, falling back to the whole address. The port
            // always comes from this line, not from the address.
            ipAddress = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Host, conParams.Address );
            port = 554;

            auxiliaryText = @"/rtsph264"; 
        }

        #endregion

        #region Реализация абстрактных методов
        
        /// <summary>
        /// Returns null, so no snapshot path is supplied.
        /// </summary>
        protected string GetSnapshotPath()
		{
			return null;
		}

		/// <summary>
		/// Returns null, so no authentication path is supplied.
		/// </summary>
		protected string GetAuthenticationPath()
		{
			return null;
		}

        #endregion

        #region Фабричные методы

        public static void SetCameraSettings( ConnectionParameters conParams, SubStreamParameters subParams )
        {
            var netCredentials = new NetworkCredential( conParams.Login, conParams.Password );
            var host = NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Host, conParams.Address );
            // The port part defaults to "80". A part that isn't numeric makes int.Parse throw.
            var port = int.Parse( NetworkAddressHelper.GetAddressPart( conParams.Address, AddressPart.Port, "80" ) );

            //Смена разрешения
            //Смена компрессии 
            //Смена фпс
            if ( !subParams.IsUsingCamResolutionSetting || !subParams.IsUsingCamCompressionSetting || !subParams.IsUsingCamFrameRateSetting )
            {
                bool isLoggingNeeded = false;
                string requestString = string.Format(@"http://{0}{1}", conParams.Address, @"/setstreaming?" );
                if ( !subParams.IsUsingCamResolutionSetting )
                {
                    // A width below 480 or a height below 360 sends resolution=1, and any other
                    // size sends resolution=0.
                    if ( subParams.VideoResolution.Width < 480 || subParams.VideoResolution.Height < 360 )
                    {
                        requestString += string.Format( @"resolution={0}", 1 );
                    }
                    else
                    {
                        requestString += string.Format( @"resolution={0}", 0 );
                    }
                    isLoggingNeeded = true;
                }
                if ( !subParams.IsUsingCamFrameRateSetting )
                {
                    // The separator depends on whether a resolution parameter is already present.
                    // For example, 320x240 at 15 fps gives setstreaming?resolution=1&outrate=15.
                    if ( requestString.EndsWith("?") )
                    {
                        requestString += string.Format( @"outrate={0}", subParams.LiveFrameRate );
                    }
                    else
                    {
                        requestString += string.Format( @"&outrate={0}", subParams.LiveFrameRate );
                    }
                    isLoggingNeeded = true;
                }

                if ( isLoggingNeeded )
                {
                    var answerString = CameraHttpClient3.SendRequest( netCredentials, requestString );
                    // The flag is cleared after sending, so the second send happens only if the
                    // compression branch sets it again.
                    isLoggingNeeded = false;
                    Logger.Log( @"Смена разрешения или фпс." + System.Environment.NewLine + 
                        @"Запрос: " + requestString + System.Environment.NewLine + @"Ответ: " + answerString );
                }

                if ( !subParams.IsUsingCamCompressionSetting )
                {
                    // Compression goes in a separate setvideo request with the level as
                    // JPEGQuality. This replaces the streaming request string, which has already
                    // been sent if it was needed.
                    requestString = string.Format( @"http://{0}{1}{2}", conParams.Address, @"/setvideo?JPEGQuality=", subParams.CompressionLevel );
                    isLoggingNeeded = true;
                }
                if ( isLoggingNeeded )
                {
                    var answerString = CameraHttpClient3.SendRequest( netCredentials, requestString );
                    Logger.Log( @"Смена компрессии." + System.Environment.NewLine + 
                        @"Запрос: " + requestString + System.Environment.NewLine + @"Ответ: " + answerString );
                }
            }
        }
        #endregion
    }
