// Stand-in for the maker's captcha class (SoltaLin.NetFrameWork.Common.Code.ValidateCode, not available
// here): random text and a JPEG image of it drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SoltaLin.NetFrameWork.Common.Code
{
    public class ValidateCode
    {
        const string Letters = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        static readonly Random random = new Random();
        readonly int length;

        public int ImageWidth { get; set; } = 115;
        public int ImageHeight { get; set; } = 40;

        public ValidateCode(int length) { this.length = length; }

        public string CreateValidateCode()
        {
            var chars = new char[length];
            lock (random)
                for (var i = 0; i < length; i++) chars[i] = Letters[random.Next(Letters.Length)];
            return new string(chars);
        }

        public byte[] CreateValidateGraphic(string code)
        {
            using (var image = new Bitmap(ImageWidth, ImageHeight))
            using (var graphics = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, ImageHeight / 2), FontStyle.Bold, GraphicsUnit.Pixel))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                lock (random)
                    for (var i = 0; i < 10; i++)
                        graphics.DrawLine(Pens.Silver, random.Next(ImageWidth), random.Next(ImageHeight), random.Next(ImageWidth), random.Next(ImageHeight));
                graphics.DrawString(code, font, Brushes.DarkBlue, 4, ImageHeight / 5f);
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
