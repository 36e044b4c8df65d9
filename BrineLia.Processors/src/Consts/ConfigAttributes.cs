/*
 * Defines camelCase configuration keys for pen thickness, colour, pressure, output size and
 * resolution, and signature points. Output resolution is named Dpi here, while ConfigurationKeys
 * uses Ppi.
 */
namespace BrineLia.Processors.Consts
{
    public static class ConfigAttributes
    {
        public const string MaxPenThickness = "maxPenThickness";

        public const string PenColor = "penColor";

        public const string MaxPressureLevel = "maxPressureLevel";

        public const string OutputWidth = "outputWidth";

        public const string OutputHeight = "outputHeight";

        public const string OutputXDpi = "outputXDpi";

        public const string OutputYDpi = "outputYDpi";

        public const string SignaturePoints = "signaturePoints";
    }
}
