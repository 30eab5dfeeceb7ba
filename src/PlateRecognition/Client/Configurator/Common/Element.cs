namespace PlateRecognition.Client.Configurator.Common
{
    /// <summary>The point where the zone being drawn in the zone editor started (the mouse's press on its canvas).</summary>
    internal class Element
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
