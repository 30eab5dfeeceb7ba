/*
 * Pairs one cell's text with an optional NPOI cell type. A null type means the text is written as
 * a string.
 */
using NPOI.SS.UserModel;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    internal class CellInfo
    {
        public CellInfo(CellType? cellTypeOrNull, string cellContent)
        {
            CellContent = cellContent;
            CellType = cellTypeOrNull;
        }

        public CellType? CellType { get; }
        public string CellContent { get; }
    }
}
