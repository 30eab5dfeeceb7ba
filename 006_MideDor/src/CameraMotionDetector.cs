using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Basic;


public class CameraMotionDetector
{
     private bool motionActive;
     private int? lastRefreshTime;
     private Dictionary<int, MotionRegion> regions;
     private bool refreshFailed;
     private NetworkCredential networkCredential;
     private string ipAddress;
     private int remotePortNumber;
     private Action<Rect[]> onMotionDetected;
     private Action onMotionOver;



     #region Constructor





     /// <summary>
     /// Initializes a new instance of the <see cref="CameraMotionDetector"/> class.
     /// </summary>
     /// <param name="networkCredential">The network credential.</param>
     /// <param name="ipAddress">The ip address.</param>
     /// <param name="remotePortNumber">The remote port number.</param>
     public CameraMotionDetector(NetworkCredential networkCredential, string ipAddress, int remotePortNumber, Action<Rect[]> pOnMotionDetected, Action pOnMotionOver)
     {
          this.networkCredential = networkCredential;
          this.ipAddress = ipAddress;
          this.remotePortNumber = remotePortNumber;
          lastRefreshTime = 0;
          motionActive = false;
          regions = new Dictionary<int, MotionRegion>(0);
          onMotionDetected = pOnMotionDetected;
          onMotionOver = pOnMotionOver;
     }
     #endregion

    public void ProcessStatus(MotionStatus pStatus)
     {
          List<Rect> detectedRects = new List<Rect>();
          lock (regions)
          {
               // Only three zones are read, matching the md1 to md3 keys the camera reports.
               // Higher alarm bits are ignored.
               var regionFlags = new int[3];

               //bit 0 indicates region 1, bit 1 indicates region 2 and so on
               //parse the bit field into an array where 1 means the rect matches  
               regionFlags[0] = (pStatus.AlarmBits & 0x01);
               regionFlags[1] = (pStatus.AlarmBits & 0x02) >> 1;
               regionFlags[2] = (pStatus.AlarmBits & 0x04) >> 2;


               //now traverse through the 3 rects configured and see if motion is reported by camera for any of those
               for (int i = 0; i < regionFlags.Length; i++)
               {
                    // Region keys start at 1 while the flag array starts at 0. A flagged zone that
                    // has no loaded region adds no rectangle.
                    if (regions.ContainsKey(i + 1) && regionFlags[i] != 0)
                    {
                         detectedRects.Add(new
                                                          Rect(
                                                               regions[i + 1].Left,
                                                               regions[i + 1].Top,
                                                               regions[i + 1].Width,
                                                               regions[i + 1].Height));
                    }
               }
          }

          if (detectedRects.Count > 0)
          {
               motionActive = true;
               var rects = new Rect[detectedRects.Count];
               detectedRects.CopyTo(rects);
               onMotionDetected(rects);
          }
          else
          {
               // onMotionOver fires only on the change from motion to none, not on every quiet
               // status.
               if (motionActive)
               {
                    motionActive = false;
                    onMotionOver();
               }
          }

          // Zones are re-read at most once every 60000 ms. The read runs on the thread pool so
          // status handling does not wait on HTTP.
          if (IntervalTimer.IsElapsed(ref lastRefreshTime, 60000d, false))
          {
               ThreadPool.QueueUserWorkItem(RefreshConfiguration);
          }
     }

     public bool EnableMotionDetection()
     {
          try
          {
               RefreshConfiguration(null);
               // A failed read leaves the camera's zones as they are instead of replacing them.
               if (refreshFailed)
                    return false;
               // If the camera has no enabled zone, zone 1 is switched on to cover the whole
               // frame, 0,0 to 320x240. A matching region is added locally so alarms map at once,
               // before the next refresh.
               if (regions.Count == 0)
               {
                    var url = string.Format("http://{0}:{1}{2}", ipAddress, remotePortNumber, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");
                    HttpHelper.GetRequest(networkCredential, url);
                    lock (regions)
                    {
                         regions.Add(1, new MotionRegion(0, 0, NormalizeHorizontal(MotionRegion.ReferenceWidth), NormalizeVertical(MotionRegion.ReferenceHeight)));
                    }
               }
               return true;
          }
          catch (Exception ex)
          {
               ErrorLogger.LogException(ex, string.Format("http://{0}:{1}{2}", ipAddress, remotePortNumber, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
               return false;
          }
     }


     double NormalizeHorizontal(double pHorVal)
     {

          return pHorVal/MotionRegion.ReferenceWidth;

     }

     double NormalizeVertical(double pValVal)
     {
          return  pValVal/MotionRegion.ReferenceHeight;

     }

     /// <summary>
     /// Refreshes the motion detection configuration every minute
     /// </summary>
     /// <param name="pArg">Unused state.</param>
     private void RefreshConfiguration(object pArg)
     {
          try
          {
               var response = HttpHelper.GetRequest(networkCredential, string.Format("http://{0}:{1}{2}", ipAddress, remotePortNumber, "/GetMotionDetect.cgi"));
               response = response.Replace("<br>", "\n"); //replace break with \n since the string manipulation methods recognize \n instead of <br>
               var lines = response.Split('\n');
               var settings = new Dictionary<string, string>(lines.Length - 1);
               // The last split piece is skipped as the text after the final break. A line with no
               // '=' throws on pair[1], and a repeated key throws on Add; either one aborts the
               // whole refresh.
               for (int i = 0; i < lines.Length - 1; i++)
               {
                    var pair = lines[i].Split('=');
                    settings.Add(pair[0], pair[1]);
               }
               lock (regions)
               {
                    // Regions are cleared and rebuilt under the lock so ProcessStatus never sees a
                    // partly loaded set. If a key is missing or a number fails to parse, the old
                    // set is kept.
                    var newZones = new Dictionary<int, MotionRegion>();
                    for (int index = 1; index < 4; index++)
                    {
                         if (settings[string.Concat("md", (index).ToString(), "_ena")] == "1")
                         {
                              newZones.Add(index, new MotionRegion(
                                   NormalizeHorizontal(double.Parse(settings[string.Concat("md", (index).ToString(), "_ulr")])),
                                   NormalizeVertical(double.Parse(settings[string.Concat("md", (index).ToString(), "_ulc")])),
                                   NormalizeHorizontal(double.Parse(settings[string.Concat("md", (index).ToString(), "_lrr")])),
                                   NormalizeVertical(double.Parse(settings[string.Concat("md", (index).ToString(), "_lrc")]))
                                   ));
                         }
                    }
                    regions.Clear();
                    foreach (var zone in newZones)
                    {
                         regions.Add(zone.Key, zone.Value);
                    }
               }
               refreshFailed = false;
          }
          catch (Exception ex)
          {
               refreshFailed = true;
               ErrorLogger.LogException(ex, string.Format("http://{0}:{1}{2}", ipAddress, remotePortNumber, "/GetMotionDetect.cgi"));
          }
     }

}
