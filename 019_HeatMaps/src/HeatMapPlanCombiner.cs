using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Gardalor.Config;
using ImagingPoint = System.Drawing.Point;
using WindowsPoint = System.Windows.Point;

/// <summary>
/// Класс для обработки изображений.
/// </summary>
public static class HeatMapPlanCombiner
{
    #region константы
    /// <summary>
    /// Порог прозрачности для полной прозрачности тепловой карты.
    /// При больших значениях тепловая карта будет становится едва видимой или невидимой.
    /// Этот параметр не связан с программной прозрачностью элементов и зависит только от тепловой карты и количества наложений.
    /// Чем больше камер - тем больше значение этого параметра нужно. 
    /// </summary>
    private const byte CutOffTransparency = 102; 
    #endregion

    #region объединить тепловые карты с планом

    /// <summary>
    /// Метод рассчитывает на основе полноэкранных тепловых карт изображение для размещения на плане.
    /// </summary>
    /// <param name="plan">Выбранный план.</param>
    /// <param name="hmBmps">Тепловые карты, полноэкранные, которые нужно совместить.</param>
    /// <returns>Изображение для размещения на плане.</returns>
    public static Bitmap CombineHeatMapImagesWithPlan(Gardalor.Config.Plan plan, Dictionary<Guid, Bitmap> hmBmps)
    {
        if (plan == null)
            return null;

        // Each call loads a new plan bitmap, and the method draws on it and returns it. The caller
        // owns the result.
        Bitmap planBmp = GetPlanBitmap(plan);
        if (planBmp == null)
        {
            AppLogger.Display("Не удалось загрузить изображение плана для размещения тепловой карты");
            return null;
        }

        List<Bitmap> hmBmpsOnCameraFoVOnly = new List<Bitmap>();
   
        // A channel that is missing from the plan, or has no field of view, is skipped without
        // notice.
        foreach (KeyValuePair<Guid, Bitmap> hm in hmBmps)
        {
            Bitmap hmBmpOnCameraFoVOnly = TransformHmToCameraFieldOfView(plan, planBmp, hm.Key, hm.Value);
            if (hmBmpOnCameraFoVOnly != null)
                hmBmpsOnCameraFoVOnly.Add(hmBmpOnCameraFoVOnly);
        }

        // Returns null when nothing projected or a layer is larger than the plan. In that case the
        // loaded plan bitmap is not returned.
        Bitmap combinedBmp = CombineImage(planBmp, hmBmpsOnCameraFoVOnly);
        if (combinedBmp == null)
            planBmp.Dispose();
        planBmp = combinedBmp;

        // Only the projected copies are disposed. The input bitmaps in hmBmps still belong to the
        // caller.
        DisposeBitmaps(hmBmpsOnCameraFoVOnly);

        return planBmp;
    }

    /// <summary>
    /// Очищает набор промежуточных изображений тепловых карт, переданных в <see cref="CombineImage"/>. План не очищается.
    /// </summary>
    /// <param name="bmps">Набор автоматически созданных изображений, которые нужно "прибрать".</param>
    public static void DisposeBitmaps(List<Bitmap> bmps)
    {
        if (bmps != null)
            foreach (Bitmap bmp in bmps)
                bmp.Dispose();
    }

