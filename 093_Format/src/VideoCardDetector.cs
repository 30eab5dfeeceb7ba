using System.Collections.Generic;
using System.Linq;
using Decoders.Windows.Format.CodecWrapper.Gpu;
using SlimDX.Direct3D9;

// Получает список известных устройств (графических видеоускорителей) с устаревшими драйверами
internal class VideoCardDetector : Gardalor.IService, ServiceKey
{
    /// <summary>
    /// Adapters are enumerated once at construction; later driver updates are not seen by this
    /// instance.
    /// </summary>
    public VideoCardDetector()
    {
        mDetectedCards = GetDetectedCards();
        mCardNames = GetCardNames();
    }

    /// <summary>
    /// Получает список компонентов для отображения пользователю
    /// </summary>
    public List<string> CardNames
    {
        get
        {
            // In a remote session the list is always empty, whatever was detected.
            if (RemoteSessionChecker.IsRemoteSession())
                return new List<string>();

            return mCardNames;
        }
    }

    /// <summary>
    /// Получает список компонентов.
    /// В данный момент список формируется эмпирически.
    /// </summary>
    /// <returns></returns>
    private List<string> GetCardNames()
    {
        // Contains and FirstOrDefault rely on Equals, so a detected card takes the description
        // from the table entry with the same vendor and device id.
        return mDetectedCards
            .Where(currentVideoCard => KnownCards.Contains(currentVideoCard))
            .Where(HasOutdatedDriver)
            .Select(videoCard => KnownCards.FirstOrDefault(a => a.Equals(videoCard))?.Description)
            .ToList();
    }

    private readonly IEnumerable<VideoCardInfo> mDetectedCards;
    private readonly List<string> mCardNames;

    private static IEnumerable<VideoCardInfo> KnownCards
    {
        get { return KnownCardsTable; }
    }

    private bool HasOutdatedDriver(VideoCardInfo a)
    {
        // A detected card always has a version from the adapter details, so this is not called on
        // the null version of table entries.
        return a.DriverVersion.CompareTo(mMinDriverVersion) < 0;
    }

    /// <summary>
    /// Получает список графических видеоускорителей
    /// </summary>
    /// <returns></returns>
    private static IEnumerable<VideoCardInfo> GetDetectedCards()
    {
        try
        {
            using (var direct3D = new Direct3D())
            {
                // ToList runs inside the using block, so the adapter details are read before
                // Direct3D is disposed.
                return direct3D.Adapters
                    .Select(a => a.Details)
                    .Select(a => new VideoCardInfo((GpuVendors)a.VendorId, a.DeviceId, a.DriverVersion))
                    .ToList();
            }
        }
        catch (System.Exception ex)
        {
            LogManager.LogException(ex,
                "An error occurred while searching for video cards, 87E1A628-65F7-4DD9-BEA1-EDA475ABD144");
        }

        // Any Direct3D failure is logged and results in no detected cards, so CardNames is empty
        // rather than throwing.
        return Enumerable.Empty<VideoCardInfo>();
    }
    
    // Будем считать, что всё, что ниже данной версии - это просто нечто,
    // с чем мы работать не сможем.
    private readonly System.Version mMinDriverVersion = new System.Version(30, 0, 100, 9667);

    private static readonly IEnumerable<VideoCardInfo> KnownCardsTable = new List<VideoCardInfo>
    {
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4C8B */ 0x4C8B, "Intel(R) UHD Graphics 730"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4C8A */ 0x4C8A, "Intel(R) UHD Graphics 750"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 9A78 */ 0x9A78, "Intel(R) UHD Graphics"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 9A40 */ 0x9A40, "Intel(R) Iris Xe Graphics"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 9A49 */ 0x9A49, "Intel(R) Iris Xe Graphics"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4905 */ 0x4905, "Intel(R) Xe Max"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4906 */ 0x4906, "Intel(R) Iris Xe Pod"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4907 */ 0x4907, "Intel(R) GPU SG-18M"),
        new VideoCardInfo(GpuVendors.Intel, /* HEX 4908 */ 0x4908, "Intel(R) Iris Xe Graphics"),
    };
}
