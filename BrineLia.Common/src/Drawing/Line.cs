namespace BrineLia.Common.Drawing
{
    /// <summary>
    /// Two pixels; no ordering between start and end is enforced.
    /// </summary>
    public class Line
    {
        public Pixel StartPixel { get; set; }
        public Pixel EndPixel { get; set; }
    }
}
