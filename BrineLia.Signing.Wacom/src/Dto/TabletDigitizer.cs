/*
 * Maximum digitizer X and Y. PadInfo treats a null axis as 1.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class TabletDigitizer
    {                
        public double? X { get; set; }
        public double? Y { get; set; }        
    }
}
