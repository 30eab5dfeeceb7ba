/*
 * Sort orders for the face catalog: newest or oldest record first, or alphabetical in either
 * direction. Each Description holds a dotted key string.
 */
using System.ComponentModel;

namespace FaceRecognition.Client.FaceDatabase
{
    internal enum SortingType
    {
        [Description("FaceRecognitionPlugin.Catalog.NewRecordsFirst")]
        NewRecordsFirst,
        [Description("FaceRecognitionPlugin.Catalog.OldRecordsFirst")]
        OldRecordsFirst,
        [Description("FaceRecognitionPlugin.Catalog.FromBeginningAlphabet")]
        FromBeginningAlphabet,
        [Description("FaceRecognitionPlugin.Catalog.FromEndAlphabet")]
        FromEndAlphabet
    }
}
