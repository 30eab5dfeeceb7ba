/*
 * Holds one visualiser flag, ShowResult, which starts as true. The constructor is private, so code
 * outside this class obtains instances through Create.
 */
namespace AbandonedObject.Common
{
    using System;

    [Serializable]
    [GardalorSerializable]
    public class VisualiserParams
    {
        private bool _showResult = true;
        
        private VisualiserParams()
        {
            
        }

        public bool ShowResult
        {
            get
            {
                return _showResult;
            }
            set
            {
                _showResult = value;
            }
        }

        /// <summary>
        ///     Не создавать напрямую
        /// </summary>
        public static VisualiserParams Create()
        {
            return new VisualiserParams();
        }
    }
}
