/*
 * Holds shared helpers for parsing query strings into a dictionary with lowercase keys and for
 * mapping a requested frame size onto the configured high, middle or low preset. Both resolution
 * methods read settings from the GatewayServerBuilder and throw GardalorException when none is
 * available. Each ranks the presets by squared distance to the request.
 * GetNearestGatewayResolution may then swap in the source's own size, marked RawSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

namespace SymeZo
{
    public static class Common
    {
        public static readonly int TotalRAMLimitMegaBytes = (Environment.Is64BitProcess ? -1 : 1024);

        /*Нужен для очищения параметра (убить %%2F и лишнии пробелы и кавычки по краям
        иначе экзепшен парсинга
        */
        public static string ProcessParam(string val)
        {
            // '+' becomes a space before unescaping, so form-encoded spaces turn into spaces while
            // an escaped %2B still decodes to a literal '+'. For example, "a+b%2Bc" becomes "a
            // b+c". Quotes are removed anywhere in the string, not only at its ends.
            val = val.Replace("+", " ");
            return Uri.UnescapeDataString(val).Trim().Replace("\"", ""); ;
        }

        /// <summary>
        /// Splits on '&amp;', then on the first '=' only, so "b=x=y" maps b to "x=y". Keys are
        /// cleaned and lowercased, the first occurrence of a key wins, and pieces without '=' are
        /// dropped: "A=1&amp;flag&amp;a=2" yields only a mapped to "1". Null or empty input gives
        /// an empty dictionary. Any exception is logged, and whatever was parsed so far is
        /// returned.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string query)
        {
            var requestparams = new Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrEmpty(query))
                {
                    if (query.Contains('&') || query.Contains('='))
                    {
                        foreach (var parameter in query.Split('&'))
                        {
                            if (parameter.Contains('='))
                            {
                                var nameValue = parameter.Split(new[] { '=' }, 2);
                                var paramName = ProcessParam(nameValue[0]).ToLowerInvariant();
                                if (!requestparams.ContainsKey(paramName))
                                {
                                    requestparams.Add(paramName, nameValue.Length > 1 ? ProcessParam(nameValue[1]) : null);
                                }
                            }
                        } 
                    }
                    else
                    {
                        // A query with neither '&' nor '=' becomes a single key with a null value,
                        // and this key is not lowercased.
                        requestparams.Add(ProcessParam(query), null);
                    }
                }               
            }
            catch (Exception ex)
            {
                LogManager.LogEr(ex, "ParseStreamName");
            }

            return requestparams;
        }
        
        /// <summary>
        /// Snaps the requested size, in place, to the nearest preset by squared Euclidean distance.
        /// The distance is computed in long so that large sizes cannot overflow int. Ties prefer
        /// high over middle and middle over low. For example, presets 1920x1080, 1280x720 and
        /// 640x360 with a request of 1000x600 give distances 1076800, 92800 and 187200, so 1280x720
        /// is written back.
        /// </summary>
        public static void GetNearestResolution(ref int resolutionX, ref int resolutionY)
        {
            GatewayServerBuilder gatewayServerBuilder;
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out gatewayServerBuilder)) throw new GardalorException("null reference gateway server builder, get nearest resolution");
            var settings = gatewayServerBuilder.Settings;
            var hDeltaResolution = ((long)settings.HighResolution.Width - resolutionX) * ((long)settings.HighResolution.Width - resolutionX)
                + ((long)settings.HighResolution.Height - resolutionY) * ((long)settings.HighResolution.Height - resolutionY);
            var mDeltaResolution = ((long)settings.MiddleResolution.Width - resolutionX) * ((long)settings.MiddleResolution.Width - resolutionX)
                + ((long)settings.MiddleResolution.Height - resolutionY) * ((long)settings.MiddleResolution.Height - resolutionY);

            var lowResolutionIsEnabled = settings.LowResolution.IsEnabled;
            // When low is disabled its distance stays 0, but every comparison against it is paired
            // with !lowResolutionIsEnabled. Low therefore cannot win, and the final fallback is
            // reached only when low is enabled.
            var lDeltaResolution = (lowResolutionIsEnabled) ? ((long)settings.LowResolution.Width - resolutionX) * ((long)settings.LowResolution.Width - resolutionX) +
                ((long)settings.LowResolution.Height - resolutionY) * ((long)settings.LowResolution.Height - resolutionY) : 0L;

            if (hDeltaResolution <= mDeltaResolution)
            {
                if (hDeltaResolution <= lDeltaResolution || !lowResolutionIsEnabled)
                {
                    resolutionX = settings.HighResolution.Width;
                    resolutionY = settings.HighResolution.Height;
                    return;
                }
            }
            if (mDeltaResolution <= hDeltaResolution)
            {
                if (mDeltaResolution <= lDeltaResolution || !lowResolutionIsEnabled)
                {
                    resolutionX = settings.MiddleResolution.Width;
                    resolutionY = settings.MiddleResolution.Height;
                    return;
                }
            }

            resolutionX = settings.LowResolution.Width;
            resolutionY = settings.LowResolution.Height;
            return;
        }

        /// <summary>
        /// Chooses a preset exactly as GetNearestResolution does, then may replace its size with
        /// the original source size and mark it RawSource. A source whose pixel product is not
        /// positive is never used.
        /// </summary>
        public static GatewayResolution GetNearestGatewayResolution(int requestedResolutionX, int requestedResolutionY, 
            int originalResolutionX, int originalResolutionY, bool fullscreenMode, Gardalor.Config.VideoStreamFormats streamFormat)
        {
            GatewayServerBuilder gatewayServerBuilder;
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out gatewayServerBuilder)) throw new GardalorException("null reference gateway server builder,get nearest gateway resolution");
            var settings = gatewayServerBuilder.Settings;

            var hDeltaResolution = ((long)settings.HighResolution.Width - requestedResolutionX) * ((long)settings.HighResolution.Width - requestedResolutionX) 
                + ((long)settings.HighResolution.Height - requestedResolutionY) * ((long)settings.HighResolution.Height - requestedResolutionY);
            var mDeltaResolution = ((long)settings.MiddleResolution.Width - requestedResolutionX) * ((long)settings.MiddleResolution.Width - requestedResolutionX)
                + ((long)settings.MiddleResolution.Height - requestedResolutionY) * ((long)settings.MiddleResolution.Height - requestedResolutionY);

            var lowResolutionIsEnabled = settings.LowResolution.IsEnabled;
            var lDeltaResolution = (lowResolutionIsEnabled) ? ((long)settings.LowResolution.Width - requestedResolutionX) * ((long)settings.LowResolution.Width - requestedResolutionX) + 
                ((long)settings.LowResolution.Height - requestedResolutionY) * ((long)settings.LowResolution.Height - requestedResolutionY) : 0L;

            GatewayResolution gResolution;
            if (hDeltaResolution <= mDeltaResolution && (hDeltaResolution <= lDeltaResolution || !lowResolutionIsEnabled))
            {
                // Only the high branch makes this check. The type becomes RawSource while the
                // width and height still come from HighResolution unless a later step overrides
                // them.
                ResolutionTypes type = (fullscreenMode && streamFormat == Gardalor.Config.VideoStreamFormats.JPEG_Mjpeg && originalResolutionX * originalResolutionY < 2 * requestedResolutionX * requestedResolutionY) ?
                      ResolutionTypes.RawSource : ResolutionTypes.Hight;

                gResolution = new GatewayResolution(settings.HighResolution) { Type = type };
            }
            else if (mDeltaResolution <= hDeltaResolution && (mDeltaResolution <= lDeltaResolution || !lowResolutionIsEnabled))
            {
                gResolution = new GatewayResolution(settings.MiddleResolution) { Type = ResolutionTypes.Middle };
            }
            else
            {
                gResolution = new GatewayResolution(settings.LowResolution) { Type = ResolutionTypes.Low };
            }

            // In fullscreen, a source under 50000 pixels is returned at once and skips the checks
            // below. For example, 200x200 (40000) qualifies and 320x240 (76800) does not.
            if (fullscreenMode && originalResolutionX * originalResolutionY > 0 && originalResolutionX * originalResolutionY < 50000) 
           {
                gResolution.Height = originalResolutionY; gResolution.Width = originalResolutionX; gResolution.Type = ResolutionTypes.RawSource;
                return gResolution;
           }

            // A source smaller than the chosen preset in both dimensions replaces it, so the
            // preset never scales the source up.
            if (originalResolutionX * originalResolutionY > 0 && originalResolutionX < gResolution.Width && originalResolutionY < gResolution.Height)
            {
                gResolution.Height = originalResolutionY; gResolution.Width = originalResolutionX; gResolution.Type = ResolutionTypes.RawSource;
            }
            // For MJPEG the source is also used when its area is under twice the requested area,
            // even if it is larger than the preset. For example, a 1000x600 request (doubled area
            // 1200000) with a 1280x800 source (1024000) yields 1280x800.
            if (originalResolutionX * originalResolutionY > 0 && originalResolutionX * originalResolutionY < 2 * requestedResolutionX * requestedResolutionY 
                && streamFormat == Gardalor.Config.VideoStreamFormats.JPEG_Mjpeg)
            {
                gResolution.Height = originalResolutionY; gResolution.Width = originalResolutionX; gResolution.Type = ResolutionTypes.RawSource;
            }
            return gResolution;
        }
    }
}
