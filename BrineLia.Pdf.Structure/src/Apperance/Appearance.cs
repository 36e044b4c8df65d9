/*
 * Bundles a signature's appearance data: a reason, a location, a creator, a signature data string,
 * an image and a list of positioned text or image elements. Only the constructor sets the first
 * five, and reason, location and creator default to null. The element list can be replaced later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrineLia.Pdf.Structure.Apperance
{
    [Serializable]
    public class Appearance
    {
        public string Reason { get; private set; }
        public string Location { get; private set; }
        public string SignatureCreator { get; private set; }
        public string SignatureData { get; private set; }
        public Bitmap SignatureImage { get; private set; }
        public IList<AppearanceElement> ApperanceElements { get; set; } 

        public Appearance(IList<AppearanceElement> appearanceElements,
            string signatureData,
            Bitmap signatureImage,
            string reason = null,
            string location = null,
            string signatureCreator = null)
        {
            SignatureData = signatureData;
            SignatureImage = signatureImage;
            Location = location;
            SignatureCreator = signatureCreator;
            Reason = reason;
            ApperanceElements = appearanceElements;
        }
    }
}
