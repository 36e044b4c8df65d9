using System;

namespace BrineLia.Signing.Wacom.Dto
{
    /// <summary>
    /// A point in a signature, generated from the signature pad.
    /// </summary>
    [Serializable]
    public class SignaturePoint
    {
        public int? Index { get; set; }
        public int? Pressure { get; set; }
        public int? Time { get; set; }
        public int? X { get; set; }
        public int? Y { get; set; }

        /// <summary>
        /// Returns true if this point consists of no data, only beginnings, ends or out of visible range movements can be empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Null coordinates compare false, so a point with no X or Y is not treated as
                // empty.
                return X < 0 || Y < 0;
            }
         }

        /// <summary>
        /// Returns true if the line is supposed to be drawn. Pressure is 0 when the draw object is to be placed in the air
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // A null Pressure counts as visible, because only an explicit 0 hides the stroke.
                return Pressure != 0;
            }
        }
    }
}
