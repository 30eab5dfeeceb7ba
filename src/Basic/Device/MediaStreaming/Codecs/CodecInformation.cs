using System;
using Gardalor.Frames.Sound;

/// <summary>
/// Базовый класс параметров кодека потоковой передачи
/// </summary>
public abstract class BaseStreamingCodecOptions
{
    /// <summary>
    /// Инициализация параметров кодека
    /// </summary>
    protected BaseStreamingCodecOptions()
    {
    }
}

namespace Basic.Device.MediaStreaming.Codecs
{
    /// <summary>
    /// Исключение, устанавливаемое в случае неподдерживаемого кодека
    /// </summary>
    [Serializable()]
    public class UnsupportedCodecException : ApplicationException
    {
        /// <summary>
        /// Некоторый кодек
        /// </summary>
	    private readonly string _codec;

        /// <summary>
        /// Инициализация нового экземпляра UnsupportedCodecException
        /// </summary>
        /// <param name="codec">Некоторый кодек</param>
        public UnsupportedCodecException(string codec)
        {
            _codec = codec;
        }

        /// <summary>
        /// Получить сообщение об ошибке
        /// </summary>
        public override string Message
        {
            get
            {
                // Message returns the same text as ToString, so both show the same string.
                return ToString();
            }
        }

        /// <summary>
        /// Получить строковое представление
        /// </summary>
        /// <returns>Строковое представление объекта</returns>
        public override string ToString()
        {
            // The message always carries this prefix plus the codec text. A null codec gives the
            // prefix alone.
            return "Неподдерживаемый кодек: " + _codec;
        }
    }
}
/// <summary>
/// Параметры кодека для AAC
/// </summary>
public class AacCodec : CodecBase
{
    /// <summary>
    /// Профиль AAC
    /// </summary>
    public AACProfile Profile;

    /// <summary>
    /// Частота дискретизации
    /// </summary>
    public int SampleRate;

    /// <summary>
    /// Количество каналов
    /// </summary>
    public int Channels;

    /// <summary>
    /// Длина кадра
    /// </summary>
    public int FrameLength;

    /// <summary>
    /// Битрейт
    /// </summary>
    public int Bitrate;

    /// <summary>
    /// Создать кодек AAC
    /// </summary>
    /// <param name="profile">Профиль AAC</param>
    /// <param name="sampleRate">Частота дискретизации</param>
    /// <param name="channels">Количество каналов</param>
    /// <param name="frameLength">Длина кадра</param>
    /// <param name="bitrate">Битрейт</param>
    public AacCodec(AACProfile profile, int sampleRate, int channels, int frameLength, int bitrate)
    {
        // All values are stored without checks.
        Profile = profile;
        SampleRate = sampleRate;
        Channels = channels;
        FrameLength = frameLength;
        Bitrate = bitrate;
    }

    /// <summary>
    /// Определяет тип кодека
    /// </summary>
    public static string CodecName
    {
        get
        {
            // CodecName is static, so it names the type and does not depend on any instance's
            // values.
            return "AAC";
        }
    }
}
/// <summary>
/// Параметры кодека AAC, заданные конфигурацией декодера
/// </summary>
public class AacConfigCodec : CodecBase
{
    /// <summary>
    /// Конфигурация декодера
    /// </summary>
    public string DecoderConfig;

    /// <summary>
    /// Частота дискретизации
    /// </summary>
    public int SampleRate;

    /// <summary>
    /// Количество каналов
    /// </summary>
    public int Channels;

    /// <summary>
    /// Длина кадра
    /// </summary>
    public int FrameLength;

    /// <summary>
    /// Битрейт
    /// </summary>
    public int Bitrate;

    /// <summary>
    /// Создать параметры кодека AAC без заданных значений
    /// </summary>
    public AacConfigCodec() { }

    /// <summary>
    /// Создать параметры кодека AAC
    /// </summary>
    /// <param name="decoderConfig">Конфигурация декодера</param>
    /// <param name="sampleRate">Частота дискретизации</param>
    /// <param name="channels">Количество каналов</param>
    /// <param name="frameLength">Длина кадра</param>
    /// <param name="bitrate">Битрейт</param>
    public AacConfigCodec(string decoderConfig, int sampleRate, int channels, int frameLength, int bitrate)
	{
		// The decoder configuration is kept as a string. It is not parsed or checked here.
		DecoderConfig = decoderConfig;
		SampleRate = sampleRate;
		Channels = channels;
		FrameLength = frameLength;
		Bitrate = bitrate;
	}

	/// <summary>
    /// Определяет тип кодека
    /// </summary>
	public static string CodecName{
        get {
			// This returns the same name as AacCodec, so the name alone does not tell which of the
			// two parameter types is meant.
			return "AAC";	
		}
	}
}
/// <summary>
/// Параметры кодека для G711A
/// </summary>
public class G711ACodec : G711Base
{
    /// <summary>
    /// Создать параметры кодека  G711A
    /// </summary>
    public G711ACodec() : base(DefaultSampleRate, 1)
    {

    }

