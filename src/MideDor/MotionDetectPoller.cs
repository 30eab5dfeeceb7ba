/*
 * Tracks a camera's motion zones and turns motion bits from frame headers into callbacks.
 * Configure reads the zones once over HTTP and, if the camera reports none, enables one full-frame
 * zone. HandleMotionFlags then maps three header bits to the stored zones and calls onMotion with
 * their rectangles, or onMotionEnd once motion stops. About every minute it also queues
 * RefreshRegions on the thread pool. The regions dictionary is shared between that pool thread and
 * the frame path, so it is locked while zones are read for a header and while they are replaced.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using Basic;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

namespace MideDor
{
    public class MotionDetectPoller 
    {
        // Состояние камеры обнаружило движение. true = Да.
        private bool motionActive;

        // Время последнего обращения к камере.
        private Nullable<Int32> lastPollTime;

        // Словарь, заполняемый областями детектора движения.
        private Dictionary<Int32, MotionRegion2> regions;

        /// <summary>
        /// Set by every RefreshRegions call, true after a failure and false after a success, and
        /// read by Configure.
        /// </summary>
        private bool refreshFailed;

        // Необходимые для связи с камерой исходные данные.
        private System.Net.NetworkCredential Credentials2;
        private String host;
        private int port;

        /// <summary>
        /// Делегат обработки срабатывания детектора движения.
        /// Передает конкретному видеоканалу камеры массив зон, в которых обнаружено движение.
        /// </summary>
        private System.Action<System.Windows.Rect[]> onMotion;

        /// <summary>
        /// Делегат обработки окончания срабатывания детектора движения.
        /// </summary>
        private System.Action onMotionEnd;

        #region Рассчет параметров зоны активности детектора движения

        // Приведение координат по x к границе [0...1].
        double NormalizeX(double value)
        {
            // Divides by the 320-pixel frame width, so 160 gives 0.5. NormalizeY divides by 240
            // the same way.
            return value / MotionRegion2.FrameWidth;
        }

        // Приведение координат по y к границе [0...1].
        double NormalizeY(double value)
        {
            return value / MotionRegion2.FrameHeight;
        }

        #endregion Рассчет параметров зоны активности детектора движения


        public MotionDetectPoller(
            System.Net.NetworkCredential credentials,
            String address,
            int cameraPort,
            Action<Rect[]> motionHandler,
            Action motionEndHandler)
        {
            Credentials2 = credentials;
            host = address;
            port = cameraPort;
            lastPollTime = new Nullable<int>(0);
            motionActive = false;
            regions = new Dictionary<Int32, MotionRegion2>();

            onMotion = motionHandler;
            onMotionEnd = motionEndHandler;
        }

        /// <summary>
        /// Обработчик флагов детектора движения из заголовка кадра.
        /// При срабатывании детектора вызывает делегат onMotion, который передает видеоканалу камеры обнаружение движения.
        /// </summary>
        /// <param name="header">Заголовок кадра с флагами детектора движения</param>
        public void HandleMotionFlags(ShortHeader header)
        {
            List<Rect> found = new List<Rect>();

            lock (regions)
            {
                // Bits 0 to 2 of the header value map to zones 1 to 3, e.g. a value of 5 (binary
                // 101) sets the flags for zones 1 and 3. A set bit for a zone not in regions is
                // ignored.
                int[] flags = new int[3];

                flags[0] = (header._zeowJKeYz48dlqUadsM8aIXfHPR & 1);
                flags[1] = (header._zeowJKeYz48dlqUadsM8aIXfHPR & 2) >> 1;
                flags[2] = (header._zeowJKeYz48dlqUadsM8aIXfHPR & 4) >> 2;

                for (int i = 0; i < flags.Length; i++)
                {
                    if (regions.ContainsKey(i + 1) && flags[i] != 0)
                    {
                        // The rectangles carry the stored normalized values, so they are fractions
                        // of the frame rather than pixels.
                        found.Add(new Rect(
                            regions[i + 1].Left,
                            regions[i + 1].Top,
                            regions[i + 1].Width,
                            regions[i + 1].Height));
                    }
                }
            }

            // Callbacks run after the lock is released, so a slow handler does not hold up
            // RefreshRegions. onMotion fires for every header with motion, while onMotionEnd fires
            // only on the change from motion to none, as tracked by motionActive.
            if (found.Count > 0)
            {
                motionActive = true;
                Rect[] rects = new Rect[found.Count];

                found.CopyTo(rects);
                onMotion(rects);
            }
            else if (motionActive)
            {
                motionActive = false;
                onMotionEnd();
            }

            // обновить зоны активности детектора через каждые 60 секунд
            if (IntervalTimer.HasTimedOut(ref lastPollTime, 60000, false))
            {
                // The HTTP read runs on a pool thread so the frame path is not blocked.
                // RefreshRegions catches every exception, which matters there because an unhandled
                // exception on a pool thread ends the process.
                System.Threading.ThreadPool.QueueUserWorkItem(RefreshRegions);
            }
        }

        public bool Configure()
        {
            try
            {
                RefreshRegions(null);

                // A failed read is logged inside RefreshRegions and reported through
                // refreshFailed, so the camera's zones are not replaced.
                if (refreshFailed)
                    return false;

                // An empty table means the camera reported no enabled zone. The request disables
                // zones 2 and 3 and enables zone 1 from corner 0,0 to 320,240, the full frame. The
                // local copy is then set to 0,0 to 1,1.
                if (regions.Count == 0)
                {
                    string url = String.Format("http://{0}:{1}{2}",
                        host,
                        port,
                        @"/SetMotionDetect.cgi?" +
                         "level_sen1=5"+
                         "&md3_ena=0" +
                        "&md2_ena=0" +
                        "&md1_lrc=240" +
                        "&md1_lrr=320" +
                        "&md1_ulc=0" +
                        "&md1_ulr=0" +
                        "&md1_ena=1" +
                        "&md_enable=1");

                    HttpDeviceHelper.GetTextWithOptions(Credentials2, url);

                    lock (regions)
                    {
                        // Zone 1 is added here with normalized values, as RefreshRegions
                        // stores them.
                        regions.Add(1,
                            new MotionRegion2(
                                0, 0,
                                NormalizeX(MotionRegion2.FrameWidth),
                                NormalizeY(MotionRegion2.FrameHeight)
                                ));
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
              // Any exception is logged with the set-zones URL, and Configure returns false. If
              // the set request fails, no local zone is added.
              ErrorLogger.LogError(exception,
                String.Format("http://{0}:{1}{2}", host, port,
                @"/SetMotionDetect.cgi?level_sen1=5" +
                "&md3_ena=0"+
                "&md2_ena=0" +
                "&md1_lrc=240" +
                "&md1_lrr=320" +
                "&md1_ulc=0" +
                "&md1_ulr=0" +
                "&md1_ena=1" +
                "&md_enable=1"));
            }

            return false;
        }

        private void RefreshRegions(Object state)
        {
            try
            {
                // The HTTP request and the splitting of lines happen outside the lock, so
                // HandleMotionFlags waits only while the zone table is built and swapped in.
                string response = HttpDeviceHelper.GetTextWithOptions(Credentials2,
                    String.Format("http://{0}:{1}{2}",
                        host,
                        port,
                        @"/GetMotionDetect.cgi"));

                // The reply is read as key=value lines separated by <br> or a newline. The last
                // piece is skipped, so a reply ending with a separator loses nothing, e.g.
                // "md1_ena=1<br>md2_ena=0<br>" gives two pairs. A line without '=' or a repeated
                // key throws and counts as a failed refresh.
                response = response.Replace("<br>", "\n");
                string[] lines = response.Split('\n');

                Dictionary<String, String> values = new Dictionary<string, string>(lines.Length - 1);

                for (int i = 0; i < lines.Length - 1; i++)
                {
                    string[] pair = lines[i].Split('=');
                    values.Add(pair[0], pair[1]);
                }

                lock (regions)
                {
                    var newZones = new Dictionary<Int32, MotionRegion2>();

                    // Zones 1 to 3 are read; ulr/lrr are used as x and ulc/lrc as y. A missing
                    // md{n}_ena key throws before regions are cleared, which keeps the old
                    // zones.
                    for (int zone = 1; zone < 4; zone++)
                    {
                        // A zone is kept only when its ena value is exactly "1". A missing
                        // coordinate key or a value that double.Parse rejects also throws before
                        // regions are cleared.
                        if (values["md" + zone + "_ena"] == "1")
                        {
                            newZones.Add(zone,
                                new MotionRegion2(
                                NormalizeX(double.Parse(values["md" + zone + "_ulr"])),
                                NormalizeY(double.Parse(values["md" + zone + "_ulc"])),
                                NormalizeX(double.Parse(values["md" + zone + "_lrr"])),
                                NormalizeY(double.Parse(values["md" + zone + "_lrc"]))
                                ));
                        }
                    }
                    regions.Clear();
                    foreach (var zone in newZones)
                    {
                        regions.Add(zone.Key, zone.Value);
                    }
                }
                // A success clears a flag left by an earlier failure, so Configure sees only the
                // latest outcome.
                refreshFailed = false;
            }
            catch (Exception exception)
            {
                refreshFailed = true;
                ErrorLogger.LogError(exception, 
                    String.Format("http://{0}:{1}{2}",
                        host,
                        port,
                        @"/GetMotionDetect.cgi"));
            }
        }
    }
}
