// Stand-in for the maker's QR-code helper (SoltaLin.NetFrameWork.QrCode, not available here): a real
// QR code of the content drawn by the public package QRCoder, returned as JPEG bytes.
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace SoltaLin.NetFrameWork.QrCode
{
    public class QrCode
    {
        readonly string content;

        /// <summary>Size of a centre image; this stand-in draws none.</summary>
        public int ImgBackSize { get; set; }

        /// <summary>Pixels per module.</summary>
        public int Scale { get; set; } = 4;

        public QrCode(string content) { this.content = content; }

        public byte[] CreateCodeByte()
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCode(data))
            using (var image = code.GetGraphic(Scale > 0 ? Scale : 4))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
