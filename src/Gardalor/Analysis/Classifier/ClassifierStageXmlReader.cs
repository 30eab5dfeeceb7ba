/*
 * Reads a stage tree from XML into ClassifierNode objects, with handlers keyed by element name and
 * exposed through ReadRoutines. A stage element recurses into a new child node, and a
 * strongClassifier element is handed to StrongClassifierXmlReader. An objectInfo element is parsed
 * by the nested ClassIndexXmlReader into a ClassIndexTarget. That target registers the parsed
 * class with ClassTable, so reading a file can add entries to the process-wide table, and the
 * stage keeps only the returned index.
 */
using System.Collections.Generic;
using System.Xml;
using Gardalor.Analysis;
using Gardalor.ParserXml;

namespace Gardalor.Analysis.Classifier
{
    public class ClassifierStageXmlReader : BaseXmlParser<ClassifierNode, ClassifiedFrame>
    {
        /// <summary>
        /// This is an instance table because its handlers are instance methods tied to this
        /// reader's two sub-readers.
        /// </summary>
        private readonly Dictionary<string, ReadTagInfo> _routines;
        private readonly ClassIndexXmlReader _classReader;
        private readonly StrongClassifierXmlReader _strongClassifierReader;
        public ClassifierStageXmlReader()
        {
            _classReader = new ClassIndexXmlReader();
            _strongClassifierReader = new StrongClassifierXmlReader();
            _routines = new Dictionary<string, ReadTagInfo>
            {
                { "stage", GetChildStage },
                { "strongClassifier", GetClassFilter },
                { "objectInfo", GetClassIndex }
            };
        }


        private void GetChildStage(XmlReader reader, ref ClassifiedFrame stageInfo)
        {
            var stage = new ClassifierNode(stageInfo);
            // The child is read by this same reader, so nested stages recurse to any depth.
            ReadFromXml(reader, stage);
            // The list is created lazily, so a stage with no nested stage elements keeps Objects
            // null.
            if (stageInfo.Objects == null)
            {
                stageInfo.Objects = new List<ClassifierNode>();
            }
            stageInfo.Objects.Add(stage);
        }

        private void GetClassFilter(XmlReader reader, ref ClassifiedFrame stageInfo)
        {
            // Only the first strongClassifier of a stage is read. Any later one goes to
            // ReportUnexpectedValue instead of replacing it.
            if (stageInfo.Background == null)
            {
                // Falls back to fresh TrainingSettings when the frame has no Image.
                var strongInfo = stageInfo.Image ?? new TrainingSettings();
                stageInfo.Background = new Classifier2(strongInfo);
                _strongClassifierReader.ReadFromXml(reader, stageInfo.Background);
            }
            else
            {
                XmlValueReader.ReportUnexpectedValue(reader.Value, (string)null);
            }
        }

        private void GetClassIndex(XmlReader reader, ref ClassifiedFrame stageInfo)
        {
            var info = new ClassIndexTarget();
            _classReader.ReadFromXml(reader, info);
            // Stores the registered ClassTable index, or -1 for "Other", in ObjectCount.
            stageInfo.ObjectCount = info.ClassIndex;
        }

        protected override void SetDefaultParams(ref ClassifiedFrame info)
        {
            // -1 equals ClassTable.UnknownIndex, so a stage without objectInfo looks like an
            // "Other" leaf.
            info.ObjectCount = -1;
        }

        protected override Dictionary<string, ReadTagInfo> ReadRoutines
        {
            get { return _routines; }
        }
        public class ClassIndexTarget : IFillable<ClassIndexInfo>
        {
            public void Fill(ClassIndexInfo info)
            {
                // An objectType of "Other" returns -1 without registering anything. A missing
                // objectType leaves ClassName null, which ParseKind cannot match, so it throws.
                // RealHeight becomes the scale only when the kind/subclass pair is new. For
                // example, objectType equal to ClassNames[1] with subclass 0 and realHeight 5
                // yields 1, and the scale stays 2.0.
                _classIndex = ClassTable.RegisterClassByName(info.ClassName, info.SubClass,info.RealHeight);
            }

            public int ClassIndex
            {
                get { return _classIndex; }
            }

            /// <summary>
            /// Stays -1 until Fill runs.
            /// </summary>
            private int _classIndex = -1;
        }

        public class ClassIndexXmlReader : BaseXmlParser<ClassIndexTarget, ClassIndexInfo>
        {
            /// <summary>
            /// Static, since its handlers use no instance state and every instance can share it.
            /// </summary>
            private static readonly Dictionary<string, ReadTagInfo> Routines;
            static ClassIndexXmlReader()
            {
                Routines = new Dictionary<string, ReadTagInfo>
                {
                    { "objectType", GetClassName },
                    { "subclass", GetSubClass },
                    { "realHeight", GetRealHeight }
                };
            }

            private static void GetClassName(XmlReader reader, ref ClassIndexInfo info)
            {
                info.ClassName = XmlValueReader.ReadString(reader);
            }

            private static void GetSubClass(XmlReader reader, ref ClassIndexInfo info)
            {
                info.SubClass = XmlValueReader.ReadInt(reader);
            }

            private static void GetRealHeight(XmlReader reader, ref ClassIndexInfo info)
            {
                info.RealHeight = XmlValueReader.ReadDouble(reader);
            }

            protected override void SetDefaultParams(ref ClassIndexInfo info)
            {
                // A missing realHeight gives 1.8. A missing subclass stays 0, the struct default.
                info.RealHeight = 1.8;
            }

            protected override Dictionary<string, ReadTagInfo> ReadRoutines
            {
                get { return Routines; }
            }
        }

       

        public struct ClassIndexInfo
        {
            public string ClassName;
            public int SubClass;
            public double RealHeight;
        }
    }
}
