using System;
using System.Collections.Generic;
using System.ServiceModel;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Vivotek.MSService.GetFrame;
using MideDor.DevCon.Vivotek.Models;
using MideDor.DevCon.Vivotek.Cgi;
using MideDor.DevCon.Vivotek.Models.Vivotek_6xxxCam.Video;

namespace MideDor.DevCon.Vivotek
{
    /// <summary>
    /// Represents a new generation camera providing real-time frames. 
    /// </summary>
    public abstract class VivotekStreamProvider : CameraStreamBase
    {
        protected VivotekStreamSession Session;

        #region ctor
        public VivotekStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
        #endregion

        #region abstract function implementations
        protected override bool StartStream()
        {
            base.StartStream();

            // The sound flag only picks the stream type. Both branches pass the same codec names,
            // which lower-casing makes "mp4v" and "aac".
            if (conParams.IsSoundOn)
                Session = new VivotekStreamSession(
                    this.CameraCredentials,
                    this.Host,
                    this.Port,
                    this.conParams.IsNarrow,
                    VcmStreamType.VideoAndAudio,
                    VCMtype.MP4V.ToString().ToLower(),
                    VCMtype.AAC.ToString().ToLower(),
                    this._EV5pIBtCqowcsu3biLmlp9AZXz5());
            else
                Session = new VivotekStreamSession(
                    this.CameraCredentials,
                    this.Host,
                    this.Port,
                    this.conParams.IsNarrow,
                    VcmStreamType.VideoOnly,
                    VCMtype.MP4V.ToString().ToLower(),
                    VCMtype.AAC.ToString().ToLower(),
                    this._EV5pIBtCqowcsu3biLmlp9AZXz5());

            // The session's result becomes this method's return value.
            return this.Session._4bLbU4zuyKcSJg2K23v5eJmBNgb();
        }

        // метод закрытия подключения к медиа сервису устройства
        protected override void ClearSources()
        {
            // The session is set to null whether the close call succeeds or throws, so a later
            // ClearSources does nothing. The exception is rethrown so the caller still sees the
            // failure.
            try
            {
                if (Session != null)
                {
                    Session._ERUxRT0wUQAhYBczM3PtdMPSO6d();
                    Session = null;
                }
            }
            catch (Exception)
            {
                Session = null;
                throw;
            }
        }

        // метод старта трансляции
        protected override void ClearSources()
        {
            // This needs a session from StartStream, because ClearSources sets it to null.
            this.Session._XAR4VgBqR8iLsTpnMwb38NFZX8f(
                this.OnVideoData,
                this.OnAudioData);
        }

        #region events
        private void OnVideoData(byte[] b)
        {
            if (b == null || b.Length == 0) return;

            // One chunk can hold several frames, so it is split at the MPEG-4 start codes.
            List<byte[]> c = FrameSplitter6._4bNBWC5GAiMCNnGMHGDJQCr1DVe(b,
                FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.MPEG4));
            foreach (var f in c)
            {
                if (f == null || f.Length == 0) continue;

                // FrameIndex is passed by ref so the decoder can advance it from frame to frame.
                this.FrameDecoder._ggPtDpevs1Q5kinBU9WAG9rUrac(f, 0, f.Length,
                    this.StreamId, ref this.FrameIndex);
            }            
        }

        /// <summary>
        /// Audio is accepted so the subscription has both callbacks, and is then dropped.
        /// </summary>
        private void OnAudioData(byte[] b)
        {
        }
        #endregion

        protected override string GetCameraUser()
        {
            return String.Empty;
        }

        protected override string GetCameraPassword()
        {
            return null;
        }
        #endregion

        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
           
        }
    }// class VivotekStreamProvider
}// namespace MideDor.DevCon.Vivotek
