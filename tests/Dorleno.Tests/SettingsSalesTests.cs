using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dorleno;
using Xunit;

namespace Dorleno.Tests
{
    // RFIDDecoder keeps its settings in static fields; each test sets the ones it uses.
    public class SettingsSalesTests
    {
        // GS1 SGTIN-96 sample: GTIN 80614141123458, serial 6789, filter 3, partition 5.
        const string SampleEPC = "3074257BF7194E4000001A85";

        // Serial 6789 alone, or serial 1 with batch 2693 in the low 12 bits (1 * 4096 + 2693 = 6789).
        [Theory]
        [InlineData(6789, 0)]
        [InlineData(1, 2693)]
        public void GetEPC_EncodesSGTIN96(int serial, int batch)
        {
            RFIDDecoder.BatchBits = 12;
            EPCResult r = RFIDDecoder.GetEPC("80614141123458", serial, batch, 3, 5);
            Assert.True(r.IsValid);
            Assert.Equal(SampleEPC, r.EPC);
        }

        [Fact]
        public void GetGTIN_DecodesSGTIN96_WithBatchSplit()
        {
            RFIDDecoder.BatchBits = 12;
            RFIDDecoder.CompanyPrefix = "0614141";
            RFIDResult r = RFIDDecoder.GetGTIN(SampleEPC.ToLower());
            Assert.True(r.IsValid);
            Assert.Equal("80614141123458", r.GTIN14);
            Assert.Equal("6789", r.SerialNumber);
            Assert.Equal(3, r.Filter);
            Assert.Equal("Y", r.OwnProduct);
            Assert.Equal(2693, r.Batch);
            Assert.Equal(1, r.BSNO);
        }

        // Wrong header (0x31), too short, a non-hex digit.
        [Theory]
        [InlineData("3174257BF7194E4000001A85")]
        [InlineData("3074257BF7194E40")]
        [InlineData("3074257BF7194E4000001A8G")]
        public void GetGTIN_RefusesInvalidEPC(string epc)
        {
            Assert.False(RFIDDecoder.GetGTIN(epc).IsValid);
        }

        // Not GTIN-14, and a partition outside 0-6.
        [Theory]
        [InlineData("0614141123458", 5)]
        [InlineData("80614141123458", 7)]
        public void GetEPC_RefusesBadInput(string gtin, double partition)
        {
            Assert.False(RFIDDecoder.GetEPC(gtin, 1, 0, 3, partition).IsValid);
        }

        // GS1 mod-10 check digit on EAN-13 4006381333931 (as GTIN-14) and UPC-A 036000291452;
        // no company prefix, or too many digits for GTIN-12, gives "".
        [Theory]
        [InlineData("4006381", 14, 33393, "04006381333931")]
        [InlineData("0360002", 12, 9145, "036000291452")]
        [InlineData("0360002", 12, 91450, "")]
        [InlineData("", 14, 33393, "")]
        public void BuildGTIN_AppendsCheckDigit(string prefix, int length, int goods, string expected)
        {
            RFIDDecoder.CompanyPrefix = prefix;
            string code = length == 14 ? RFIDDecoder.BuildGTIN14(goods, "0", 5) : RFIDDecoder.BuildGTIN12(goods);
            Assert.Equal(expected, code);
        }

        // Activation: the stored mode hash must equal the hash of the activation fields; a wrong
        // hash, a mode out of range or a malformed expiry leaves the company unactivated.
        [Theory]
        [InlineData(true, 4, "", true)]
        [InlineData(false, 4, "", false)]
        [InlineData(true, 6, "", false)]
        [InlineData(true, 4, "209912", false)]
        public void RegUserSet_ChecksActivationHash(bool rightHash, int mode, string expiry, bool valid)
        {
            Settings.UserNo = "1234";
            Settings.UserEmail = "owner@example.com";
            Settings.ComId = "C77";
            Settings.ISO = "IN";
            Settings.UserMode = mode;
            Settings.Expiry = expiry;
            Settings.ModeHash = rightHash ? ActRequest.GetHash() : "not-the-hash";
            RegUser.RegUserSet();
            Assert.Equal(valid, RegUser.IsValid);
        }

        [Fact]
        public async Task SendMessageAsync_FillsSMSUrlFormat()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string seen = null;
            Task server = Task.Run(async () =>
            {
                HttpListenerContext c = await listener.GetContextAsync();
                seen = c.Request.RawUrl;
                byte[] body = Encoding.UTF8.GetBytes(" SENT \n");
                await c.Response.OutputStream.WriteAsync(body);
                c.Response.Close();
            });
            Settings.SMSUrl = $"http://127.0.0.1:{port}/send?to={{0}}&text={{1}}";

            string result = await SMSClass.SendMessageAsync("9876543210", "Bill 12 & due");
            await server;

            Assert.Equal("/send?to=9876543210&text=Bill+12+%26+due", seen);
            Assert.Equal("SENT", result);
        }

        [Fact]
        public void AccountsImport_ReadsCsvRows()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, [" name ,Debit,bill,CreditPeriod", "Alpha Traders,100.50,y,30", "", "Beta Stores,,N,"]);
            try
            {
                var import = new AccountsImport(file);
                Assert.True(import.ReadData());
                Assert.Equal(2, import.T.Rows.Count);
                Assert.Equal("Alpha Traders", import.T.Rows[0]["NAME"]);
                Assert.Equal(100.50m, import.T.Rows[0]["DEBIT"]);
                Assert.Equal("Y", import.T.Rows[0]["BILL"]);
                Assert.Equal(30, import.T.Rows[0]["CREDITPERIOD"]);
                Assert.Equal(2, import.T.Rows[1]["SNO"]);
                Assert.Equal(0m, import.T.Rows[1]["DEBIT"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Tags pair with the same tag as closer; <L> stands alone; plain text between is Normal.
        [Fact]
        public void HelpWriter_ParseText_SplitsTokens()
        {
            var tokens = HelpWriter.ParseText("<H1>Title<H1>Intro <B>bold<B><L><A>Docs@GOODS<A>");
            Assert.Collection(tokens,
                t => { Assert.Equal(HelpTokenType.H1, t.HelpTokenType); Assert.Equal("Title", t.Text); },
                t => { Assert.Equal(HelpTokenType.Normal, t.HelpTokenType); Assert.Equal("Intro ", t.Text); },
                t => { Assert.Equal(HelpTokenType.Bold, t.HelpTokenType); Assert.Equal("bold", t.Text); },
                t => Assert.Equal(HelpTokenType.Linebreak, t.HelpTokenType),
                t => { Assert.Equal(HelpTokenType.HyperLink, t.HelpTokenType); Assert.Equal("Docs@GOODS", t.Text); });
        }
    }
}
