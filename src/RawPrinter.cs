/*
 * Sends a file's bytes unchanged to a Windows print queue through the winspool API.
 * SendFileToPrinter opens the printer, starts a document and a page, and writes the file in small
 * chunks through unmanaged buffers. It then ends the page and the document and closes the printer,
 * closing only the stages that were actually entered. DOCINFOA carries the document name and the
 * "RAW" data type to StartDocPrinter.
 */
using System.Runtime.InteropServices;
using System.IO;


namespace Dorleno
{
    public class RawPrinter
    {
        // Structure and API declarions:
        [StructLayout (LayoutKind.Sequential)]
        public class DOCINFOA {
            /// <summary>
            /// Sequential layout with ANSI string fields matches the Win32 DOC_INFO_1 structure
            /// that StartDocPrinter takes at level 1. pOutputFile is left null, so output goes to
            /// the printer rather than to a file.
            /// </summary>
            [MarshalAs (UnmanagedType.LPStr)] 
            public string? pDocName;
            [MarshalAs (UnmanagedType.LPStr)] 
            public string? pOutputFile;
            [MarshalAs (UnmanagedType.LPStr)] 
            public string? pDataType;
        }
        #region Printer API Declarations
        /// <summary>
        /// OpenPrinterA and StartDocPrinterA are the ANSI entry points, matching CharSet.Ansi and
        /// the LPStr marshalling. SetLastError lets Marshal.GetLastWin32Error read the failure code
        /// after a call.
        /// </summary>
        [DllImport ("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool OpenPrinter ([MarshalAs (UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, Int64 pd);

        [DllImport ("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClosePrinter (IntPtr hPrinter);

        [DllImport ("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartDocPrinter (IntPtr hPrinter, Int32 level, [In, MarshalAs (UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport ("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndDocPrinter (IntPtr hPrinter);

        [DllImport ("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool StartPagePrinter (IntPtr hPrinter);

        [DllImport ("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool EndPagePrinter (IntPtr hPrinter);

        [DllImport ("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool WritePrinter (IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);
        #endregion
        #region Methods
        // SendFileToPrinter()
        // When the function is given a printer name and a file name,
        // the function sends the file's bytes to the print queue.
        // Returns true on success, false on failure.
        public static bool SendFileToPrinter(string szPrinterName, string szFileName) {
            // Returns true only when the printer opened, the document and page started and every
            // chunk was written. A missing file throws from the FileStream constructor before any
            // printer call, and a file longer than int.MaxValue bytes throws in Convert.ToInt32.
            bool bSuccess = false;
            // bSuccess turns true once the last chunk is sent. bSuccess2 holds the result of the
            // latest write and stops the loop when a write fails.
            bool bSuccess2 = true;
            int dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            RawPrinter.DOCINFOA di = new RawPrinter.DOCINFOA();
            FileStream? fs = new FileStream(szFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            BinaryReader? br = new BinaryReader(fs);
            IntPtr pUnmanagedBytes = new IntPtr(0);

            di.pDocName = "C#.NET RAW Document";
            // RAW passes the bytes straight to the printer without driver rendering, so the file
            // has to hold data the printer already understands.
            di.pDataType = "RAW";
            int nLength = Convert.ToInt32(fs.Length);
            // Open the printer.  
            if (OpenPrinter(szPrinterName, out hPrinter, 0))
            {
                // Start a document.  
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.  
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes. 
                        while ((!bSuccess) && (bSuccess2 != false))
                        {
                            // Data goes out six bytes at a time. A 14-byte file is sent as 6, 6
                            // and 2 bytes, and the short final chunk sets bSuccess. An empty file
                            // still makes one zero-length write.
                            int BYTESTOREAD = 6;
                            if (nLength <= BYTESTOREAD)
                            {
                                BYTESTOREAD = nLength;
                                bSuccess = true;
                            }
                            nLength -= BYTESTOREAD;
                            byte[] pBytes = new byte[BYTESTOREAD];
                            pBytes = br.ReadBytes(BYTESTOREAD);
                            // WritePrinter takes a raw pointer, so each chunk is copied into
                            // freshly allocated COM task memory, which is freed right after the
                            // write.
                            pUnmanagedBytes = Marshal.AllocCoTaskMem(BYTESTOREAD);
                            Marshal.Copy(pBytes, 0, pUnmanagedBytes, BYTESTOREAD);
                            bSuccess2 = WritePrinter(hPrinter, pUnmanagedBytes, BYTESTOREAD, out dwWritten);
                            Marshal.FreeCoTaskMem(pUnmanagedBytes);
                            if (bSuccess2 == false)
                            {
                                dwError = Marshal.GetLastWin32Error();
                            }
                        }
                        // EndPagePrinter and EndDocPrinter run even after a failed write, closing
                        // the page and the document that were started.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            br.Close();
            fs.Close();
            return bSuccess && bSuccess2;
        }

        #endregion
    }
}
