using System;

namespace BrineLia.Pdf.Structure
{
    /// <summary>
    /// A rectangle in PDF points given by its lower-left and upper-right corners.
    /// </summary>
    [Serializable]
    public class Box
    {
        public Box(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; private set; }
        public double LLY { get; private set; }
        public double URX { get; private set; }
        public double URY { get; private set; }

        public override string ToString()
        {
            return string.Format("[{0} {1} {2} {3}]", LLX, LLY, URX, URY);
        }
    }
}
