/*
 * Produces a multi-page PDF by printing to the "Microsoft Print to PDF" printer, with output sent
 * to a file under Settings.Global.PDFPath. The constructor prepares the output path and the
 * PrintDocument. Print picks the intermediate image path and starts the job, and the PrintPage
 * handler asks GraphicalPrinting for each page frame and draws it. Each page is rendered from the
 * WPF canvas to a bitmap, saved to a file under DataPath, reloaded as a System.Drawing image and
 * drawn onto the print graphics. A separate static helper downloads a file over HTTP.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using static System.Net.Mime.MediaTypeNames;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Drawing.Image;

namespace Dorleno
{
    public class PDFPrinting
    {
        public GraphicalPrinting GraphicalPrinting;
        public PrintDocument PrintDocument;
        /// <summary>
        /// Page counter, incremented before each frame is fetched, so the first printed page is
        /// number 1; it is never reset.
        /// </summary>
        public int Page;
        public string PDFFileName;
        public string ImageFileName;
        public ImageType ImageType = ImageType.PNG; // Default image type
        /// <summary>
        /// Scale factor for both pixel size and DPI; the default 3 renders at 288 DPI.
        /// </summary>
        public int Resolution = 3;
        public bool Done;
        /// <summary>
        /// True only when the constructor finished without an exception; Print does not check it.
        /// </summary>
        public bool IsValid;
        public PDFPrinting(GraphicalPrinting graphicalPrinting, int resolution = 3)
        {
            try
            {
                CheckDataPath();
                PDFFileName = Settings.Global.PDFPath + "\\Document.PDF";
                // Removes a previous Document.PDF so the new job writes to a path with no existing
                // file.
                if (File.Exists(PDFFileName))
                {
                    File.Delete(PDFFileName);
                }
                this.GraphicalPrinting = graphicalPrinting;
                this.Resolution = resolution;
                // A white background makes pixels outside the drawn content white in the Pbgra32
                // bitmap rather than transparent.
                GraphicalPrinting.Canvas.Background = Brushes.White;
                PrintDocument = new System.Drawing.Printing.PrintDocument();

                PrintDocument.PrinterSettings.PrinterName = "Microsoft Print to PDF";  // Name for PDF printer
                PrintDocument.PrinterSettings.PrintFileName = PDFFileName; // Path and name for the PDF file to be saved
                // Together with PrintFileName, this directs the printer output to the PDF path.
                PrintDocument.PrinterSettings.PrintToFile = true;
                PrintDocument.PrintPage += new PrintPageEventHandler(PrintDocument_PrintPage);
                this.IsValid = true;
            }
            catch (System.Exception ex)
            {
                this.IsValid = false;
                ExceptionMessage.ShowError(ex, "Error printing to PDF file !");
            }
        }

        /// <summary>
        /// Returns true when PrintDocument.Print completes without throwing; otherwise it shows the
        /// error and returns false. The finally block disposes the PrintDocument, so one instance
        /// prints one job.
        /// </summary>
        public bool Print()
        {
            try
            {
                if (ImageType == ImageType.JPG)
                {
                    ImageFileName = Settings.Global.DataPath + "\\PageFrame." + "jpg";
                }
                else
                if (ImageType == ImageType.PNG)
                {
                    ImageFileName = Settings.Global.DataPath + "\\PageFrame." + "png";
                }
                else
                {
                    // Any ImageType other than JPG or PNG uses the bmp extension.
                    ImageFileName = Settings.Global.DataPath + "\\PageFrame." + "bmp";
                }
                // Print raises PrintPage once per page for as long as the handler sets
                // HasMorePages.
                PrintDocument.Print();
                Done = true;
                return Done;
            }
            catch (System.Exception ex)
            {
                Done = false;
                ExceptionMessage.ShowError(ex, "Error printing to PDF file !");
                return Done;
            }
            finally
            {
                PrintDocument.Dispose();
            }
        }


        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Page = Page + 1;
            // The frame for this page is loaded into the shared canvas before RenderPage reads it.
            GraphicalPrinting.GetPageFrame(Page);
            // Clears the previous page's image before this page's image is written.
            if (File.Exists(ImageFileName))
            {
                System.IO.File.Delete(ImageFileName);
            }
            RenderPage(e.Graphics);
            // With PageCount 3, pages 1 and 2 set HasMorePages to true and page 3 ends the job;
            // with PageCount 0, one page is still printed, because PrintPage fires at least once.
            if (Page < GraphicalPrinting.PageCount)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }
        }

        #region RenderPage
        /// <summary>
        /// Renders the canvas at Resolution times the screen density and writes it to ImageFileName
        /// in the chosen format. It then reloads the file and draws it at the top-left of the page.
        /// </summary>
        public void RenderPage(Graphics graphics)
        {
            Canvas canvas = GraphicalPrinting.Canvas;

            // Create a RenderTargetBitmap with the appropriate size and DPI
            int width = (int)(canvas.Width * Resolution);
            // For an 800 by 600 canvas at Resolution 3, this gives 2400 by 1800 pixels at 288 DPI:
            // the same physical size at three times the pixel density.
            int height = (int)(canvas.Height * Resolution);
            double dpi = 96 * Resolution;

            RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                width, height, dpi, dpi, PixelFormats.Pbgra32);

            renderTarget.Render(canvas);

            // Create the appropriate encoder based on the ImageType
            BitmapEncoder encoder = null;
            switch (ImageType)
            {
                case ImageType.JPG:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageType.PNG:
                    encoder = new PngBitmapEncoder();
                    break;
                case ImageType.BMP:
                    encoder = new BmpBitmapEncoder();
                    break;
            }

            // Add the rendered bitmap as a frame in the encoder
            BitmapFrame frame = BitmapFrame.Create(renderTarget);
            // Each call creates a fresh encoder, so it holds exactly one frame.
            encoder.Frames.Add(frame);

            // Save the rendered bitmap to a FileStream
            using (FileStream fileStream = File.Create(ImageFileName))
            {
                // Closing the stream at the end of the using block lets Image.FromFile open the
                // file next.
                encoder.Save(fileStream);
            }

            // Load the saved image into a System.Drawing.Image object
            Image image = Image.FromFile(ImageFileName);

            // Draw the image to the Graphics
            graphics.DrawImageUnscaled(image, 0, 0);

            // Clean up resources
            image.Dispose();
        }
        #endregion
        /// <summary>
        /// Same pipeline as RenderPage but fixed at 96 DPI, one pixel per canvas unit, ignoring
        /// Resolution.
        /// </summary>
        private void DefaultRenderPage(Graphics graphics)
        {
            Canvas canvas = GraphicalPrinting.Canvas;

            // Create a RenderTargetBitmap with the appropriate size and DPI
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                (int)canvas.Width, (int)canvas.Height, 96, 96, PixelFormats.Pbgra32);

            renderTarget.Render(canvas);

            // Create a BitmapEncoder for the desired format
            BitmapEncoder encoder = null;
            switch (this.ImageType)
            {
                case ImageType.JPG:
                    encoder = new JpegBitmapEncoder();
                    break;
                case ImageType.PNG:
                    encoder = new PngBitmapEncoder();
                    break;
                case ImageType.BMP:
                    encoder = new BmpBitmapEncoder();
                    break;
            }

            // Add the rendered bitmap as a frame in the encoder
            BitmapFrame frame = BitmapFrame.Create(renderTarget);
            encoder.Frames.Add(frame);

            // Save the rendered bitmap to a FileStream
            using (FileStream fileStream = File.Create(ImageFileName))
            {
                encoder.Save(fileStream);
            }

            // Load the saved image into a System.Drawing.Image object
            Image image = Image.FromFile(ImageFileName);

            // Draw the image to the Graphics
            graphics.DrawImageUnscaled(image, 0, 0);

            // Clean up resources
            image.Dispose();
        }
        /// <summary>
        /// Creates PDFPath, including any missing parent folders, when it does not exist.
        /// </summary>
        public static void CheckDataPath()
        {
            if (!Directory.Exists(Settings.Global.PDFPath))
            {
                Directory.CreateDirectory(Settings.Global.PDFPath);
            }
        }

        /// <summary>
        /// Fetches url and writes the whole body to FileName, holding it in memory first. Returns
        /// true on success; any failure is shown to the user and yields false.
        /// </summary>
        public static async Task<bool> DownloadPDFAsync(string url, string FileName)
        {
            bool virtualKeyboardDone = false;
            try
            {
                // A non-success HTTP status throws before the body is written, so the method
                // returns false instead of saving an error page.
                using (HttpClient httpClient = new HttpClient())
                using (HttpResponseMessage response = await httpClient.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    var fileStream = await response.Content.ReadAsByteArrayAsync();
                    // WriteAllBytes replaces any existing file at FileName.
                    System.IO.File.WriteAllBytes(FileName, fileStream);
                    virtualKeyboardDone = true;
                }
            }
            catch (System.Exception ex)
            {
                virtualKeyboardDone = false;
                ExceptionMessage.ShowError(ex, "Download Failed");
            }
            return virtualKeyboardDone;
        }
    }


}
