/*
 * Builds a ClusterKernel from a pattern bitmap chosen by class index, read from a patterns folder
 * inside the given path.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.IO;

public class PatternKernelLoader : IEncoderFactory
{
    private const string PatternsFolderName = "patterns";
    private const string PatternPrefix = "pattern";
    private const string PatternExtension = ".bmp";

    public Gardalor.Analysis.IImageEncoder CreateEncoder(string path, int index)
    {
        string patternsFolder = Path.Combine(path, PatternsFolderName);

        string camNum = ClassTable.GetClassName(index);
        int projNum = ClassTable.GetSubclass(index);
        // If the class name is A and the subclass is 2, the file is pattern_A_2.bmp; the subclass
        // number is formatted culture-invariantly.
        string fileName = PatternPrefix + "_" + camNum + "_" + projNum.ToString(CultureInfo.InvariantCulture) + PatternExtension;
        string filePath = Path.Combine(patternsFolder, fileName);
        try
        {
            return new ClusterKernel(new Bitmap(filePath));
        }
        catch (Exception)
        {
            // Any failure to open the bitmap or build the kernel surfaces as a plain Exception
            // naming the file.
            throw new Exception("Не удалось загрузить ядро кластеризации из файла " + fileName);
        }
    }
}
