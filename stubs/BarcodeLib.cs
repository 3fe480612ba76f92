// Stands in for BarcodeLib: Barcode.Encode draws a barcode image; the symbology's bars come from
// ZXing.Net, and the code is written under them when IncludeLabel is set.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE { CODE39, CODE39Extended, EAN13, UCC12, EAN8, CODE128 }

    public enum AlignmentPositions { CENTER }

    public class Barcode
    {
        /// <summary>The bars are centred in the image (the only alignment there is).</summary>
        public AlignmentPositions Alignment { get; set; }
        public TYPE EncodedType { get; set; }
        public bool IncludeLabel { get; set; }

        /// <summary>Throws when the code is not valid for the symbology (e.g. a wrong EAN check digit)
        /// or its bars do not fit in the width.</summary>
        public Image Encode(TYPE type, string data, Color foreColor, Color backColor, int width, int height)
        {
            EncodedType = type;
            BarcodeFormat format = type == TYPE.EAN13 ? BarcodeFormat.EAN_13 : type == TYPE.UCC12 ? BarcodeFormat.UPC_A
                : type == TYPE.EAN8 ? BarcodeFormat.EAN_8 : type == TYPE.CODE128 ? BarcodeFormat.CODE_128 : BarcodeFormat.CODE_39;
            BitMatrix bars = new MultiFormatWriter().encode(data, format, 0, 1); // bars with their quiet zones
            int module = width / bars.Width;
            if (module == 0)
                throw new ArgumentException("The barcode does not fit in " + width + " pixels.");

            var image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6, height / 8), GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(foreColor))
            {
                g.Clear(backColor);
                float labelHeight = IncludeLabel ? font.GetHeight(g) + 2 : 0;
                int left = (width - bars.Width * module) / 2;
                for (int x = 0; x < bars.Width; x++)
                    if (bars[x, 0])
                        g.FillRectangle(brush, left + x * module, 0, module, height - labelHeight);
                if (IncludeLabel)
                    g.DrawString(data, font, brush, new RectangleF(0, height - labelHeight, width, labelHeight),
                        new StringFormat { Alignment = StringAlignment.Center });
            }
            return image;
        }
    }
}
