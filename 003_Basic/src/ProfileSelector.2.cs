using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Определение используемого профиля, в зависимости от разрешения 
/// </summary>
/// <remarks>Костыль для камер, работающих напрямую по Profile Token</remarks>
/// <conditionalcompilation>IP_CAMERA</conditionalcompilation>
[Obsolete("Устарело от 01.10.2014. Следует использовать выбор профилей на камере")]
public class ProfileSelector
{
    /// <summary>
    /// Имеющиеся профили
    /// </summary>
    public IEnumerable<MediaProfile> Profiles { get; set; }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="profiles">Имеющиеся профили</param>
    public ProfileSelector(IEnumerable<MediaProfile> profiles)
    {
        Profiles = profiles;
    }

    /// <summary>
    /// Возвращает токен профиля c ближайшим к заданному разрешением.
    /// </summary>
    /// <param name="resolution">Разрешение потока</param>
    /// <returns>Токен профиля</returns>
    public string GetProfileToken(Gardalor.IpDevices.Util.Resolution resolution)
    {
        var profile = FindClosestProfile(resolution);

        return profile.Token;
    }

    /// <summary>
    /// Возвращает профиль c ближайшим к заданному разрешением (полагает что все профили имеют одинаковое соотношение сторон кадра, 
    /// иначе поиск осуществляется только лишь по площади кадра).
    /// </summary>
    /// <param name="resolution">Разрешение потока</param>
    /// <returns>Профиль</returns>
    public MediaProfile FindClosestProfile(Gardalor.IpDevices.Util.Resolution resolution)
    {
        // Only frame area is compared, so profiles with different aspect ratios but equal area
        // count as equally close.
        var dim = new Tuple<int, int>(resolution.Width, resolution.Height);

        //Алгоритм выбирает первый, ближайший по площади кадра профиль
        int area = dim.Item1 * dim.Item2;

        // Throws InvalidOperationException when Profiles is empty. On equal differences the first
        // profile wins, because the comparison is strict.
        var closestProfile = Profiles.First();
        // For example, a request of 1280x720 (921600) against 1920x1080 (2073600) gives a
        // difference of 1152000.
        var minimalDifference = Math.Abs(closestProfile.VideoEncoderConfiguration.Resolution.Width * closestProfile.VideoEncoderConfiguration.Resolution.Height - area);

        foreach (var p in Profiles)
        {
            var diff = Math.Abs(p.VideoEncoderConfiguration.Resolution.Width * p.VideoEncoderConfiguration.Resolution.Height - area);

            if (diff < minimalDifference)
            {
                minimalDifference = diff;
                closestProfile = p;
            }
        }

        return closestProfile;
    }
}
