using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Детектор угловых точек (детектор Харриса)
/// </summary>
public class CornerFeatureExtractor
{
    private const int KernelRadius = 2;                      // Радиус ядра сглаживания
    private const int KernelSize = 5;                      // Размер окна сглаживания детектора Харриса
    private const double Sigma = 1.2;             // Сигма детектора
    private const double Epsilon = 1e-3;            // Отсечение деления на 0
    private const double RatioThreshold = 0.3;             // Отсечка заведомо не углов
    private const double GradientThreshold = 30;               // Отсечка по заведомому изменению
    private const double GradientThresholdSquared = GradientThreshold * GradientThreshold;   // Перевод в градиент
    private const int FilterMargin = 4;                      // Фильтрация ограничивающего прямоугольника
    private const int IndexXY = 2;                      // Для индексации массива производных по направлениям

    /// <summary>
    /// Типы производных, которые используются в вычислениях
    /// </summary>
    private enum Direction
    {
        DirXX = 0,
        DirYY = 1,
        DirXY = 2,
        COUNT = 3
    }
    private const int IndexYY = 1;
    private const int IndexXX = 0;
    private readonly double[][] derivatives;       // Произведения производных по яркости
    private int allocatedSize = -1;       // Размер выделенной памяти
    private const int DerivativeCount = (int)Direction.COUNT;           // Количество производных
    private static double[] gaussKernel;       // Ядро сглаживания
    private readonly double[] responses;       // Отклик детектора по пикселям
    static CornerFeatureExtractor()
    {
        BuildGaussKernel();
    }

    private static void BuildGaussKernel()
    {
        // 25 entries: the 5x5 window, row by row, matching the order Smooth reads them in.
        gaussKernel = new double[25];
        // Гауссиана 5x5
        int index = 0;
        double sum = 0;      // Общая сумма для нормировки
        for (int dy = -KernelRadius; dy <= KernelRadius; dy++)
        {
            for (int dx = -KernelRadius; dx <= KernelRadius; dx++)
            {
                sum += gaussKernel[index] = Math.Exp(-(dx * dx + dy * dy) / (2.0 * Sigma * Sigma)) / 
                    (Math.Sqrt(2.0* Math.PI) * Sigma);
                index++;
            }
        }
        // Нормировка
        index = 0;
        for (int row = -KernelRadius; row <= KernelRadius; row++)
        {
            for (int column = -KernelRadius; column <= KernelRadius; column++)
            {
                // After this the weights sum to 1, so the constant factor before it has no effect.
                gaussKernel[index] /= sum;
                index++;
            }
        }
    }
    public CornerFeatureExtractor(ImageData image)
    {
        derivatives = new double[DerivativeCount][];
        sourceImage = image;
        responses = new double[image.Size.Width * image.Size.Height];       // По количеству пикселей
        EnsureCapacity();      // Выделяем строительные блоки
    }

    private void EnsureCapacity(int size = 0)
    {
        // Grows only, never shrinks; the buffers are reused across calls.
        if (size <= allocatedSize) return;

        allocatedSize = size;
        for (int direction = 0; direction < DerivativeCount; direction++)
            derivatives[direction] = new double[allocatedSize];
    }

    /// <summary>
    /// Считает отклик детектора, отдаёт индексы угловых точек.
    /// </summary>
    public List<int> FindCornerPoints(Rectangle area)
    {
        ComputeResponses(area);
        int width = sourceImage.Size.Width;
        int height = sourceImage.Size.Height;
        // Границы обработки без краёв
        int left = Math.Max(area.Left, 1);
        // One-pixel border is excluded so the row above and below and the left neighbour stay
        // inside the image.
        int right = Math.Min(area.Right - 1, width - 2);    
        int top = Math.Max(area.Top, 1);
        int bottom = Math.Min(area.Bottom - 1, height - 2);    
        // Отметки кандидатов, 1 байт на пиксель
        var isCandidate = new bool[width * height];
        // Первый проход - обнаружение локальных максимумов
        var candidates = new List<int>(area.Width * area.Height);
        // Scans each row as runs of rise and fall; a peak is where a rise turns into a fall.
        for (int row = top; row < bottom; row++)
        {
            int column = left;        // Колонка
            int index = row * width + left;  // Индекс в массиве
            double previous, current;
            // Предварительная инициализация
            previous = responses[index - 1];
            current = responses[index];
            while (column <= right)
            {
                while (current <= previous && column <= right)
                {
                    previous = current;
                    column++;
                    index++;
                    current = responses[index];
                }
                while (current >= previous && column <= right)
                {
                    previous = current;
                    column++;
                    index++;
                    current = responses[index];
                }
                if (column <= right)
                {
                    // Steps back to the peak, the last position before the fall.
                    index--;
                    column--;
                    // The peak must also beat the pixels directly above and below.
                    if ((previous > responses[index - width]) && (previous > responses[index + width]))
                    {
                        candidates.Add(index);
                        isCandidate[index] = true;
                    }
                }
            }
        }
        // Исключаем те, у которых в окне есть более сильные максимумы
        var result =
            new List<int>(candidates.Count);         
        foreach (int candidate in candidates)
            if (IsLocalMaximum(candidate, isCandidate, responses, sourceImage.Size))
                result.Add(candidate);
        return result;
    }
    private static bool IsLocalMaximum(int index, bool[] isCandidate, double[] values, Size size, int radius = FilterMargin)
    {
        int width = size.Width;
        int height = size.Height;
        int row = index / width;              // Индекс строки
        int column = index % width;              // Индекс колонки
        double value = values[index];             // Решающий критерий для данной точки
        int firstRow = Math.Max(0, row - radius);      // По y
        for (int lastRow = Math.Min(height - 1, row + radius), y = firstRow; y <= lastRow; ++y)
        {
            // Row half width shrinks with distance from the centre row, giving the diamond shape.
            int halfWidth = radius - Math.Abs(y - row);
            int firstColumn = Math.Max(0, column - halfWidth);
            for (int lastColumn = Math.Min(width - 1, column + halfWidth), position = y * width + firstColumn, x = firstColumn; x <= lastColumn; ++x)
            {
                if (isCandidate[position] && values[position] > value) return false;      // Локмакс не самый сильный
                position++;
            }
        }
        return true;
    }

