/*
 * Color profile choices; the zero default is Rgb, not None.
 */
namespace BrineLia.Common.Enum
{
    public enum ColorProfile
    {
        Rgb,
        Cmyk,
        None,
        McoreRgb
    }
}
