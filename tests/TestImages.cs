/*
 * Builds test inputs on disk: Draw renders text lines into a PNG, DrawPdf writes a minimal
 * multi-page PDF by hand with one text line per page, and CleanImagesFolder resets a fixed folder
 * under /tmp and returns the full path of a fresh images subfolder. The methods share no state.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
                    // Line i starts at x 30 and y 20 plus i times lineSpacing, so with a
                    // lineSpacing of 50 the third line starts at y 120; lines below height are cut
                    // off.
                    graphics.DrawString(lines[i], font, Brushes.Black, 30, 20 + i * lineSpacing);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Writes a PDF file with one line of text on each page.
        /// </summary>
        internal static void DrawPdf(string path, params string[] pages)
        {
            // Each object's number is its list index plus one, so the catalog is 1, the page tree
            // 2 and the font 3; the page tree slot stays null until every page number is known.
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            List<string> kids = new List<string>();
            foreach (string text in pages)
            {
                string content = "BT /F1 28 Tf 50 700 Td (" + text + ") Tj ET";
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                // Here objects.Count is the number of the content stream just added, so on the
                // first page the stream is 4 and this page object becomes 5.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Count; i++)
            {
                // Each offset is the builder's length before the object is appended, padded to ten
                // digits, which counts bytes because the file is written as ASCII.
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xrefStart = pdf.Length;
            // Size counts free entry 0 plus every object.
            pdf.Append(xref).Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xrefStart + "\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// Empties the folder that the tests' App.config names, and the job server's folder beside it.
        /// </summary>
        internal static string CleanImagesFolder()
        {
            // Deleting the whole tree also removes anything left beside images by earlier runs.
            if (Directory.Exists("/tmp/ocr-reader-tests"))
            {
                Directory.Delete("/tmp/ocr-reader-tests", true);
            }
            return Directory.CreateDirectory("/tmp/ocr-reader-tests/images").FullName;
        }
    }
}
