/*
 * Alignment choices with None as the default zero value; the five Middle-named members follow the
 * nine Top/Center/Bottom by Left/Center/Right combinations as separate values.
 */
namespace BrineLia.Common.Enum
{
    public enum AlignType
    {
        None,
        TopLeft,
        CenterLeft,
        BottomLeft,

        TopCenter,
        Center,
        BottomCenter,

        TopRight,
        CenterRight,
        BottomRight,

        TopMiddle,
        MiddleLeft,
        Middle,
        MiddleRight,
        BottomMiddle,
    }
}
