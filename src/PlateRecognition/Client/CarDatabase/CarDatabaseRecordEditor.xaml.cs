/*
 * Code-behind that only loads the record editor's markup when constructed.
 */
using System.CodeDom.Compiler;

namespace PlateRecognition.Client.CarDatabase
{
    internal partial class CarDatabaseRecordEditor
    {
        public CarDatabaseRecordEditor()
        {
            InitializeComponent();
        }
    }
}
