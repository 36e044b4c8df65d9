/*
 * Pad screen size. A null dimension makes PadInfo's matching ratio fall back to 1.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class TabletScreen
    {        
        public double? Width { get; set; }
        public double? Height { get; set; }        
    }
}
