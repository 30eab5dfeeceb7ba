/*
 * Builds an ImageDiffusionKernel from a bitmap chosen by class: the file name joins a fixed
 * prefix, the class name and the subclass number, inside the directory's patterns folder.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

public class PatternKernelLoader2 : IEncoderFactory
{
    private const string PatternsFolder = "patterns";

    private const string PatternPrefix = "long_legs_apart";

    private const string PatternExtension = ".bmp";

    public Gardalor.Analysis.IImageEncoder CreateEncoder(string directory, int classId)
    {
        string patternsDirectory = Path.Combine(directory, "patterns");
        string className = ClassTable.GetClassName(classId);
        int subclass = ClassTable.GetSubclass(classId);
        string fileName = "long_legs_apart_" + className + "_" + subclass.ToString(CultureInfo.InvariantCulture) + ".bmp";
        string path = Path.Combine(patternsDirectory, fileName);
        try
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                return new ImageDiffusionKernel(bitmap);
            }
        }
        catch (Exception)
        {
            // Any failure while loading or constructing is replaced by a plain exception whose
            // message names only the file, discarding the original exception.
            throw new Exception("Не удалось загрузить ядро кластеризации из файла " + fileName);
        }
    }
}
