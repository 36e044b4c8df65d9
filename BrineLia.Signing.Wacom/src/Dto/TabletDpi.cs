/*
 * Pad resolution per axis in dots per inch. Either axis may be null.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class TabletDpi
    {        
        public double? X { get; set; }
        public double? Y { get; set; }        
    }
}
