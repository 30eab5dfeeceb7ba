/*
 * Averages equal-length integer arrays position by position with an outlier filter. AverageColumns
 * gathers each index's values from every sample and passes them to RobustMean, which repeatedly
 * drops values lying beyond four standard deviations of the others' mean.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using Gardalor;

/// <summary>
/// Статистические инструменты
/// </summary>
public static class StatisticsHelper
{
    private const double SigmaLimit = 4;
    /// <summary>
    /// Compared with squared deviation so the four-sigma test needs no square root; equals
    /// SigmaLimit squared.
    /// </summary>
    private const double SigmaLimitSquared = 16;

    public static int[] AverageColumns(List<int[]> samples, int length)
    {
        int sampleCount = samples.Count;        // Количество массивов
        // Reused for every index; RobustMean copies it before filtering.
        int[] column = new int[sampleCount];
        int[] result = new int[length];  
        for (int index = 0; index < length; index++)
        {
            // Значения с заданным индексом по всем массивам
            for (int sample = 0; sample < sampleCount; sample++) column[sample] = samples[sample][index];
            // Фильтруем аутлаеры
            result[index] = RobustMean(column);
        }
        return result;
    }
    private static bool CheckLengths(IEnumerable<int[]> arrays, int length)
    {
        foreach (int[] array in arrays)
        {
            if (array.Length != length) return false;
        }
        return true;
    }

    private static int RobustMean(int[] values)
    {
        var kept = new List<int>(values);
        var previous = new List<int>(values.Length);
        // With more than two values the first pass always runs, since previous starts empty;
        // passes repeat until one removes nothing or two or fewer remain.
        while (ShouldContinue(kept.Count, previous.Count))
        {
            int sum = 0;  // Суммы, для подсчётов мат.ожидания и дисперсии
            int sumSquares = 0;
            foreach (int value in kept)
            {
                sum += value;
                sumSquares += value * value;
            }
            previous = new List<int>(kept);
            kept.Clear();
            foreach (int value in previous)
            {
                // Мат.ожидание по выборке без текущего значения
                double count = previous.Count - 1;
                double restSum = sum - value;
                double mean = restSum / count;
                // Дисперсия по выборке без текущего значения
                double restSquares = sumSquares - value * value;
                // Population variance of the other values; for {10,10,10,40} the 40 sees variance
                // 0 and deviation 30, so it is dropped, while each 10 sees mean 20 and variance
                // 200 and stays.
                double variance = restSquares / count - mean * mean;
                
                double deviation = value - mean;
                // Оставляем значения, прошедшие фильтрацию
                if (deviation * deviation <= variance * SigmaLimitSquared)
                    kept.Add(value);
            }

        }
        int total = 0;
        foreach (int value in kept) total += value;
        // Integer division truncates the mean toward zero.
        return total / kept.Count;
    }

    private static bool ShouldContinue(int count, int previousCount)
    {
        return count > 2 && count != previousCount;
    }
}
