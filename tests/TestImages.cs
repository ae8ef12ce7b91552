using System.Drawing;
using System.Drawing.Imaging;

namespace OCRReader.Tests
{
    internal static class TestImages
    {
        /// <summary>
        /// Draws each line of text, one under the other, into a PNG file.
        /// </summary>
        internal static void Draw(string path, int height, int lineSpacing, params string[] lines)
        {
            using (Bitmap bitmap = new Bitmap(1000, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font("DejaVu Sans", 28))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < lines.Length; i++)
                {
                    graphics.DrawString(lines[i], font, Brushes.Black, 30, 20 + i * lineSpacing);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
        }
    }
}
