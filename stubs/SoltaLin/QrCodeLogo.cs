// Stand-in for the maker's QR-code-with-logo helper (SoltaLin.NetFrameWork.QrCode.Core, not available here):
// a real QR code of the content drawn by the public package QRCoder with a logo in the middle, as PNG.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace SoltaLin.NetFrameWork.QrCode.Core
{
    public static class QrCodeLogoHelper
    {
        /// <summary>The QR code (high error correction, so the logo does not hide the content) as a PNG stream at position 0.</summary>
        public static void QRCodeGeneratePicWithLogoNoAnti(string content, out MemoryStream stream)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.H))
            using (var code = new QRCode(data))
            using (var logo = Logo())
            using (var image = code.GetGraphic(8, Color.Black, Color.White, logo, 18))
            {
                stream = new MemoryStream();
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
            }
        }

        /// <summary>The helper's logo: a dark-framed white tile with a wallet-coloured square.</summary>
        static Bitmap Logo()
        {
            var logo = new Bitmap(64, 64);
            using (var g = Graphics.FromImage(logo))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.DarkOrange, 12, 12, 40, 40);
                g.DrawRectangle(new Pen(Color.Black, 4), 2, 2, 59, 59);
            }
            return logo;
        }
    }
}
