/*
 * Sets up a PTZ controller for this camera model by inheriting the base controller and overriding
 * only the wait time after an operation, which it sets to 170 milliseconds. The constructor passes
 * the stream factory straight to the base class.
 */
using System;
using System.IO;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.PTZ;

namespace MideDor.DevCon.Aebell.Models.BL_E800PCB_HC20_20.Ptz
{
    // Модель(Aebell) - BL-E800PCB-HC20/20

    internal class Aebell_BL_E800PCB_HC20_20_PtzController : Belravio_Dxxx_PtzController
    {
        #region Параметры управления

        /// <summary>
        /// После проведения операции камере требуется некоторое время, чтобы закончить внутренние операции.
        /// </summary>
        private const int Aebell_BL_E800PCM_HC20_20_TimeToSleepTimeout = 170;

        protected override int TimeToSleepMilliseconds { get { return Aebell_BL_E800PCM_HC20_20_TimeToSleepTimeout; } }

        #endregion
        public Aebell_BL_E800PCB_HC20_20_PtzController(Func<Stream> getDataStream) : base(getDataStream)
        { }
    }
}
