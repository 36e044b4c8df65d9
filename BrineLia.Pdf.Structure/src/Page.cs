/*
 * Describes one page: an order value plus media, crop, bleed, trim and art boxes, all fixed at
 * construction. Document's dump prints only the order and the media box.
 */
using System;
namespace BrineLia.Pdf.Structure
{
    [Serializable]
    public class Page
    {
        public Page(int order,Box mediaBox, Box cropBox, Box bleedBox, Box trimBox, Box artBox)
        {
            Order = order;
            MediaBox = mediaBox;
            CropBox = cropBox;
            BleedBox = bleedBox;
            TrimBox = trimBox;
            ArtBox = artBox;
        }

        public Box MediaBox { get; private set; }
        public Box CropBox { get; private set; }
        public Box BleedBox { get; private set; }
        public Box TrimBox { get; private set; }
        public Box ArtBox { get; private set; }
        public int Order { get; private set; }
    }
}
