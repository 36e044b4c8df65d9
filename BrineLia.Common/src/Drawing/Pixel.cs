namespace BrineLia.Common.Drawing
{
    /// <summary>
    /// Integer coordinates with no range check, so negatives are allowed.
    /// </summary>
    public class Pixel
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
