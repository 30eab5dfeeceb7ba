/*
 * Tests a channel's real-time and archive video and judges lists of received frames. CheckCamera
 * runs only for a channel already in the agent's channel states on a server recorded as available,
 * drives RtTester and ArchiveTester, waits for the frame-receiving thread and copies the results
 * into a fresh ChannelInfo. CheckFrames rejects a list with too long a run of missing or identical
 * decoded frames, SimpleCheckFrames one with too many missing frames, both against the list length
 * minus two, and IsBufTheSame compares two decoded pictures pixel by pixel.
 */
namespace Gardalor.MonitoringServer
{
    using ChannelInfo = Gardalor.Monitoring.ChannelInfo;
    using Gardalor.Config;
    using Gardalor.Monitoring;
    using Gardalor.RealTimeFrameProviding;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class TestCameras
    {
        public static ChannelInfo CheckCamera(ArchiveTestingTimeResolver archiveTestingTimeResolver, SecChannel secCh, CommonConfig config, MonitoringServerSettings serverSettings, bool isDecoding, bool NeedUpdateFrameSize, IMonitoringBehaviour behaviour, FrameDecodingService frameDecodingService)
        {
            if (behaviour == null)
            {
                throw new ArgumentNullException("behaviour");
            }

            if (frameDecodingService == null)
            {
                throw new ArgumentNullException("frameDecodingService");
            }

            bool hasChannel = false;

            // This lock and the server lock below are each held only for their check; the tests
            // run without holding either.
            lock (AgentMain.ChannelStates)
            {
                if (AgentMain.ChannelStates.Keys.Contains(secCh.Id))
                {
                    hasChannel = true;
                }
            }

            if (!hasChannel)
            {
                return null;
            }

            bool hasServerInfo = false;

            lock (AgentMain.ServerStatesLockObj)
            {
                // A missing server entry, missing ServerInformation or missing PerformServerInfo
                // all count as unavailable and make the method return null.
                if (AgentMain.ServerStates.ContainsKey(serverSettings.ServerUrl))
                {
                    var serverState = AgentMain.ServerStates[serverSettings.ServerUrl];
                    if (serverState.ServerInformation != null && serverState.ServerInformation.PerformServerInfo != null)
                    {
                        hasServerInfo = serverState.ServerInformation.PerformServerInfo.IsAvailable;
                    }
                }
            }

            if (!hasServerInfo)
            {
                return null;
            }

            var server = config.GetServerByChannel(secCh.Id);
            // The returned ChannelInfo is newly built from the configuration, not the one stored
            // in ChannelStates.
            var chInfo = new ChannelInfo(secCh, server.Id, server.GetServerUrl());

            var rtTester = new RtTester(
                                    config,
                                    secCh.Id,
                                    serverSettings.ServerLogin,
                                    serverSettings.ServerPass,
                                    NeedUpdateFrameSize,
                                    behaviour,
                                    frameDecodingService);

            // ReceiveFrameThread may still be running after Test returns; it is joined only after
            // the archive check, so the two overlap.
            rtTester.Test(isDecoding);

            if (secCh.ArchiveEnabled)
            {
                // archSt is the archive state the new ChannelInfo starts with, passed to
                // ArchiveTester, whose result replaces it.
                ChFuncStates archSt = chInfo.FuncStatesByMon[ChFuncTypes.ArchiveVideo];

                var archTester = new ArchiveTester(archiveTestingTimeResolver, secCh, serverSettings.ServerLogin, serverSettings.ServerPass, serverSettings.ServerUrl);
                chInfo.FuncStatesByMon[ChFuncTypes.ArchiveVideo] = archTester.Test(isDecoding, archSt);
            }
            else
            {
                chInfo.FuncStatesByMon[ChFuncTypes.ArchiveVideo] = ChFuncStates.Off;
            }

            if (rtTester.ReceiveFrameThread != null)
            {
                // Waits up to 120000 ms, that is two minutes, before aborting the receiving
                // thread.
                if (!rtTester.ReceiveFrameThread.Join(120000))
                {
                    // Не хватило времени на принятие кадров
                    rtTester.ReceiveFrameThread.Abort();
                }
            }

            // Results are read under the tester's errLockObj, and hasVideoErrors is read once so
            // RTMainVideo and the error-status call agree.
            lock (rtTester.errLockObj)
            {
                bool hasVideoErrors = rtTester.HasVideoErrors;

                chInfo.FuncStatesByMon[ChFuncTypes.RTMainVideo] = hasVideoErrors ? ChFuncStates.Error : ChFuncStates.Ok;

                if (secCh.IsSoundOn)
                {
                    chInfo.FuncStatesByMon[ChFuncTypes.RTSound] = rtTester.HasSoundErrors ? ChFuncStates.Error : ChFuncStates.Ok;
                }
                else
                {
                    chInfo.FuncStatesByMon[ChFuncTypes.RTSound] = ChFuncStates.Off;
                }

                if (hasVideoErrors)
                {
                    CheckChannelsWorker.MakeErrorStatusesWhenHasErrorInRtMainVideo(chInfo, secCh);
                }

                chInfo.FrameHeight = rtTester.FrameHeight;
                chInfo.FrameWidth = rtTester.FrameWidth;
            }

            return chInfo;
        }

        /// <summary>
        /// The threshold is the absolute value of Count minus 2. With 10 items a run of 9 nulls
        /// fails, and so do 10 identical decoded frames, since the first sets the reference and the
        /// other 9 raise lastEqual to 9, above 8; 9 identical frames pass. With 2 items the
        /// threshold is 0, so any null fails.
        /// </summary>
        public static bool CheckFrames(List<FrameRef> listOfFrames)
        {
            bool allIsOk = true;

            int lastNull = 0;
            int lastEqual = 0;
            byte[] lastFrameBuf = null;

            using (var decoder = MonitoringServerBuilder.FrameDecodingService.CreateSoundDecoder(false))
            {
                foreach (var frRef in listOfFrames)
                {
                    // The null run is checked at the start of the next item; trailing nulls at
                    // the end of the list are checked after the loop.
                    if (lastNull > Math.Abs(listOfFrames.Count - 2))
                    {
                        return false;
                    }

                    if (frRef == null)
                    {
                        ++lastNull;
                        continue;
                    }

                    using (var frame = decoder.DecodeVideoFrame(frRef, true))
                    {
                        // Any non-null reference ends the null run, even one whose decoding gives
                        // null; such frames leave lastEqual and the reference buffer unchanged.
                        lastNull = 0;

                        if (frame == null)
                        {
                            continue;
                        }

                        var buf = frame.GetDecodedData();

                        if (lastFrameBuf != null)
                        {
                            if (IsBufTheSame(
                                        lastFrameBuf,
                                        buf,
                                        frame.GetWidth(),
                                        frame.GetHeight(),
                                        frame.GetStride()))
                            {
                                ++lastEqual;
                            }
                            else
                            {
                                lastEqual = 0;
                            }
                        }

                        // The bytes are copied into a new array before the frame is disposed at
                        // the end of the using block.
                        lastFrameBuf = new byte[buf.Length];
                        Array.Copy(buf, lastFrameBuf, buf.Length);

                        if (lastEqual > Math.Abs(listOfFrames.Count - 2))
                        {
                            return false;
                        }
                    }
                }
            }

            if (lastNull > Math.Abs(listOfFrames.Count - 2))
            {
                return false;
            }

            return allIsOk;
        }

        /// <summary>
        /// Counts null entries over the whole list without resetting, checking after each item.
        /// Example: 5 items give threshold 3, so a fourth null anywhere fails at once; with 2 items
        /// one null fails.
        /// </summary>
        public static bool SimpleCheckFrames(List<FrameRef> listOfFrames)
        {
            int lastNull = 0;

            foreach (var frRef in listOfFrames)
            {
                if (frRef == null)
                {
                    ++lastNull;
                }

                if (lastNull > Math.Abs(listOfFrames.Count - 2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads pixels as 3 bytes named blue, green, red, starting at yk = (height / 2) * stride +
        /// (width / 2) * 3 and running to the end, then covering the bytes before yk. Example: 640
        /// by 480 with stride 1920 gives xk 320 and yk 240 * 1920 + 960 = 461760. Buffers of
        /// different lengths are unequal at once.
        /// </summary>
        public static bool IsBufTheSame(byte[] buf1, byte[] buf2, int width, int height, int stride)
        {
            if (buf1.Length != buf2.Length)
            {
                return false;
            }

            var xk = width / 2;
            var yk = height / 2 * stride + xk * 3;
            for (int i = yk; i < buf1.Length; i += 3)
            {
                byte b1 = buf1[i];
                int g1 = buf1[i + 1];
                int r1 = buf1[i + 2];

                byte b2 = buf2[i];
                int g2 = buf2[i + 1];
                int r2 = buf2[i + 2];

                if ((b1 != b2) || (g1 != g2) || (r1 != r2))
                {
                    return false;
                }
            }

            for (int i = 0; i < yk; i += 3)
            {
                byte b1 = buf1[i];
                int g1 = buf1[i + 1];
                int r1 = buf1[i + 2];

                byte b2 = buf2[i];
                int g2 = buf2[i + 1];
                int r2 = buf2[i + 2];

                if ((b1 != b2) || (g1 != g2) || (r1 != r2))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
