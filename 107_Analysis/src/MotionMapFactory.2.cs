/*
 * Builds a motion map that holds exactly one object from a single image. The contrast map supplies
 * the object's mask and map arrays. When a class is given, a class-weighted description is
 * attached and that class's processor then draws onto the result.
 */
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;

public static partial class MotionMapFactory
{
    private const short TargetIndex = 1;

    private static MotionObject CreateMotionObject(short[] mask, short[] map, Size size, PossibleClasses possibleClass, bool isFake)
    {
        int width = size.Width;
        int height = size.Height;
        // заполняем структуру объекта
        MotionObject result = new MotionObject(mask, map, (short)width, (short)height);
        // описание объекта
        if (possibleClass != PossibleClasses.NONE)
        {
            // The enum's numeric value is used both as the row in ClassWeights and, in
            // CreateMotionMap, as the processor slot.
            int num = (int)possibleClass;      //Target
            int num2 = ClassificationTables.ClassWeights[num];  //Target weight
            // The description spans the whole frame, from (0,0) to width by height.
            DescriptionBuilder humanDescription = ClassificationTables.CreateDescriptionBuilder(0, 0, width, height, 1.0, num2, 0.001);
            result.ObjectDescription = humanDescription.Build(isFake);
        }
        return result;
    }

    public static MotionMap CreateMotionMap(ImageData image, PossibleClasses possibleClass, bool isFake)
    {
        short[] array;
        short[] array2;
        var data = ComputeContrastMap(image, out array, out array2, isFake);

        MotionObject motionObject = CreateMotionObject(array, array2, image.Size, possibleClass, isFake);
        
        MotionMapSource source = MotionMapSource.NONE;
        // With PossibleClasses.NONE, the object has no description, no processor runs and the
        // source stays NONE.
        if (possibleClass != PossibleClasses.NONE)
        {
            //Визуализация: Формирование выходной картинки (отладочной)
            new MotionMapProcessors().ClassProcessors[(int)possibleClass](image, data, 1, motionObject);
            source = MotionMapSource.TRACKER;
        }

        // The map wraps the contrast data together with the single object built above.
        MotionMap result = new MotionMap(data, new List<MotionObject>
        {
            motionObject
        });

        result.Source = source;

        return result;
    }
}
