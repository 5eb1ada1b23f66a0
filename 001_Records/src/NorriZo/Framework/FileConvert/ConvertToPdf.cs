using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace NorriZo.Framework.FileConvert
{
    /// <summary>
    /// Turns TIFF files into PDF files, one PDF page per TIFF page.
    /// </summary>
    public static class ConvertToPdf
    {
        /// <summary>
        /// Every page of one TIFF into one PDF.
        /// </summary>
        public static void Tiff2Pdf(string tiffFile, string pdfFile)
        {
            using (PdfDocument document = new PdfDocument())
            {
                AddTiff(document, tiffFile);
                document.Save(pdfFile);
            }
        }

        /// <summary>
        /// Every TIFF of a folder, in name order, into one PDF.
        /// </summary>
        public static void CombineTiff2Pdf(string folder, string pdfFile)
        {
            using (PdfDocument document = new PdfDocument())
            {
                foreach (string tiffFile in Directory.GetFiles(folder).Where(IsTiff).OrderBy(f => f))
                    AddTiff(document, tiffFile);
                if (document.PageCount == 0)
                    throw new FileNotFoundException("No TIFF file in " + folder);
                document.Save(pdfFile);
            }
        }

        private static bool IsTiff(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            return extension == ".tif" || extension == ".tiff";
        }

        private static void AddTiff(PdfDocument document, string tiffFile)
        {
            using (FileStream stream = File.OpenRead(tiffFile))
            using (Image tiff = Image.FromStream(stream))
            {
                int pages = tiff.GetFrameCount(FrameDimension.Page);
                for (int i = 0; i < pages; i++)
                {
                    tiff.SelectActiveFrame(FrameDimension.Page, i);
                    using (MemoryStream png = new MemoryStream())
                    {
                        tiff.Save(png, ImageFormat.Png);
                        png.Position = 0;
                        using (XImage image = XImage.FromStream(png))
                        {
                            // The PNG loses the resolution, so the page is sized from the TIFF page's own;
                            // a page without one is taken as 72 dpi.
                            double width = tiff.Width * 72.0 / (tiff.HorizontalResolution > 0 ? tiff.HorizontalResolution : 72);
                            double height = tiff.Height * 72.0 / (tiff.VerticalResolution > 0 ? tiff.VerticalResolution : 72);
                            PdfPage page = document.AddPage();
                            page.Width = XUnit.FromPoint(width);
                            page.Height = XUnit.FromPoint(height);
                            using (XGraphics graphics = XGraphics.FromPdfPage(page))
                                graphics.DrawImage(image, 0, 0, width, height);
                        }
                    }
                }
            }
        }
    }
}
