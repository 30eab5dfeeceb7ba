using System;

namespace Basic.Parsing.TransportLevel.Custom
{
    [Serializable]
    public class CustomParserException : System.ApplicationException
    {
        /// <summary>
        /// Позиция с которой анализировать и формировать буфер для парсинга
        /// </summary>
        public int CurPos { get; set; }

        /// <summary>
        /// Размер оставшихся данных, которые больше невозможно обрабатывать
        /// из-за нарушения структуры данных
        /// </summary>
        public int TailSize { get; set; }

        /// <summary>
        /// Размер данных, принятых и переданных на обработку
        /// </summary>
        public int DataSize { get; set; }

        /// <summary>
        /// The message is built from the three positions so a log shows where parsing stopped and
        /// how much data was lost.
        /// </summary>
        public CustomParserException(System.Exception innerException, int curPos, int tailSize, int dataSize)
            : base(string.Format("CurPos: {0} TailSize: {1} DataSize: {2}", curPos, tailSize, dataSize),
            innerException)
        {
            CurPos = curPos;
            TailSize = tailSize;
            DataSize = dataSize;
        }
    }
}
