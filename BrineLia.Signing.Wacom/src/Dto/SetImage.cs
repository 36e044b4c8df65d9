/*
 * Wraps the bitmap to show on the pad's screen.
 */
using System;
using System.Drawing;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class SetImage
    {
        public Bitmap Picture { get; set; }
    }
}
