using System;

    /// <summary>
    /// Передает записываемые данные обработчику. После нахождения шаблона данные,
    /// начиная с шаблона, передаются разделителю буфера. Если шаблон не найден
    /// в первых блоках, поиск прекращается и данные передаются напрямую.
    /// </summary>
    internal class PatternSearchWriter
    {
        private readonly Action<byte[], int, int> _output;

        private const int MaxMissCount = 200;
        /// <summary>
        /// Null means undecided; true means the pattern was never found and all data goes straight
        /// out; false means it was found and searching continues.
        /// </summary>
        private bool? _passThrough;
        private int _missCount;

        private readonly BufferSplitterBase _splitter;
        private readonly byte[] _pattern;

        public PatternSearchWriter(Action<byte[], int, int> output, BufferSplitterBase splitter, byte[] pattern)
        {
            _output = output;

            _splitter = splitter;
            _pattern = pattern;

            _passThrough = null;
            _missCount = 0;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_passThrough.HasValue && _passThrough.Value)
            {
                _output(buffer, offset, count);
                return;
            }

            int ptsHeaderIndex = ByteSearch.IndexOf(buffer, _pattern, offset, count);

            if (ptsHeaderIndex < 0)
            {
                // Misses are counted only until the first decision; once the pattern has been
                // seen, a miss never switches to pass-through.
                if (!_passThrough.HasValue)
                {
                    // After 200 counted misses the next miss turns on pass-through, so 201 blocks
                    // without the pattern stop the search for good.
                    if (_missCount < MaxMissCount)
                    {
                        _missCount++;
                    }
                    else
                    {
                        _passThrough = true;
                    }
                }

                _output(buffer, offset, count);
                return;
            }

            if (!_passThrough.HasValue)
            {
                _passThrough = false;
            }

            // ptsHeaderIndex is absolute in the buffer; for example offset 10 with a match at 25
            // gives 15 leading bytes.
            int headerIndex = ptsHeaderIndex - offset;
            if (ptsHeaderIndex > 0)
            {
                // Bytes before the pattern go out unchanged so nothing before it is lost.
                _output(buffer, offset, headerIndex);
            }

            int size = count - headerIndex;

            // The splitter gets everything from the pattern to the end of the block, which is
            // count minus the leading bytes.
            _splitter.Split(_output, buffer, ptsHeaderIndex, size);
        }
    }
