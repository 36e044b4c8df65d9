/*
 * Pad details (serial, digitizer range, screen size, resolution, pressure and render flag) plus
 * per-axis ratios of digitizer range to screen size.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class PadInfo : WacomResult
    {        
        public string SerialNumber { get; set; }
        public TabletDigitizer TabletMaxXY { get; set; }
        public TabletScreen TabletScreen { get; set; }
        public TabletDpi TabletDpi { get; set; }
        public int? MaxPressure { get; set; }
        public string Type { get; set; }
        public bool RenderWnd { get; set; }

        public double RatioX
        {
            get
            {
                // TabletMaxXY and TabletScreen must be set. A null X counts as 1, and a null Width
                // makes the quotient null, so the ratio falls back to 1. For example, X 9600 and
                // Width 800 give 12.
                double? ratioX = (TabletMaxXY.X ?? 1)/TabletScreen.Width;

                return ratioX ?? 1;
            }
        }

        public double RatioY
        {
            get
            {
                // Same rule as RatioX, applied to the Y axis and Height.
                double? ratioY = (TabletMaxXY.Y ?? 1)/TabletScreen.Height;

                return ratioY ?? 1;
            }
        }
    }
}
