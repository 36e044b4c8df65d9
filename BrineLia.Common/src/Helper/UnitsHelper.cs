/*
 * Length constants and a scale from PDF points, 72 per inch, to a given DPI.
 */
namespace BrineLia.Common.Helper
{
    public static class UnitsHelper
    {
        public const double InchInCm = 2.54;
        public const double InchInMm = 25.4;
        public static float PdfPointsToPoints(float points, float outputDpi)
        {
            if (outputDpi <= 0)
                outputDpi = 1;
            // E.g. 36 points at 200 dpi gives 100.
            return (points * outputDpi) / 72;
        }
    }
}
