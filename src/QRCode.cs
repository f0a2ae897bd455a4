/*
 * Renders text as an image through ZXing's BarcodeWriter and returns the PNG bytes in a new
 * MemoryStream that the caller owns and must dispose. Both helpers trim the text first and return
 * null when it is empty. A null text or any rendering failure is reported through
 * ExceptionMessage.ShowError, any partial stream is disposed, and null is returned. Saving leaves
 * the stream's position at the end of the PNG, so a reader must rewind it first.
 */
using System;
using System.Windows;
using ZXing;
using ZXing.QrCode;
using System.IO;
using System.Drawing.Imaging;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;
using System.Drawing;
using System.Drawing.Printing;

using System.Security.Cryptography;
using System.Windows.Media.Animation;
using PdfSharpCore.Pdf;
using PdfSharpCore.Fonts;
using ZXing.Windows.Compatibility;

namespace Dorleno
{
    //------------------------------------------------------------------------
    public static class BarcodeHelper
    {
        public static MemoryStream GetBarcodeImage(String text, double Width, double Height)
        {
            MemoryStream ms = null;
            try
            {
                text = text.Trim();
                if (text.Length > 0)
                {
                    // Width and Height are truncated to whole pixels, e.g. 120.9 becomes 120.
                    var QRCodeWriter = new BarcodeWriter
                    {
                        Format = BarcodeFormat.CODE_128,
                        Options = new QrCodeEncodingOptions
                        {
                            DisableECI = true,
                            CharacterSet = "UTF-8",
                            Width = (int)Width,
                            Height = (int)Height
                        }
                    };

                    // The writer's bitmap is copied into a new Bitmap before saving, and both are
                    // disposed when the block ends.
                    using (var written = QRCodeWriter.Write(text))
                    using (var img = new Bitmap(written))
                    {
                        ms = new MemoryStream();
                        img.Save(ms, ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                // A stream created before the failure is disposed, so no partial image is
                // returned.
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }

                ExceptionMessage.ShowError(ex, "Barcode");
            }

            return ms;
        }
    }

    //------------------------------------------------------------------------
    public static class QRCodeHelper
    {
        public static MemoryStream GetQRCodeImage(string text)
        {
            MemoryStream ms = null;
            try
            {
                text = text.Trim();
                if (text.Length > 0)
                {
                    // The image size is fixed at 500 by 500 pixels whatever the input.
                    var QRCodeWriter = new BarcodeWriter
                    {
                        Format = BarcodeFormat.QR_CODE,
                        Options = new QrCodeEncodingOptions
                        {
                            DisableECI = true,
                            CharacterSet = "UTF-8",
                            Width = 500,
                            Height = 500
                        }
                    };

                    using (var written = QRCodeWriter.Write(text))
                    using (var img = new Bitmap(written))
                    {
                        ms = new MemoryStream();
                        img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ms != null)
                {
                    ms.Dispose();
                    ms = null;
                }

                ExceptionMessage.ShowError(ex, "QRCode");
            }

            return ms;
        }
    }
}
