/*
 * Keeps the print queues used for PDF and XPS output, along with small print utilities.
 * GetPrinters builds its list once and then reuses it, taking local queues whose name contains
 * "XPS" or equals "Microsoft Print to PDF", each seeded with the page size and orientation of a
 * default PrintDialog ticket. PageSetup copies dialog settings into both printers, and
 * ReadPageSetup applies a stored printer back to a dialog. ImageData.DownloadImage caches images
 * from ONEX.IMAGE as files in the data path. GetPrintControlCode parses "+"-separated byte values
 * into characters.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Dorleno
{
    public class PrintParams
    {
        /// <summary>
        /// Starts as true, so the parameters count as cancelled until something sets otherwise.
        /// </summary>
        public bool Cancelled { get; set; } = true;

        public int ID { get; set; }

        public int PrintForm { get; set; }

        public bool DefaultAction { get; set; }

        public bool SentEmail { get; set; }

        public bool Printed { get; set; }

        public TransSMSEmail TransSMSEmail;
    }

    public class ImageData
    {
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name is lowercased so the file cache and the database lookup use the same key. An
        /// existing file skips the database entirely. When the query fails or finds no row, the
        /// error is shown or nothing comes back, and no file is written. The connection is closed
        /// in the finally block whether or not the query succeeds.
        /// </summary>
        public static void DownloadImage(string fileName)
        {
            fileName = fileName.ToLower();

            string FullPath = Settings.Global.DataPath + @"\" + fileName;

            if (!File.Exists(FullPath))
            {
                byte[] Data = null;

                SqlConnection Conn = null;

                try
                {
                    // Creates the data folder before any file can be written into it.
                    Printer.CheckDataPath();

                    Conn = ConnectionString.GetConnection();

                    SqlCommand Command = new SqlCommand("SELECT DATA FROM ONEX.IMAGE WHERE NAME = @NAME", Conn);

                    Command.Parameters.AddWithValue("@NAME", fileName);

                    Data = (byte[])Command.ExecuteScalar();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, "Download Image");
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }

                if (Data != null)
                {
                    FileStream FS = File.OpenWrite(FullPath);

                    BinaryWriter W = new BinaryWriter(FS);

                    W.Write(Data);

                    W.Flush();

                    W.Close();

                    FS.Close();
                }
            }
        }
    }

    public class Printer
    {
        public string Name { get { if (PrintQueue != null) return PrintQueue.FullName; return ""; } }

        public string Type;

        public PrintQueue PrintQueue;

        public PageOrientation PageOrientation = PageOrientation.Portrait;

        public PageMediaSize PageMediaSize;

        /// <summary>
        /// Reading XPSFileName or TextFileName advances its counter, so each read gives a new name:
        /// Preview1.xps, then Preview2.xps.
        /// </summary>
        public static int XPSFileCounter = 1;

        public static int TextFileCounter = 1;

        public Printer(string type, PrintQueue Q, PrintTicket T)
        {
            Type = type;

            PrintQueue = Q;

            // Copies the size and orientation out of the ticket, so later changes to that ticket
            // do not affect this printer until PageSetup is called.
            PageMediaSize = new PageMediaSize(T.PageMediaSize.PageMediaSizeName.Value, T.PageMediaSize.Width.Value, T.PageMediaSize.Height.Value);

            PageOrientation = T.PageOrientation.Value;
        }

        public static string XPSFileName { get { string Temp = "Preview"; int R = XPSFileCounter++; return Temp + R.ToString() + ".xps"; } }

        public static string TextFileName { get { string Temp = "TextPrint"; int R = TextFileCounter++; return Temp + R.ToString() + ".txt"; } }

        public override string ToString()
        {
            return "Name : " + Name + "\nPaper Size : " + PageMediaSize.PageMediaSizeName.ToString() + " (Width : " + PageMediaSize.Width.ToString() + " Height : " + PageMediaSize.Height.ToString() + ")" + "\nOrientation : " + PageOrientation.ToString();
        }

        public void PageSetup(PrintTicket T)
        {
            PageMediaSize = new PageMediaSize(T.PageMediaSize.PageMediaSizeName.Value, T.PageMediaSize.Width.Value, T.PageMediaSize.Height.Value);

            PageOrientation = T.PageOrientation.Value;
        }

        public static List<Printer> Printers = null;


        /// <summary>
        /// Both printer types get the same initial page settings from one PrintDialog. The XPS
        /// match ignores case.
        /// </summary>
        public static List<Printer> GetPrinters()
        {
            if (Printers == null)
            {
                Printers = new List<Printer>();

                PrintDialog PD = new PrintDialog();

                PrintServer localPrintServer = new PrintServer();

                foreach (PrintQueue Q in localPrintServer.GetPrintQueues())
                {
                    if (Q.FullName.ToUpper().Contains("XPS"))
                    {
                        Printers.Add(new Printer("XPS", Q, PD.PrintTicket));
                    }
                    else if (Q.FullName == "Microsoft Print to PDF")
                    {
                        Printers.Add(new Printer("PDF", Q, PD.PrintTicket));                        
                    }
                }
            }

            return Printers;
        }

        /// <summary>
        /// Returns the first cached printer of the given type, or null when none was found.
        /// </summary>
        public static Printer GetPrinter(string Type)
        {
            foreach (Printer P in GetPrinters())
            {
                if (P.Type == Type)
                {
                    return P;
                }
            }

            return null;
        }

        public static void PageSetup(PrintDialog PD)
        {
            Printer P = GetPrinter("PDF");

            if (P != null)
                P.PageSetup(PD.PrintTicket);
           

            P = GetPrinter("XPS");

            if (P != null)
                P.PageSetup(PD.PrintTicket);

        }

        /// <summary>
        /// Does nothing when no printer of that type exists, so the dialog keeps its own queue and
        /// ticket.
        /// </summary>
        public static void ReadPageSetup(PrintDialog PD, string Type)
        {
            Printer P = GetPrinter(Type);

            if (P != null)
            {
                PD.PrintQueue = P.PrintQueue;
                PD.PrintTicket.PageMediaSize = P.PageMediaSize;
                PD.PrintTicket.PageOrientation = P.PageOrientation;
            }
        }

        public static string BarcodePrinter { get; set; } = "";

        public static void CheckDataPath()
        {
            if (!Directory.Exists(Settings.Global.DataPath))
                Directory.CreateDirectory(Settings.Global.DataPath);
        }

        public static string ErrorMsg = "Invalid Print Control Code !";

        /// <summary>
        /// Parses text such as "27 + 64" into the characters 27 and 64. A leading or trailing "+",
        /// or an empty part between two pluses, throws DorlenoException with ErrorMsg. Empty or
        /// blank input returns null rather than an empty array.
        /// </summary>
        public static char[] GetPrintControlCode(string CodeString)
        {
            char[] N = null;

            List<int> N1 = new List<int>();

            CodeString = CodeString.Trim();

            if (CodeString.Length > 0)
            {
                for (int J = CodeString.IndexOf("+"); J >= 0; J = CodeString.IndexOf("+"))
                {
                    if (J == 0)
                    {
                        throw new DorlenoException(ErrorMsg);
                    }

                    string ICode = CodeString.Substring(0, J);
                    ICode = ICode.Trim();

                    CodeString = CodeString.Substring(J + 1);
                    CodeString = CodeString.Trim();

                    if (ICode.Length == 0 || CodeString.Length == 0)
                    {
                        throw new DorlenoException(ErrorMsg);
                    }

                    N1.Add(GetInteger(ICode));
                }

                if (CodeString.Length > 0)
                {
                    N1.Add(GetInteger(CodeString));
                }
            }

            int K = N1.Count;

            if (K > 0)
            {
                N = new char[K];

                for (int I = 0; I < K; I++)
                {
                    N[I] = (char)N1[I];
                }
            }

            return N;

        }

        /// <summary>
        /// Accepts only whole numbers from 0 to 255, so each code fits in one byte; anything else
        /// throws DorlenoException with ErrorMsg.
        /// </summary>
        public static int GetInteger(string NumString)
        {
            int N = 0;

            if (!int.TryParse(NumString, out N))
            {
                throw new DorlenoException(ErrorMsg);
            }

            if (N < 0 || N > 255)
            {
                throw new DorlenoException(ErrorMsg);
            }

            return N;
        }

    }
}