    /// <summary>
    /// Совмещает несколько изображениий между собой с постоянной полупрозрачностью. Рассчитано на любое количество слоёв.
    /// </summary>
    /// <param name="planBmp">Изображение плана.</param>
    /// <param name="bmpsOnCameraFoVOnly">Набор изображений для прорисовывания их на плане.</param>
    /// <returns>Изображение плана, совмещённого с остальными слоями.</returns>
    private static Bitmap CombineImage(Bitmap planBmp, List<Bitmap> bmpsOnCameraFoVOnly)
    {
        if (planBmp == null || bmpsOnCameraFoVOnly == null || bmpsOnCameraFoVOnly.Count == 0)
            return null;

        int width = 0;
        int height = 0;
        foreach (Bitmap bmp in bmpsOnCameraFoVOnly)
        {
            int imageWidth = bmp.Size.Width;
            int imageHeight = bmp.Size.Height;
            if (imageWidth > width) width = imageWidth;
            if (imageHeight > height) height = imageHeight;
        }

        // Layers are drawn from the plan origin at their own size, so anything larger than the
        // plan is rejected.
        if (width > planBmp.Size.Width || height > planBmp.Size.Height)
            return null;

        Bitmap compositeHeatMap = new Bitmap(width, height);

        //Цикл для укладывания изображений для обработки совмещения накладывающихся тепловых карт, если такие имеются
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Overlapping layers are averaged per channel, not alpha-blended. For example, red
                // (255,0,0) and blue (0,0,255) give (127,0,127).
                List<Color> pixels = new List<Color>();
                foreach (Bitmap bmp in bmpsOnCameraFoVOnly)
                {
                    if (x >= bmp.Size.Width) continue;
                    if (y >= bmp.Size.Height) continue;

                    Color pixel = bmp.GetPixel(x, y);
                    
                    //проверка на прозрачность тепловой карты
                    if (pixel.A <= 10) continue;

                    pixels.Add(pixel);
                }
                
                //обработка пикселей для совмещения на одной координате
                int r = 0;
                int g = 0;
                int b = 0;
                int alpha = 0;
                int count = pixels.Count;
                foreach (Color pixel in pixels)
                {
                    r += pixel.R;
                    g += pixel.G;
                    b += pixel.B;
                }
                if (pixels.Count > 0)
                {
                    r /= count;
                    g /= count;
                    b /= count;

                    //Прозрачность совмещённых тепловых полей постоянна и не зависит от количества наложений.
                    alpha = CutOffTransparency;
                }

                Color val = Color.FromArgb(alpha, r, g, b);
                compositeHeatMap.SetPixel(x, y, val);
            }
        }

        Rectangle imageRectangle = new Rectangle(0, 0, compositeHeatMap.Size.Width, compositeHeatMap.Size.Height);

        //Рисуем полученное "сведённое" изображение тепловых карт на плане без разрывов в цветовых переходах
        using (Graphics gr = Graphics.FromImage(planBmp))        
        {
            // The composite is drawn once, so overlapping regions blend with the plan only a
            // single time.
            gr.DrawImage(compositeHeatMap, imageRectangle);
        }
        compositeHeatMap.Dispose();
        return planBmp;
    }

    /// <summary>
    /// Возвращает изображение тепловой карты в соответствии с размерами и положения нескольких координат видимости камер на плане.
    /// </summary>
    private static Bitmap TransformHmToCameraFieldOfView(Gardalor.Config.Plan plan, Bitmap planImage, Guid channelId, Bitmap heatMapImage)
    {
        if (plan == null)
            return null;

        List<PlansCamera> cameras = plan.cameras;
        if (cameras == null)
            return null;

        PlansCamera plansCamera = cameras.Find(item => item.channel_id == channelId);
        if (plansCamera == null)
            return null;

        CameraFieldOfView hmCameraPlayerFoV = plansCamera.CameraFieldOfView;  //координаты видимости камеры на плане
        if (hmCameraPlayerFoV == null)
            return null;

        return TransformHmToCameraFieldOfView(planImage, heatMapImage, hmCameraPlayerFoV.TopLeftPoint, hmCameraPlayerFoV.TopRightPoint, hmCameraPlayerFoV.BottomRightPoint,
                                            hmCameraPlayerFoV.BottomLeftPoint);
    }

    /// <summary>
    /// Метод рассчитывает изображение тепловой карты на основании размера плана и положения на нём видимости камеры.
    /// </summary>
    /// <param name="planImage">Изображение плана (эталонное).</param>
    /// <param name="heatMapImage">Изображение полноэкранной тепловой карты с камеры.</param>
    /// <param name="topLeft">Координата угла </param>
    private static Bitmap TransformHmToCameraFieldOfView(Bitmap planImage, Bitmap heatMapImage, WindowsPoint topLeft, WindowsPoint topRight, WindowsPoint bottomRight,
        WindowsPoint bottomLeft)
    {
        if (planImage == null || heatMapImage == null)
            return null;
        // Corner coordinates are truncated to whole pixels.
        ImagingPoint tl = new ImagingPoint((int)topLeft.X, (int)topLeft.Y);
        ImagingPoint tr = new ImagingPoint((int)topRight.X, (int)topRight.Y);
        ImagingPoint bl = new ImagingPoint((int)bottomLeft.X, (int)bottomLeft.Y);
        ImagingPoint br = new ImagingPoint((int)bottomRight.X, (int)bottomRight.Y);

        return PerspectiveTransformer.ImaginaryTransform(heatMapImage, tl, tr, bl, br);
    }
    #endregion

    #region получить тепловые карты по ID камер

    /// <summary>
    /// Возвращает битмап плана для заданного плана.
    /// </summary>
    /// <param name="plan">План.</param>
    /// <returns>Битмап.</returns>
    private static Bitmap GetPlanBitmap(Gardalor.Config.Plan plan)
    {
        if (plan == null)
            return null;

        byte[] imageBuffer = null;
        try
        {
            // A failure to read from the server is logged and falls through to the local cached
            // copy.
            imageBuffer = PluginRuntime.Settings.CreatePluginHostFabric().CreatePluginConfigDataService().GetPlan(plan.ImageId);
        }
        catch (Exception ex)
        {
            AppLogger.Handle(ex, "Тепловые карты. Не удалось считать план с сервера.");
        }

        if (imageBuffer == null)
        {
            string clientPath = Path.Combine(PluginRuntime.CommonUtility.ClientPlansImagesPath, AppHost.Config.Id.ToString(), plan.ImageId.ToString());
            if (!File.Exists(clientPath))
            {
                return null;
            }
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(clientPath);
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            return BitmapImageToBitmap(bitmapImage);
        }
        System.Windows.Media.Imaging.BitmapImage bitImage = new System.Windows.Media.Imaging.BitmapImage();
        bitImage.BeginInit();
        // The stream is not disposed here. With OnLoad its data is already decoded by EndInit.
        bitImage.StreamSource = new MemoryStream(imageBuffer);
        bitImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bitImage.EndInit();
        return BitmapImageToBitmap(bitImage);

    }

    /// <summary>
    /// Возвращает раскладку по id камер.
    /// </summary>
    /// <param name="channelIds">ID каналов для поиска раскладки.</param>
    /// <returns>Раскладка.</returns>
    public static Gardalor.Config.Plan GetPlan(List<Guid> channelIds)
    {
        if (channelIds == null || channelIds.Count == 0)
            return null;

        List<Gardalor.Config.Plan> plans = AppHost.Config.Plans;

        if (plans == null || plans.Count == 0)
            return null;

        for (int i = 0; i < plans.Count; i++)
        {
            // Returns the first plan that contains every requested channel, not the best match. A
            // plan with null cameras is skipped.
            if (plans[i].cameras == null)
                continue;
            List<Guid> channelsOnPlan = plans[i].cameras.Select(o => o.channel_id).ToList();
            bool allDevicesOnPlan = channelIds.All(channelsOnPlan.Contains);
            
            if (allDevicesOnPlan)
                return plans[i];
        }

        return null;
    }

    /// <summary>
    /// Метод рассчитывает набор камер на плане, для которых требуется создать тепловые карты.
    /// </summary>
    /// <param name="plan">Выбранный план.</param>
    /// <param name="channelsWithHeatMaps">Камеры event области.</param>
    /// <returns>Набор id камер на плане, для которых есть event области.</returns>
    public static List<Guid> GetChannelsOnPlan(Gardalor.Config.Plan plan, List<Guid> channelsWithHeatMaps)
    {
        if (channelsWithHeatMaps == null || channelsWithHeatMaps.Count == 0)
            return null;

        // The result follows the plan's camera order. A null plan throws here.
        List<Guid> channelsOnPlan = plan.cameras.Select(o => o.channel_id).ToList();

        List<Guid> result = channelsOnPlan.Where(channelsWithHeatMaps.Contains).ToList();

        return result;
    }

    /// <summary>
    /// Конвертирует объект класса BitmapImage в Bitmap.
    /// </summary>
    /// <param name="bitmapImage">Объект для конвертации.</param>
    /// <returns>Результирующий Bitmap.</returns>
    private static Bitmap BitmapImageToBitmap(System.Windows.Media.Imaging.BitmapImage bitmapImage)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            System.Windows.Media.Imaging.BmpBitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder
            {
                Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage)}
            };

            enc.Save(stream);

            // The outer copy detaches the result from the stream, which GDI+ needs to stay alive
            // for as long as a Bitmap created from it is used. The inner bitmap is disposed after the copy.
            Bitmap bmp;
            using (Bitmap inner = new Bitmap(stream))
                bmp = new Bitmap(inner);

            return bmp;
        }
    }        
    #endregion
}
