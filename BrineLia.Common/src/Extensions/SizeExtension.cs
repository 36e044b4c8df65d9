/*
 * Scales a Size between resolutions: each side is multiplied by the output DPI and then divided by
 * the input DPI using integer arithmetic. DPI values below 2 are raised to 1, and the caller's
 * Size is left unchanged because a modified copy is returned.
 */
using System.Drawing;

namespace BrineLia.Common.Extensions
{
    public static class SizeExtension
    {
        public static Size ConvertDpi(this Size size, int inputDpi, int outputDpi)
        {
            // Zero or negative DPI becomes 1, which avoids division by zero.
            inputDpi = inputDpi <= 1 ? 1 : inputDpi;
            outputDpi = outputDpi <= 1 ? 1 : outputDpi;

            // Multiplying before dividing keeps precision, and the remainder is truncated: a width
            // of 100 converted from 96 to 300 DPI gives 30000 / 96 = 312.
            size.Width = size.Width * outputDpi / inputDpi;
            size.Height = size.Height * outputDpi / inputDpi;
            return size;
        }

        public static Size ConvertDpi(this Size size, int inputXDpi, int inputYDpi, int outputXDpi, int outputYDpi)
        {
            inputXDpi = inputXDpi <= 1 ? 1 : inputXDpi;
            inputYDpi = inputYDpi <= 1 ? 1 : inputYDpi;
            outputXDpi = outputXDpi <= 1 ? 1 : outputXDpi;
            outputYDpi = outputYDpi <= 1 ? 1 : outputYDpi;

            // Each axis scales by its own ratio, so non-square pixels can be handled.
            size.Width = size.Width * outputXDpi / inputXDpi;
            size.Height = size.Height * outputYDpi / inputYDpi;
            return size;
        }
    }
}
