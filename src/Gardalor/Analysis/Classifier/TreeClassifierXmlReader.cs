/*
 * Reads a cascade tree from XML by mapping tag names to static handlers that fill a ClusterObject.
 * The width and height tags store the window size in ObjectId and ClusterId. The stage tag then
 * builds a ClassifierNode for that window, stores it in Payload and passes the rest of the stage
 * to a shared stage reader. Width and height are therefore expected to be read before the stage
 * tag.
 */
using System.Collections.Generic;
using System.Xml;
using Gardalor.ParserXml;

namespace Gardalor.Analysis.Classifier
{
    /// <summary>
    /// Чтение дерева классификаторов из xml файла
    /// </summary>
    public class TreeClassifierXmlReader : BaseXmlParser<ClassifierTree, ClusterObject>
    {
        private static readonly Dictionary<string, ReadTagInfo> Routines;

        /// <summary>
        /// The reader is static, so one stage reader serves every instance of this parser.
        /// </summary>
        private static readonly ClassifierStageXmlReader StageReader;

        static TreeClassifierXmlReader()
        {
            StageReader = new ClassifierStageXmlReader();

            // Handlers are keyed by tag name. The table is built once and given to the base parser
            // through ReadRoutines.
            Routines = new Dictionary<string, ReadTagInfo>()
                           {
                               {
                                   ClassifierXmlNames.CascadeTag,
                                   EnterCascade
                                   },
                                   {
                                       ClassifierXmlNames.StageTag,
                                       GetRootStage
                                       },
                                       {
                                           ClassifierXmlNames.WidthTag,
                                           GetWinWidth
                                           },
                                           {
                                               ClassifierXmlNames.HeightTag,
                                               GetWinHeight
                                               },
                           };
        }

        /// <summary>
        /// The cascade tag itself sets nothing.
        /// </summary>
        private static void EnterCascade( XmlReader reader, ref ClusterObject cascadeInfo )
        {
        }

        private static void GetWinWidth( XmlReader reader, ref ClusterObject cascadeInfo )
        {
            // The width is kept in ObjectId until the stage tag turns it into a window size.
            cascadeInfo.ObjectId = XmlValueReader.ReadInt( reader );
        }

        private static void GetWinHeight( XmlReader reader, ref ClusterObject cascadeInfo )
        {
            cascadeInfo.ClusterId = XmlValueReader.ReadInt( reader );
        }

        /// <summary>
        /// Создается каскад, читается корневая ступень
        /// </summary>
        private static void GetRootStage( XmlReader reader, ref ClusterObject cascadeInfo )
        {
            // If width or height is negative, reading the stage is a format error. Whether a
            // missing tag leaves a negative value depends on ClusterObject's defaults.
            if ( cascadeInfo.ObjectId < 0 || cascadeInfo.ClusterId < 0 )
            {
                XmlValueReader.ThrowFormatError();
            }
            // The window size reaches the node as the Image of a ClassifiedFrame.
            var winSize = new TrainingSettings()
                              {
                                  WinW = cascadeInfo.ObjectId,
                                  WinH = cascadeInfo.ClusterId
                              };
            var ds = new ClassifiedFrame()
                         {
                             Image = winSize
                         };

            cascadeInfo.Payload = new ClassifierNode
                (ds);

            // The stage reader fills the new node in place from the current reader position.
            StageReader.ReadFromXml( reader, cascadeInfo.Payload );
        }

        protected override Dictionary<string, ReadTagInfo> ReadRoutines
        {
            get { return Routines; }
        }
    }
}
