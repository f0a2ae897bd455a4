/*
 * Drives a USB RFID reader through native calls in UHFAPI.dll. It connects to the reader, runs a
 * background inventory loop that polls for tag records and raises TagScanned for each record
 * carrying an EPC, and reads or writes a tag's EPC on demand. StartInventory and StopInventory
 * share the isScanning flag and a generation counter. Each new scan task awaits the previous one,
 * so a restarted loop begins only after the old loop has ended. Tag events are raised on a
 * thread-pool thread, not on the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Dorleno
{
    public class RFIDService
    {
        public delegate void TagScannedHandler(string epc, int rssi);
        public event TagScannedHandler TagScanned;

        private bool isScanning;
        /// <summary>
        /// Incremented on every start. A loop keeps running only while its captured value is still
        /// current, so a loop left over from an earlier start exits even after isScanning has been
        /// set back to true.
        /// </summary>
        private int scanGeneration;
        private Task scanTask;

        public bool ConnectUSB()
        {
            return UHFNative.OpenUsb();
        }

        public void Disconnect()
        {
            UHFNative.CloseUsb();
        }

        public void StartInventory()
        {
            if (isScanning) return;

            isScanning = true;
            int generation = ++scanGeneration;
            // Captured before scanTask is replaced, so the new task can wait for the old loop to
            // finish before it starts the inventory again.
            Task previous = scanTask;

            scanTask = Task.Run(async () =>
            {
                if (previous != null) await previous;

                UHFNative.UHFInventory();   

                while (isScanning && generation == scanGeneration)
                {
                    try
                    {
                        // A fresh 512-byte buffer is used for each poll. A positive return is
                        // taken as the number of bytes filled; zero or less means there is no tag
                        // data this round.
                        byte[] buffer = new byte[512];

                        int length = UHFNative.UHFGetTagData(buffer, buffer.Length);

                        if (length > 0)
                        {
                            ParseTag(buffer, length);
                        }
                    }
                    catch
                    {
                        // ignore read errors
                    }

                    // Pauses between polls so the loop does not spin. StopInventory takes effect
                    // at the next flag check, at most one poll and one delay later.
                    await Task.Delay(10);
                }
            });
        }

        public void StopInventory()
        {
            isScanning = false;
            UHFNative.UHFStopGet();
        }

        /// <summary>
        /// Walks the buffer as a run of cells, each made of a type byte, a length byte and that
        /// many data bytes. It stops when a cell claims more bytes than remain. When several EPC or
        /// RSSI cells appear, the last one wins.
        /// </summary>
        private void ParseTag(byte[] data, int length)
        {
            int offset = 0;

            string epc = "";
            int rssi = 0;

            while (offset < length)
            {
                int cell = data[offset++];
                int cellLen = data[offset++];

                if (offset + cellLen > length)
                    break;

                byte[] cellData = new byte[cellLen];
                Array.Copy(data, offset, cellData, 0, cellLen);
                offset += cellLen;

                // EPC
                if (cell == UHFNative.CELL_UHF_EPC)
                {
                    // The first two bytes of the cell are dropped and the rest is hex-encoded
                    // without dashes, so cell data 30 00 E2 80 gives "E280".
                    epc = BitConverter.ToString(cellData, 2, cellData.Length - 2).Replace("-", "");
                }

                // RSSI
                if (cell == UHFNative.CELL_UHF_RSSI)
                {
                    // Reads a big-endian 16-bit value, subtracts 0xFFFF and divides by ten, with
                    // integer division truncating toward zero. For example, raw 0xFF9C (65436)
                    // gives (65436 - 65535) / 10 = -9.
                    int raw = cellData[1] | (cellData[0] << 8);

                    rssi = (raw - 0xFFFF) / 10;
                }
            }

            if (!string.IsNullOrWhiteSpace(epc))
            {
                TagScanned?.Invoke(epc, rssi);
            }
        }

        /// <summary>
        /// Reads a count of 7 from bank 1 starting at offset 2. On a zero result it returns the
        /// reply as uppercase hex; any other result gives an empty string.
        /// </summary>
        public string ReadEPC()
        {
            byte[] pwd = new byte[4];
            byte[] readData = new byte[256];
            int readLen = 0;

            int result = UHFNative.UHFReadData(
                pwd,
                0,
                0,
                0,
                null,
                1,
                2,
                7,
                readData,
                ref readLen);

            if (result == 0)
            {
                // Skip PC (first 2 bytes)
                return BitConverter.ToString(readData, 2, readLen - 2).Replace("-", "");
            }

            return "";
        }

        /// <summary>
        /// The count passed to the native call is the hex length divided by four. For example, a
        /// 24-digit EPC sends 12 bytes with a count of 6. Spaces are the only separators removed,
        /// and a zero result is reported as true.
        /// </summary>
        public bool WriteEPC(string epc)
        {
            // Normalize hex first (remove spaces)
            epc = epc.Replace(" ", "");

            string hexEpc = epc;

            byte[] newEpc = HexToBytes(hexEpc);

            int result = UHFNative.UHFWriteData(
                new byte[] { 0x00, 0x00, 0x00, 0x00 },
                0,
                0,
                0,
                null,
                1,
                2,
                (byte)(hexEpc.Length / 4),
                newEpc);

            return result == 0;
        }

        /// <summary>
        /// Converts two hex digits per byte, parsed in base 16 without regard to case. An
        /// odd-length string throws when the last pair runs past the end, and a non-hex pair throws
        /// a FormatException.
        /// </summary>
        private byte[] HexToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];

            for (int i = 0; i < hex.Length; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

            return bytes;
        }
    }

    public static class UHFNative
    {
        public const byte CELL_UHF_EPC = 6;
        public const byte CELL_UHF_RSSI = 4;

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int UsbOpen();

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void UsbClose();

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UHFInventory();

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UHFStopGet();

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UHFGetTagData(byte[] tdata, int recvlen);

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UHFReadData(
            byte[] pwd,
            byte filterBank,
            int filterStartaddr,
            int filterLen,
            byte[] filterData,
            byte bank,
            int ptr,
            int cnt,
            byte[] readData,
            ref int readLen);

        [DllImport("UHFAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UHFWriteData(
            byte[] pwd,
            byte filterBank,
            int filterStartaddr,
            int filterLen,
            byte[] filterData,
            byte bank,
            int ptr,
            byte cnt,
            byte[] data);

        /// <summary>
        /// The native open call signals success with zero; any other code maps to false.
        /// </summary>
        public static bool OpenUsb() => UsbOpen() == 0;

        public static void CloseUsb() => UsbClose();
    }
}