    private ImageData sourceImage;        // Ссылка на входное изображение
    private void ComputeResponses(Rectangle area)
    {
        Array.Clear(responses, 0, responses.Length);
        // Слишком маленькая область
        if (area.Width <= FilterMargin / 2 || area.Height <= FilterMargin / 2) return;

        // Подготовка блоков
        ComputeDerivatives(sourceImage, area);

        // Производные здесь получаются обрезанными на краях, зато не нужно
        // обнулять края, которых всё равно нет в общей эвристике
        // - фильтр принимает пиксели, которые не менялись с предыдущего раза
        var smoothedSize = new Size(Math.Min(sourceImage.Size.Width - (FilterMargin >> 1), area.Right - 1) - Math.Max(1, area.Left) + 1,
            Math.Min(sourceImage.Size.Height - (FilterMargin >> 1), area.Bottom - 1) - Math.Max(1, area.Top) + 1);
        Smooth(derivatives[IndexXX], smoothedSize);
        Smooth(derivatives[IndexYY], smoothedSize);
        Smooth(derivatives[IndexXY], smoothedSize);

        // Сам алгоритм
        int left = Math.Max(1, area.Left);
        int right = Math.Min(sourceImage.Size.Width - (FilterMargin >> 1), area.Right - 1);
        int top = Math.Max(1, area.Top);
        int bottom = Math.Min(sourceImage.Size.Height - (FilterMargin >> 1), area.Bottom - 1);
        unsafe
        {
            int stride = sourceImage.Size.Width;       // Ширина - опорная координата
            fixed (double* xx = derivatives[IndexXX])
            {
                fixed (double* yy = derivatives[IndexYY])
                {
                    fixed (double* xy = derivatives[IndexXY])
                    {
                        int offset = 0;
                        for (int y = top; y <= bottom; y++)       // Без обработки краёв
                        {
                            for (int x = left; x <= right; ++x)
                            {
                                double dxx = xx[offset];
                                double dyy = yy[offset];
                                // Skips weak gradients: the summed squared derivatives must exceed
                                // 30 squared.
                                if (dxx + dyy > GradientThresholdSquared)
                                {
                                    double dxy = xy[offset];
                                    ComputeEigenvalues(dxx, dyy, dxy, out double minEigen, out double maxEigen);
                                    if (maxEigen >= Epsilon)
                                    {
                                        // Eigenvalue ratio is 1 for an ideal corner and near 0 for
                                        // an edge, independent of contrast.
                                        double ratio = minEigen / maxEigen;          // corner, retaining threshold independent of scale of filter
                                        if (ratio > RatioThreshold)
                                        {
                                            int index = y * stride + x;
                                            // Only pixels passing every test are written; others
                                            // stay zero from the clear at the start.
                                            responses[index] = ratio;
                                        }
                                    }
                                }
                                // The offset advances on every pixel, so the buffer is read in the
                                // same packed order ComputeDerivatives wrote.
                                offset++;
                            }
                        }
                    }
                }
            }
        }
    }

