    /// <summary>
    /// Builds paths by filling the inherited PathFormat's placeholders {0}, {1} and {2} with three
    /// numbers in order.
    /// </summary>
    internal class StreamUrlFormatter : CameraEventsHandler
    {
        public StreamUrlFormatter(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
            : base(conParams)
        {
        }
        protected override string FormatPath(int first, int second, int third)
        {
            string path = string.Format(PathFormat, (object)first, (object)second, (object)third);
            return path;
        }
    }
