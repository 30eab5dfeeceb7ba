using System.Collections.Generic;

public static class CountEstimator
{
    const double ODTDD3 = 4; // допустимое отклонение в сигмах
    const double ODTDD6 = 16; // то же отклонение в квадрате

    /// <summary>
    /// основной метод: для каждой зоны сводит результаты всех алгоритмов в одно значение, отсекая выбросы
    /// 
    /// на входе - массив по одному объекту из каждого алгоритма, который просчитывает все зоны в кадре
    /// 
    /// на выходе - просчитанные итоговые значения по зонам
    /// </summary>
    public static int[] ReduceAllAlgorithmsResult(List<int[]> allAlgorithmResults, int count)
    {
        // Collects one value per algorithm for each zone and reduces them to a single count. Every
        // array must have at least count entries.
        int algCount = allAlgorithmResults.Count;

        int[] reduced = new int[algCount];
        int[] discreteResults = new int[count];

        for (int i = 0; i < count; i++)
        {
            for (int j = 0; j < algCount; j++)
                reduced[j] = allAlgorithmResults[j][i];

            discreteResults[i] = CalculateValue(reduced);
        }

        return discreteResults;
    }

    private static bool All(IEnumerable<int[]> allAlgorithmResults, int count)
    {
        foreach (int[] arr in allAlgorithmResults)
        {
            if (arr.Length != count)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Repeatedly drops values whose squared distance from the mean of the others is more than 16
    /// times the variance of the others (4 sigma). It stops when two or fewer values remain or a
    /// pass removes nothing. The result is the integer mean of the rest, truncated. Example: 5, 5,
    /// 5, 30 keeps 5, 5, 5 and gives 5.
    /// </summary>
    private static int CalculateValue(int[] discreteResults)
    {
        List<int> input = new List<int>(discreteResults);
        List<int> prev = new List<int>(discreteResults.Length);

        while (CanTestIt(input.Count, prev.Count))
        {
            // считаем
            int sum = 0;
            int sumSquad = 0;

            foreach (int i in input)
            {
                sum += i;
                sumSquad += i*i;
            }
            prev = new List<int>(input);

            input.Clear();

            foreach (int i in prev)
            {
                // Each value is compared with the statistics of the other values only, which is
                // why the divisor is count minus one.
                double N = prev.Count - 1; // количество - чтобы не так много писать оставил так
                // прямо формулы из Вики по дисперсии
                double x1_n_1 = (sum - i)/N;
                double x12_n_1 = (sumSquad - i*i)/N;
                double D_n_1 = x12_n_1 - x1_n_1*x1_n_1;

                // теперь принцип - прямоугольник
                double delta = i - x1_n_1;

                double tt = delta*delta; // возводим в степень
                // проверку любую делаем по квадрату
                if (tt <= D_n_1*ODTDD6)
                    input.Add(i);
            }
        }

        int res = 0;
        foreach (int i in input)
            res += i;

        // Input is never empty: a pass only starts with three or more values, and a value equal to
        // the leave-one-out mean is always kept. With no algorithms at all, the list is empty here
        // and the division fails.
        return res/input.Count;
    }

    /// <summary>
    /// Testing needs more than two values, because with two the leave-one-out variance is zero. The
    /// loop ends once a pass keeps every value.
    /// </summary>
    static bool CanTestIt(int current, int prev)
    {
        return current > 2 && current != prev;
    }
}
