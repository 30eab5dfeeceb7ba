using System.Drawing;
using System.IO;
using Gardalor;

public static class ImageProcessingUtilities
{
    /// <summary>
    /// Сжатие изображения
    /// </summary>
    /// <param name="imageData">Входное изображение</param>
    /// <param name="widthScale">Доля по ширине (2 - сжать в 2 раза по оси ширины)</param>
    /// <param name="heightScale">Доля по высоте (2 - сжать в 2 раза по оси высоты)</param>
    /// <returns></returns>
    public static ImageData ResizeImageDataLazy(ImageData imageData, int widthScale, int heightScale)
    {
        // Each factor is rounded to an even number, at least 1. Example: height 480 and
        // heightScale 4 give 480 / 4 = 120, Round(60.5) = 60 (round half to even), so the factor
        // is 120. A height of 121 gives Round(61) = 61, so the factor is 122. A result of 0
        // becomes 0, which Max lifts to 1.
        var heightFactor = imageData.Size.Height / heightScale;
            var heightFactorWholeNamber = System.Math.Max(1, System.Convert.ToInt32(System.Math.Round(heightFactor / 2.0 + 0.5) * 2)); // Кратность 2х
                        var widthFactor = imageData.Size.Width / widthScale;
            var widthFactorWholeNamber = System.Math.Max(1, System.Convert.ToInt32(System.Math.Round(widthFactor / 2.0 + 0.5) * 2)); // Кратность 2х
        // The output size is the source size divided by the factor, not by the scale. With 480 and
        // a factor of 120, the output height is 4, close to heightScale.
        var size = new System.Drawing.Size()
        {
            Width = imageData.Size.Width / widthFactorWholeNamber,
            Height = imageData.Size.Height / heightFactorWholeNamber
        };
        var result = imageData.ResizeLazy(size, IppScaleQuality.Default);
        return result;
    }

    //Перевод RGB в оттенки серого
    public static byte[] ToGray(ImageData imageData)
    {
        var width = imageData.Size.Width;
        var height = imageData.Size.Height;
        var num_pixel = width* height;

        var byte_rgb = imageData.Data;
        var byte_grey = new byte[num_pixel];

        // Перевод RGB в grey
        for (int i = 0; i < num_pixel; ++i)
        {
            // This expects packed 3-byte pixels in B, G, R order with no row padding, so R is at k
            // + 2. Padded rows would shift later pixels.
            int k = 3 * i;
            // The weights sum to 1, so the value stays within 0..255 and the cast truncates the
            // fraction.
            byte_grey[i] = (byte)(0.299 * byte_rgb[k + 2] + 0.587 * byte_rgb[k + 1] + 0.114 * byte_rgb[k + 0]);
        }
        return byte_grey;
    }

    //Перевод imageData в bitmap
    public static Bitmap ToBitmap(ImageData imageData)
    {
        var byte_data = imageData.Data;
        var height = imageData.Size.Height;
        var width = imageData.Size.Width;
        var result = BitmapFactory.CreateBitmapFromByteArray(width, height, byte_data);
        return result;
    }

    //Копирования данных из imageData в новый объект
    public static ImageData Copy(ImageData inputImageData)
    {
        var result = new ImageData();
        result.BitPerPixel = inputImageData.BitPerPixel;
        result.Size = inputImageData.Size;
        result.Stride = inputImageData.Stride;
        result.Timestamp = inputImageData.Timestamp;

        var data = inputImageData.Data;
        var width = inputImageData.Size.Width;
        var height = inputImageData.Size.Height;
        // The pixel bytes are rebuilt through ArrayCopyExtendRows with 3 channels instead of
        // sharing the source array, so changes to the copy don't reach the input.
        result.Data = ImageChannelConverter.ArrayCopyExtendRows(width, height, data, 3);
        return result;
    }

    /// <summary>
    /// Вывод текстового документа данных
    /// </summary>
    /// <param name="records_original">Входной записанный массив</param>
    /// <param name="records">Входной записанный массив</param>
    /// <param name="file_name">Имя файла</param>
    /// <param name="folder">Путь к файлу</param>
    public static void RecordData(double[] records_original, double[] records, string file_name, string folder)
    {
        var number_of_records = records_original.Length;

        // Plain concatenation, so folder must end with a path separator. An existing file is
        // overwritten.
        var file_path = folder + file_name;

        using (StreamWriter sw = new StreamWriter(file_path))
        {
            // The loop runs over records_original, so records must be at least as long.
            for (int i = 0; i < number_of_records; i++)
            {

                sw.WriteLine(System.Convert.ToString(i)  + "; "
                            + System.Convert.ToString(records_original[i]) + "; "
                            + System.Convert.ToString(records[i])); 
            }
        }
    }

