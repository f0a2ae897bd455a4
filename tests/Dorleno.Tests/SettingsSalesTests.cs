using System;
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

        // Serial 1 with batch 2693 in the low 12 bits (1 * 4096 + 2693 = 6789).
        [Fact]
        public void GetEPC_EncodesSGTIN96()
        {
            RFIDDecoder.BatchBits = 12;
            EPCResult r = RFIDDecoder.GetEPC("80614141123458", 1, 2693, 3, 5);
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

        // A tag of another company gets no GTIN-12 built from our own prefix.
        [Fact]
        public void GetGTIN_LeavesGTIN12EmptyForAnotherCompany()
        {
            RFIDDecoder.CompanyPrefix = "036000";
            RFIDResult r = RFIDDecoder.GetGTIN(SampleEPC);
            Assert.True(r.IsValid);
            Assert.Equal("", r.GTIN12);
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

        // Subscription: documents may be dated up to the expiry plus the grace period (3 days);
        // trial: within 30 days of the trial start, and never without a trial start.
        [Theory]
        [InlineData(5, "2026-01-13", true)]
        [InlineData(5, "2026-01-14", false)]
        [InlineData(-1, "2026-01-31", true)]
        [InlineData(-1, "2026-02-01", false)]
        [InlineData(-1, "", false)]
        public void ValidateDate_RefusesDatesOutsideLicence(int mode, string date, bool allowed)
        {
            RegUser.Reset();
            RegUser.UserMode = mode;
            RegUser.IsSubscription = mode >= 0;
            RegUser.Expiry = new DateTime(2026, 1, 10);
            Settings.TrialStart = date == "" ? null : new DateTime(2026, 1, 1);
            DateTime day = date == "" ? new DateTime(2026, 1, 5) : DateTime.Parse(date);
            if (allowed)
                RegUser.ValidateDate(day);
            else
                Assert.Throws<DorlenoException>(() => RegUser.ValidateDate(day));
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

        // Each tag gives its token type; <L> drops its text; an unknown or empty tag is Normal text.
        [Theory]
        [InlineData("<H1>", "Title", HelpTokenType.H1, "Title")]
        [InlineData("<A>", "Docs@GOODS", HelpTokenType.HyperLink, "Docs@GOODS")]
        [InlineData("<L>", "ignored", HelpTokenType.Linebreak, "")]
        [InlineData("<X>", "plain", HelpTokenType.Normal, "plain")]
        [InlineData("", "plain", HelpTokenType.Normal, "plain")]
        public void HelpWriter_GetNewToken_MapsTags(string tag, string text, HelpTokenType type, string expected)
        {
            HelpToken token = HelpWriter.GetNewToken(tag, text);
            Assert.Equal(type, token.HelpTokenType);
            Assert.Equal(expected, token.Text);
        }

        // RFID settings' Save passes ten arguments, the last two the location and its EPC location.
        [Fact]
        public void RFIDSetting_TakesTenArgumentsAndStoresLocType()
        {
            string sql = SettingsSQL.RFIDSettings();
            string head = sql.Substring(0, sql.IndexOf(") AS "));
            Assert.Equal(10, head.Split('@').Length - 1);
            Assert.EndsWith("@LOCATION INT, @EPCLOCATION CHAR(1)", head);
            Assert.Contains("UPDATE ONEX.LOCATION SET LOCTYPE = @EPCLOCATION WHERE ID = @LOCATION;", sql);
        }

        // The bill-line DataTable is sent positionally into ONEX.OLBILLTYPE, so its columns must
        // match the type's columns in order (BATCH after GOODS).
        [Fact]
        public void OlBillTypeTable_MatchesTableType()
        {
            string sql = OnlineSQL.OLBillType();
            string[] cols = sql.Substring(sql.IndexOf('(') + 1).Split(", ");
            System.Data.DataTable t = OnlineSQL.GetOlBillTypeTable();
            Assert.Equal(cols.Length, t.Columns.Count);
            for (int i = 0; i < cols.Length; i++)
                Assert.Equal(cols[i].Trim().Split(' ')[0], t.Columns[i].ColumnName);
        }

        // A password longer than 20 bytes used to run past the 20 factors and throw.
        [Fact]
        public void SalesGetPassword_AcceptsLongPassword()
        {
            Assert.True(SalesSQL.GetPassword(new string('p', 25)) > 0);
        }
    }
}
