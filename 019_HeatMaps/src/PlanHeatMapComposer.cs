/*
 * Builds a floor-plan image with camera heat maps laid over it. ComposeHeatMapOnPlan loads the
 * plan image from the host service or, failing that, from its file. For each camera it then looks
 * up the field-of-view corners on the plan and warps that camera's heat map into them.
 * FusionLayers averages the warped maps pixel by pixel into one semi-transparent layer and draws
 * that layer onto the plan bitmap in place, so the returned bitmap is the plan bitmap itself and
 * the caller owns it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.Config;
using MacroscopSDK.PluginHost;
using Plan = Gardalor.Config.Plan;

public static class PlanHeatMapComposer
{
    /// <summary>
    /// Alpha given to every fused pixel that received at least one contribution; pixels with none
    /// stay fully transparent.
    /// </summary>
    private const byte FusedAlpha = 102;
    /// <summary>
    /// формирует изображение по плану со вставленными тепловыми картами.
    /// </summary>
    /// <param name="planDescription"> IPlanDescription </param>
    /// <param name="heatMaps">Список тепловых карт</param>
    /// <returns>Изображение для вставки в выгрузку</returns>
    public static Bitmap ComposeHeatMapOnPlan(IPlanDescription planDescription, Dictionary<Guid, Bitmap> heatMaps)
    {
        // если планов нет - выходим
        if (planDescription == null)
        {
            return null;
        }

        //если не удалось загрузить план - выходим.
        Bitmap planBitmap = Plan_C_Guid_Bitmap(planDescription);
        if (planBitmap == null)
        {
            LogHelper.LogError(@"Не удалось загрузить изображение плана для размещения тепловой карты");
            return null;
        }

        //если нет тепловых карт - выходим.
        List<Bitmap> listWithMaps = new List<Bitmap>();
        foreach (KeyValuePair<Guid, Bitmap> keyValuePair in heatMaps)
        {
            // Cameras absent from the plan, or without a field of view, return null and are left
            // out.
            Bitmap bitmap = Heatmap_on_plan(planDescription, planBitmap, keyValuePair.Key, keyValuePair.Value);
            if (bitmap != null)
            {
                listWithMaps.Add(bitmap);
            }
        }

        // On success this is planBitmap with the layer drawn on it, so the plan must stay alive;
        // on null it is released here.
        Bitmap composed = FusionLayers(planBitmap, listWithMaps);
        if (composed == null)
        {
            planBitmap.Dispose();
        }
        // Only the warped copies are disposed here; the bitmaps in heatMaps stay with the caller.
        DisposeBitmaps(listWithMaps);
        return composed;
    }

    public static void DisposeBitmaps(List<Bitmap> bitmaps)
    {
        if (bitmaps != null)
        {
            foreach (Bitmap bitmap in bitmaps)
            {
                // освободить память
                bitmap.Dispose();
            }
        }
    }


    /// <summary>
    /// Returns null when there is nothing to fuse or when any map exceeds the plan in either
    /// dimension; otherwise it draws on planBitmap and returns it.
    /// </summary>
    private static Bitmap FusionLayers(Bitmap planBitmap, List<Bitmap> heatMaps)
    {
        // входные данные
        if (planBitmap == null || heatMaps == null || heatMaps.Count == 0)
        {
            return null;
        }

        // найдем максимальные по ширине и высоте тепловые карты
        int maxWidth = 0;
        int maxHeight = 0;
        foreach (Bitmap heatMap in heatMaps)
        {
            int width = heatMap.Size.Width;
            int height = heatMap.Size.Height;
            if (width > maxWidth)
            {
                maxWidth = width;
            }
            if (height > maxHeight)
            {
                maxHeight = height;
            }
        }

        // если скомбинированые тепловые карты превышают по размерам план, дальнейший расчет бессмыслен.
        if (maxWidth > planBitmap.Size.Width || maxHeight > planBitmap.Size.Height)
        {
            return null;
        }

        // создадим битмап максимально возможного размера, относительно размеров тепловых карт.
        Bitmap fused = new Bitmap(maxWidth, maxHeight);
        for (int y = 0; y < maxHeight; y++)
        {
            for (int x = 0; x < maxWidth; x++)
            {
                //тут перебор тепловых карт по одному пикселю
                List<Color> pixelColors = new List<Color>();
                foreach (Bitmap heatMap in heatMaps)
                {
                    //если текущие координаты (по x и по y) за пределами битмапа - пропускаем
                    if (x >= heatMap.Size.Width)
                    {
                        continue;
                    }

                    if (y >= heatMap.Size.Height)
                    {
                        continue;
                    }

                    Color pixel = heatMap.GetPixel(x, y);
                    // An alpha of 10 or less counts as empty, so transparent areas from the
                    // threshold or the warp don't pull the average toward black.
                    if (pixel.A <= 10)
                    {
                        continue;
                    }

                    pixelColors.Add(pixel);
                }

                //смешивание слоев по среднему арифметическому.
                int red = 0;
                int green = 0;
                int blue = 0;
                int alpha = 0;
                int count = pixelColors.Count;
                foreach (Color color in pixelColors)
                {
                    red += color.R;
                    green += color.G;
                    blue += color.B;
                }

                // тут вычисляем среднее значение
                if (pixelColors.Count > 0)
                {
                    // This is an unweighted mean that ignores each input's alpha: reds of 200 and
                    // 100 give 150, and integer division truncates.
                    red /= count;
                    green /= count;
                    blue /= count;
                    alpha = FusedAlpha;
                }

                // тут формируем цвет из полученных и записываем в ячеку битмапа
                Color fusedColor = Color.FromArgb(alpha, red, green, blue);
                fused.SetPixel(x, y, fusedColor);
            }
        }

        // наложим получившиеся карты на изображении плана
        System.Drawing.Rectangle fusedRect = new System.Drawing.Rectangle(0, 0, fused.Size.Width, fused.Size.Height);
        // Drawing onto planBitmap changes the caller's plan image directly, not a copy.
        using (System.Drawing.Graphics graphics = Graphics.FromImage(planBitmap))
        {
            graphics.DrawImage(fused, fusedRect);
        }
        // освобождаем использованные ресурсы
        fused.Dispose();
        return planBitmap;
    }

    private static Bitmap Heatmap_on_plan(IPlanDescription planDescription, Bitmap planBitmap, Guid inGuid, Bitmap inBitmap)
    {
        // Find returns the first camera whose channel_id equals the heat map's key.
        PlanHeatMapComposer.CameraIdFilter filter = new PlanHeatMapComposer.CameraIdFilter();
        filter.CameraId = inGuid;
        if (planDescription == null)
        {
            return null;
        }

        List<PlansCamera> cameras = (planDescription.GetSource() as Plan).cameras;
        if (cameras == null)
        {
            return null;
        }

        PlansCamera planr = cameras.Find(filter.MatchesCamera);
        if (planr == null)
        {
            return null;
        }

        CameraFieldOfView fieldOfView = planr.CameraFieldOfView;
        if (fieldOfView == null)
        {
            return null;
        }

        // The four corners come from the camera's field of view as placed on the plan.
        Bitmap result = PlanWithHeatMapToBitmap(planBitmap, inBitmap, fieldOfView.TopLeftPoint, fieldOfView.TopRightPoint, fieldOfView.BottomRightPoint, fieldOfView.BottomLeftPoint);
        return result;
    }

    private static Bitmap PlanWithHeatMapToBitmap(Bitmap planBitmap, Bitmap heatMap, System.Windows.Point topLeft, System.Windows.Point topRight, System.Windows.Point bottomRight, System.Windows.Point bottomLeft)
    {
        if (planBitmap == null || heatMap == null)
        {
            return null;
        }

        // Corners are truncated to whole pixels, so 12.8 becomes 12.
        System.Drawing.Point topLeftPoint = new System.Drawing.Point((int)topLeft.X, (int)topLeft.Y);
        System.Drawing.Point topRightPoint = new System.Drawing.Point((int)topRight.X, (int)topRight.Y);
        System.Drawing.Point bottomRightPoint = new System.Drawing.Point((int)bottomRight.X, (int)bottomRight.Y);
        System.Drawing.Point bottomLeftPoint = new System.Drawing.Point((int)bottomLeft.X, (int)bottomLeft.Y);
        // Transform receives the bottom-left corner before the bottom-right one.
        return PerspectiveTransform.Transform(heatMap, topLeftPoint, topRightPoint, bottomLeftPoint, bottomRightPoint);
    }

    private static Bitmap Plan_C_Guid_Bitmap(IPlanDescription planDescription)
    {
        if (planDescription == null)
        {
            return null;
        }

        // The host's config service is tried first; any exception is logged and treated as no
        // data, which falls back to the local image file.
        byte[] planData = null;
        try
        {
            planData = PluginContext.Host.CreatePluginHostFabric().CreatePluginConfigDataService().GetPlan(planDescription.ImageId);
        }
        catch (Exception ex)
        {
            LogHelper.LogException(ex, "Тепловые карты. Не удалось считать план с сервера.");
        }
        if (planData == null)
        {
            string imageFilePath = planDescription.GetFullPathToImage();
            // With neither server data nor an existing file there is no plan, and the caller logs
            // that failure.
            if (!File.Exists(imageFilePath))
            {
                return null;
            }

            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri(imageFilePath);
            // OnLoad decodes the image during EndInit, so the file or stream is no longer needed
            // after that.
            bi3.CacheOption = BitmapCacheOption.OnLoad;
            bi3.EndInit();
            return ConvertToBitmap(bi3);
        }

        BitmapImage bi4 = new BitmapImage();
        bi4.BeginInit();
        bi4.StreamSource = new MemoryStream(planData);
        bi4.CacheOption = BitmapCacheOption.OnLoad;
        bi4.EndInit();
        return ConvertToBitmap(bi4);
    }

    /// <summary>
    /// Returns the requested ids that appear on the plan, in the plan's camera order, or null for a
    /// null or empty request; an id listed twice on the plan appears twice in the result.
    /// </summary>
    public static List<Guid> FilterCamerasOnPlan(IPlanDescription planDescription, List<Guid> cameraIds)
    {
        if (cameraIds == null || cameraIds.Count == 0)
        {
            return null;
        }

        return (from x in (from camera in (planDescription.GetSource() as Plan).cameras select camera.channel_id).ToList() where cameraIds.Contains(x) select x).ToList();
    }

    private static Bitmap ConvertToBitmap(BitmapImage image)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            // Re-encoding as BMP moves the WPF image into a stream that GDI+ can read.
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(image));
            enc.Save(stream);

            // The outer copy detaches the result from the stream, since GDI+ requires a
            // stream-based Bitmap's stream to stay open; the intermediate bitmap is disposed once copied.
            using (Bitmap intermediate = new Bitmap(stream))
            {
                return new Bitmap(intermediate);
            }
        }
    }

    /// <summary>
    /// Holds the id to match so that its method can serve as the predicate for List.Find.
    /// </summary>
    private sealed class CameraIdFilter
    {
        public Guid CameraId;
        internal bool MatchesCamera(PlansCamera item)
        {
            return (item.channel_id == CameraId);
        }
    }
}
