/*
 * Builds an open-ended RTSP NPT range string. The start is the whole number of seconds from the
 * archive start to the requested time.
 */
using MideDor.DevCon.Melnonex.Cam.Archive.Rpc.DataObjects;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using StreamHelpers;

namespace CameraStreaming
{
	internal class NptRangeProvider : vGmvaaPrpp6i6S1Ogvag
	{
		private readonly DateTime archiveStart;

		private readonly DateTime timeFrom;

        public NptRangeProvider(DateTime timeFrom, DateTime archiveStart)
        {
            this.archiveStart = archiveStart; //начало архива агента
            this.timeFrom = timeFrom; //с какого, пришло с клиента
        }

        public string ToNptString()
        {
            // Example: if the archive starts at 10:00:00 and the request is for 10:01:30.7, the
            // gap is 90.7 s, which floors to 90 and gives "npt=90.000-". A request before the
            // archive start gives a negative value, and -1.2 floors to -2.
            int value = Convert.ToInt32(Math.Floor((timeFrom - archiveStart).TotalSeconds)); //значение со смещением в секундах

            return String.Format("npt={0}.000-", value);
        }
    }
}
