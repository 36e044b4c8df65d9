/*
 * Bit flags that describe digitizer capabilities and can be combined with OR. TOUCH_ENABLED is the
 * four touch and pen bits (0x0F), so AND-ing a value with it tests for any touch or pen digitizer.
 */
using System;

namespace BrineLia.Signing.Helper
{
    [Flags]
    public enum SmDigitizer
    {
        NidIntegratedTouch = 0x00000001,
        NidExternalTouch = 0x00000002,
        NidIntegratedPen = 0x00000004,
        NidExternalPen = 0x00000008,
        NidMultiInput = 0x00000040,
        NidReady = 0x00000080,
        /// <summary>
        /// Any touch or pen digitizer.
        /// </summary>
        TOUCH_ENABLED = NidIntegratedTouch | NidExternalTouch | NidIntegratedPen | NidExternalPen,
    }
}