    /// <summary>
    /// Создать параметры кодека  G711A
    /// </summary>
    /// <param name="frequency">Частота дискретизации</param>
    public G711ACodec(int frequency) : base(frequency, 1)
    {

    }
    /// <summary>
    /// Создать параметры кодека  G711A
    /// </summary>
    /// <param name="frequency">Частота дискретизации</param>
    /// <param name="channelCount">Количество каналов</param>
    public G711ACodec(int frequency, int channelCount) : base(frequency, channelCount)
    {

    }

    /// <summary>
    /// Определяет тип кодека
    /// </summary>
	public static string CodecName{
        get
        {
			return "G711A";
        }
	}
}
/// <summary>
/// Параметры кодека для потоковой передачи звука
/// </summary>
public abstract class CodecBase : BaseStreamingCodecOptions
{
    /// <summary>
    /// Инициализация параметров звукового кодека
    /// </summary>
    protected CodecBase()
    {
    }
}
/// <summary>
/// Общие параметры кодеков G711
/// </summary>
public abstract class G711Base : CodecBase
{
    /// <summary>
    /// Частота дискретизации
    /// </summary>
    public int SampleRate;

    /// <summary>
    /// Количество каналов
    /// </summary>
    public int Channels;

    /// <summary>
    /// Частота дискретизации по умолчанию
    /// </summary>
    public const int DefaultSampleRate = 8000;

    /// <summary>
    /// Создать параметры кодека G711
    /// </summary>
    /// <param name="sampleRate">Частота дискретизации</param>
    /// <param name="channels">Количество каналов</param>
    protected G711Base(int sampleRate, int channels)
    {
        SampleRate = sampleRate;
        Channels = channels;
    }
}
/// <summary>
/// Параметры кодека для G711U
/// </summary>
public class G711UCodec : G711Base
{
    /// <summary>
    /// Создать параметры кодека  G711U
    /// </summary>
    public G711UCodec() : base(DefaultSampleRate, 1)
    {
    }

    /// <summary>
    /// Создать параметры кодека  G711U
    /// </summary>
    /// <param name="frequency">Частота дискретизации</param>
    public G711UCodec(int frequency) : base(frequency, 1)
    {
    }
    /// <summary>
    /// Создать параметры кодека  G711U
    /// </summary>
    /// <param name="frequency">Частота дискретизации</param>
    /// <param name="channelCount">Количество каналов</param>
    public G711UCodec(int frequency, int channelCount) : base(frequency, channelCount)
    {

    }

    /// <summary>
    /// Определяет тип кодека
    /// </summary>
    public static string CodecName
    {
        get
        {
            return "G711U";
        }
    }
}
/// <summary>
/// Параметры кодека для G722.1
/// </summary>
public class G7221Codec : CodecBase
{
    /// <summary>
    /// Битрейт
    /// </summary>
    public readonly int Bitrate;

    /// <summary>
    /// Частота дискретизации
    /// </summary>
    public readonly int SampleRate;

    /// <summary>
    /// Создать параметры кодека  G722.1
    /// </summary>
    /// <param name="bitrate">Битрейт</param>
    /// <param name="frequency">Частота дискретизации</param>
    public G7221Codec(int bitrate, int frequency = 16000)
    {
        // Zero and negative bitrates are rejected. The sample rate is not checked and defaults to
        // 16000.
        if (bitrate <= 0)
        {
            throw new ArgumentException("Must be greater than zero", "bitrate");
        }
        Bitrate = bitrate;
        SampleRate = frequency;
    }

    /// <summary>
    /// Определяет тип кодека
    /// </summary>
    public static string CodecName
    {
        get
        {
            return "G722.1";
        }
    }
}
/// <summary>
/// Параметры кодека для G726
/// </summary>
public class G726Codec : CodecBase
{
    /// <summary>
    /// Битрейт
    /// </summary>
    public readonly int Bitrate;

    /// <summary>
    /// Порядок бит
    /// </summary>
    public readonly GBitOrder BitOrder;

    /// <summary>
    /// Частота дискретизации
    /// </summary>
    public int SampleRate;

    /// <summary>
    /// Создать параметры для кодека G726
    /// </summary>
    /// <param name="bitrate">Битрейт</param>
    /// <param name="bitOrder">Порядок бит</param>
    /// <param name="frequency">Частота дискретизации</param>
    public G726Codec(int bitrate, GBitOrder bitOrder, int frequency = 8000)
    {
        // No value is checked here. Bitrate, bit order and rate are stored as given, and the rate
        // defaults to 8000.
        Bitrate = bitrate;
        BitOrder = bitOrder;
        SampleRate = frequency;
    }

    /// <summary>
    /// Определяет тип кодека
    /// </summary>
    public static string CodecName
    {
        get
        {
            return "G726";
        }
    }
}
/// <summary>
/// Параметры пустого кодека
/// </summary>
public class NullCodec : CodecBase
{
    /// <summary>
    /// Создать параметры пустого кодека
    /// </summary>
    public NullCodec()
    {

    }
}
/// <summary>
/// Параметры кодека для GSMAMR
/// </summary>
public class AmrCodec : CodecBase
{
    /// <summary>
    /// Определяет тип кодека
    /// </summary>
    public static string CodecName
    {
        get
        {
            // This codec carries no parameters; only the name tells it apart.
            return "GSMAMR";
        }
    }

    /// <summary>
    /// Создать параметры кодека GSMAMR
    /// </summary>
    public AmrCodec()
    {
    }
}