    private unsafe void ComputeDerivatives(ImageData image, Rectangle area)
    {
        int size = area.GetArea();
        // Buffers are sized by the whole area, enough for the clipped range written below.
        EnsureCapacity(size);        // Выделяем ячейки памяти
        // Параметры
        int width = image.Size.Width, height = image.Size.Height, stride = image.Stride;
        // Вычисление диапазона - без краёв
        int left = Math.Max(1, area.Left);
        int right = Math.Min(width - (FilterMargin >> 1), area.Right - 1);
        int top = Math.Max(1, area.Top);
        int bottom = Math.Min(height - (FilterMargin >> 1), area.Bottom - 1);
        // Первые производные яркости по x и y, их квадраты и произведение
        fixed (byte* pixels = image.Data)
        {
            fixed (double* xx = derivatives[IndexXX])
            {
                fixed (double* yy = derivatives[IndexYY])
                {
                    fixed (double* xy = derivatives[IndexXY])
                    {
                        // Three bytes per pixel, blue at offset 0 and red at offset 2.
                        int rowOffset = top * stride + left * 3;       // Индекс в байтах
                        double* outXX = xx;
                        double* outYY = yy;
                        double* outXY = xy;
                        for (int y = top; y <= bottom; ++y)
                        {
                            byte* current = pixels + rowOffset;     // Текущая строка
                            rowOffset += stride;
                            byte* above = current - stride;     // Предыдущая строка
                            // Starts one pixel to the left so the first difference in each row has
                            // a predecessor; left is at least 1 for this.
                            byte* leftPixel = current - 3;
                            byte prevR = leftPixel[2];
                            byte prevG = leftPixel[1];
                            byte prevB = leftPixel[0];
                            for (int x = left; x <= right; ++x)      // Пересчёт для каждой байтовой тройки
                            {
                                byte r = current[2];
                                byte g = current[1];
                                byte b = current[0];
                                // Веса каналов для серого
                                // Дифференциал по x
                                double dx = ((double)r - prevR) * RatioThreshold + ((double)g - prevG) * 0.59 + ((double)b - prevB) * 0.11;
                                // Vertical difference against the row above; top is at least 1 so
                                // that row exists.
                                double dy = ((double)current[2] - above[2]) * RatioThreshold + ((double)current[1] - above[1]) * 0.59 + ((double)current[0] - above[0]) * 0.11;
                                // Производные разными слоями
                                *outXX = dx * dx;
                                *outYY = dy * dy;
                                *outXY = dx * dy;
                                ++outXX;
                                ++outYY;
                                ++outXY;
                                prevR = r;
                                prevG = g;
                                prevB = b;
                                current += 3;
                                above += 3;
                            }
                        }
                    }
                }
            }
        }
    }

    private static unsafe void Smooth(double[] data, Size size)
    {
        int width = size.Width;
        int height = size.Height;
        // Стартовый индекс - 2, потому что 2 - это количество отсекаемых пикселей
        // Параметры цикла
        int firstColumn = KernelRadius;
        int firstRow = KernelRadius;
        int lastColumn = width - 1 - KernelRadius;
        int lastRow = height - 1 - KernelRadius;
        // After five kernel columns, this jump reaches the next window row.
        int rowSkip = width - KernelSize;       // Переход на следующую строку окна свёртки
        // Moves from the output pixel to the top-left of its 5x5 window.
        int windowOffset = -KernelRadius * width - KernelRadius;      // Смещение к началу окна свёртки
        // Арифметика указателей
        double[] copy = (double[])data.Clone();
        fixed (double* values = data)
        fixed (double* original = copy)
        {
            fixed (double* kernel = gaussKernel)
            {
                // A 2-pixel border is left unsmoothed; windows read from an unsmoothed copy of
                // the input, so results written in place do not feed later windows.
                for (int y = firstRow; y <= lastRow; ++y)     
                {
                    double* target = values + y * width + firstColumn;   // По строкам, начиная с нужного столбца
                    for (int x = firstColumn; x <= lastColumn; ++x)
                    {
                        double* weight = kernel;       // Ядро свёртки
                        double* source = original + (target - values) + windowOffset;   // Рабочее окно свёртки
                        double sum = 0;      // Промежуточная сумма свёртки 
                        for (int ky = 0; ky < KernelSize; ++ky)      // Операция свёртки окна
                        {
                            for (int kx = 0; kx < KernelSize; ++kx)
                            {
                                sum += (*source) * (*weight);
                                ++source;
                                ++weight;
                            }
                            source += rowSkip;       // Перескок границы строки
                        }
                        *target = sum;      // Запись результата
                        ++target;
                    }
                }
            }
        }
    }

    private void ComputeEigenvalues(double dxx, double dyy, double dxy, out double minEigen, out double maxEigen)
    {
        double trace = dxx + dyy;  // trace = m1 + m2
        double det = dxx * dyy - dxy * dxy;  // Det = m1 * m2
        // Отбрасываем численные ошибки
        if (det < 0) det = 0;
        double root = Math.Sqrt(trace * trace - 4.0 * det);  // sqrt(trace * trace - 4 * det)
        // These are twice the true eigenvalues; only their ratio and a threshold on them are used.
        minEigen = trace - root;
        maxEigen = trace + root;
    }
}