    /// <summary>
    /// Пороговое сглаживание графика затухания яркости фона
    /// </summary>
    /// <param name="array">Входной записанный массив</param>
    /// <returns>Сглаженный массив</returns>
    public static double[] MakingHardLimiter(double[] array)
    {
        var array_length = array.Length;
        var result = new double[array_length];

        for (int i = 0; i < array_length; ++i)
        {
            // Only magnitudes in [2, 20] are kept. Smaller values are treated as noise and larger
            // ones as spikes, and both become 0 before smoothing.
            if (System.Math.Abs(array[i]) < 2.0 || System.Math.Abs(array[i]) > 20.0)
            {
                result[i] = 0.0;
            }
            else {
                result[i] = array[i];
            }
        }

       // A half-width of 4 averages up to 9 samples.
       var result_1 = ImageProcessingUtilities.Botsun(result, 4);
        return result_1;
    }

    /// <summary>
    /// Сглаживание скользящим средним
    /// </summary>
    /// <param name="array">Массив входных данных</param>
    /// <param name="k_av">Количество сглаживания</param>
    /// <returns>Выходное сглаженное одномерный массив</returns>
    public static double[] Botsun(double[] array, int k_av)
    {
        var array_length = array.Length;
        var result = new double[array_length];

        for (int i = 0; i < array_length; ++i)
        {
            result[i] = 0.0;
            // The window is clipped at both ends, and the divisor shrinks with it. With k_av 4 and
            // i = 0, samples 0..4 are averaged over 5. An empty array returns an empty array.
            int botk = i - k_av > 0 ? i - k_av : 0;
            int topk = i + k_av < array_length ? i + k_av : array_length - 1;
            double k_thr = 1.0 / (topk - botk + 1);
            

            for (int j = botk; j < topk + 1; ++j) 
            { result[i] = result[i] + array[j] * k_thr; }

        }
       return result;
    }

    /// <summary>
    /// This gives the same centred moving average as Botsun, summed in three parts around i.
    /// </summary>
    public static double[] Sglazhivanie(double[] array, int k_av)
    {
        var array_length = array.Length;
        var result = new double[array_length];

        for (int i = 0; i < array_length; ++i)
        {
            result[i] = 0.0;
            int botk = i - k_av > 0 ? i - k_av : 0;
            int topk = i + k_av < array_length ? i + k_av : array_length - 1;
           
            for (int j = botk; j < i; ++j)
            {
                double k_thr_bot = 1.0 / (topk - botk + 1);
                result[i] = result[i] + k_thr_bot * array[j];
            }

            result[i] = result[i] + array[i] / (topk - botk + 1);

            for (int j = i + 1; j < topk + 1; ++j)
            {
                double k_thr_top = 1.0 / (topk - botk + 1);
                result[i] = result[i] + k_thr_top * array[j];
            }
        }
        return result;
    }

    /// <summary>
    /// Вывод текстового документа данных количества вошедших, вышедших и ушедших (автоматически)
    /// </summary>
    /// <param name="numInput">Входное количество вошедщих</param>
    /// <param name="numOutput">Входное количество вышедших</param>
    /// <param name="num_bottom">Входное количество ушедщих автоматически</param>
    /// <param name="num_up">Входное количество ушедщих автоматически</param>
    public static void GetRecordOfPeople(int numInput, int numOutput, int num_bottom, int num_up)
    {
        string file_name = @"D:\CustomersCounter\data\NumOfPeople.txt";
        // The file is opened in append mode, so each call adds one line: the num_up + num_bottom
        // total first, then entries, then exits.
        using (StreamWriter sw = new StreamWriter(file_name, true))
        {

            sw.WriteLine(System.Convert.ToString(num_up + num_bottom) + "; "
                         + System.Convert.ToString(numInput) + "; "
                         + System.Convert.ToString(numOutput));
        }
    }

    public static string TimeToString(string value, int i, string format)
    {

        var result = value;

        // This pads i to six digits. For example, "f", 42 and ".png" give "f000042.png".
        if (i < 10)
        {
            result = value + "00000" + System.Convert.ToString(i) + format;
        }

        if ((i > 9) & (i < 100))
        {
            result = value = value + "0000" + System.Convert.ToString(i) + format;
        }

        // For i below 0 or at least 100000 no branch matches, and value comes back without i or
        // format.
        if ((i > 99) & (i < 1000))
        {
            result = value + "000" + System.Convert.ToString(i) + format;
        }

        if ((i > 999) & (i < 10000))
        {
            result = value + "00" + System.Convert.ToString(i) + format;
        }

        if ((i > 9999) & (i < 100000))
        {
            result = value + "0" + System.Convert.ToString(i) + format;
        }

        return result;
    }

    /// <summary>
    /// Выбивание 0-ой строки и затирание последней (было нужно для записи фона за 2 мин. -200фр)
    /// </summary>
    /// <param name="array">Входной записанный массив</param>
    /// <param name="array_length">Длина входного массива</param>
    /// <param name="max_lengthPassage">Длина массива</param>
    public static void DropBackgroundData<T>(ref T[,] array, int array_length, int max_lengthPassage)
    {   
        // До max_length - 1, из-за смещения имеет место выбивание первого элемента
        System.Array.Copy(array, array_length, array, 0, array_length * (max_lengthPassage - 1));
        // Последний ряд затирается нулями (он уже есть в предыдущем ряде)
        System.Array.Clear(array, array_length * (max_lengthPassage - 1), array_length); 
    }
}
