using System;

using Gardalor.RealTimeFrameProviding;


/// <summary>
/// ≈диный механизм декодировани€ видео и звука,разшедший на колл-мертный видеоноблюдун
/// Ёто реализаци€ чистого декодировани€, без медиа буфера, без обработки исключений UCR...
/// Ёто чистый вызов декодеров.
/// </summary>
public abstract class FrameDecoderBase2
{
    /// <summary>
    /// Id of the last video frame queued; it drives resuming within the same sequence.
    /// </summary>
    private FrameId _videoLastFrameId;

    protected abstract FrameDecoder VideoFrameDecoder { get; }

    protected abstract FrameDecoder SoundFrameDecoder { get; }


    /// <summary>
    /// ѕоместить в очередь на декод видео фрейм
    /// </summary>
    protected abstract void EnqueueVideoFrame(FrameRef fr);

    /// <summary>
    /// ѕоместить в очередь на декод аудио фрейм
    /// </summary>
    /// <param name="fr"> Ѕиндер фреймов, не пустой и сожержащий аудио фрейм </param>
    protected abstract void EnqueueSoundFrame(FrameRef fr);


    /// <summary>
    /// «апихать на декодинг аудио фрейм. 
    /// ÷елевой код, однопоточный!!! фрейм надо смещать вручную
    /// </summary>
    /// <param name="fr"> Ѕиндер фреймов, не пустой и сожержащий аудио фрейм. Ѕиндер нужен дл€ анализа наличи€ аудио фрейма </param>
    /// <returns>декодированный звуковой фрейм</returns>
    public DecodedSoundFrame DecodeSoundFrame(FrameRef fr)
    {
        // Sound frames are queued and decoded at once with no dedup, so the same frame sent twice
        // is decoded twice.
        if (fr == null) throw new ArgumentNullException("fr");
        if (fr.FrameWrapper.Id.SeqId == Guid.Empty) throw new ArgumentException("fr.Frame.Id.SeqId == Guid.Empty");

        EnqueueSoundFrame(fr);

        return SoundFrameDecoder.DecodeNext(true) as DecodedSoundFrame;
    }

    /// <summary>
    /// «апихать на декодинг видео фрейм. 
    /// ÷елевой код, однопоточный!!! фрейм надо смещать вручную
    /// </summary>
    /// <param name="fr"> Ѕиндер фреймов, не пустой и сожержащий видео фрейм. Ѕиндер нужен дл€ анализа наличи€ видео фрейма </param>
    /// <returns>декодированный видео фрейм</returns>
    public BufferKey DecodeVideoFrame(FrameRef fr, bool popData = true)
    {
        TryEnqueueVideoFrameRef(fr);

        return VideoFrameDecoder.DecodeNext(popData) as BufferKey;
    }

    private void TryEnqueueVideoFrameRef(FrameRef fr)
    {
        if (fr == null) throw new ArgumentNullException("fr");
        if (fr.FrameWrapper.Id.SeqId == Guid.Empty) throw new ArgumentException("fr.Frame.Id.SeqId == Guid.Empty");

        // The same frame again is ignored, and DecodeNext only pulls what is already queued.
        if (_videoLastFrameId == fr.FrameWrapper.Id)
            return;

        //≈сли SeqId такое же, пробуем возобновить декод с промежуточных фреймиов
        if (_videoLastFrameId.SeqId == fr.FrameWrapper.Id.SeqId)
        {
            //Ќаходим кадр от которого нас отсекли
            int firstFrame = -1;

            // Searches from the end for the frame that follows the last queued one; index 0 is
            // excluded, so a match at 0 falls through to a full enqueue.
            for (int i = fr.FrameWithDepends.Length - 1; i > 0; i--)
            {
                if (fr.FrameWithDepends[i].PrevFrameId == _videoLastFrameId)
                {
                    firstFrame = i;
                    break;
                }
            }
            //¬идимо кадр от которого нас отсекли есть - разволконим фрейм, удал€€ уже подекоированое
            if (firstFrame > 0)
            {
                // Example: with 6 frames and a match at index 4, only frames 4 and 5 are copied
                // and queued.
                var newFrames = new RawFrameWrapper[fr.FrameWithDepends.Length - firstFrame];

                Array.Copy(fr.FrameWithDepends, firstFrame, newFrames, 0, newFrames.Length);

                // The truncated ref is disposed right after queuing, so EnqueueVideoFrame has to
                // take its own copy if it keeps the frame.
                using (var frTrunceted = new FrameRef(newFrames, fr.SrcId))
                {
                    _videoLastFrameId = frTrunceted.FrameWrapper.Id;
                    EnqueueVideoFrame(frTrunceted);
                }
                return;
            }
        }

        // Any other sequence, or a chain with no match, is queued whole and becomes the new
        // reference point.
        _videoLastFrameId = fr.FrameWrapper.Id;
        EnqueueVideoFrame(fr);
    }
}
