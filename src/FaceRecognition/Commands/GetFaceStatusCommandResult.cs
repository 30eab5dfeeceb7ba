using System;
using System.Collections.Generic;

namespace FaceRecognition.Commands
{
    [Serializable]
    [GardalorSerializable]
    public class GetFaceStatusCommandResult : FaceCommandResult
    {
        /// <summary>
        /// Фотографии, награфленные как распознаваемые. Действия для расчета:
        ///1. Все изображения масштабируются до 48 пикселов по ширине и высоте. Аспект соблюдается, а пустое место закрашивается черным.
        ///2. На РС с каждой картинки вычисляются индексы.
        ///3. Качество индекса определяется по схожести индекса с индексом валидного образца. Также пробуем искажать индекс (например, случайным образом менять байты в нем) - испорченный индекс не должен давать схожести, исходный индекс будет иметь полную с собой схожесть.
        /// </summary>
        public readonly Dictionary<Guid, List<bool>> PhotosRecognizable;

        /// <summary>
        /// Calls base() with no arguments, so this reply always reports success and has no error
        /// message.
        /// </summary>
        public GetFaceStatusCommandResult(Dictionary<Guid, List<bool>> photosRecognizable) : base()
        {
            this.PhotosRecognizable = photosRecognizable;
        }
    }
}
