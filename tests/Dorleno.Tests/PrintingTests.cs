using System;
using System.Data;
using System.Linq;
using Dorleno;
using Xunit;

namespace Dorleno.Tests
{
    public class PrintingTests
    {
        // One control row with a value in every column of the stored graphical layout.
        private static DataTable LayoutWithOneLine()
        {
            DataTable T = PrintData.GetControlTable();
            DataRow R = T.NewRow();
            foreach (DataColumn C in T.Columns)
            {
                if (C.DataType == typeof(string)) R[C] = "";
                else if (C.DataType == typeof(int)) R[C] = 0;
                else R[C] = 0.0;
            }
            R["TYPE"] = "L"; R["PART"] = "F"; R["DESCRIPTION"] = "Total rule";
            R["STARTPOINT"] = "F"; R["ENDPOINT"] = "F";
            R["FXA"] = 10.5; R["FXB"] = 210.25; R["FYA"] = 4; R["FYB"] = 4;
            R["THICKNESS"] = 1.5; R["FOREGROUND"] = "Navy"; R["DECIMALS"] = 2;
            R["HEADER"] = 100; R["ROWHEIGHT"] = 20; R["FOOTER"] = 80; R["FULLFIRSTPAGE"] = "N";
            T.Rows.Add(R);
            return T;
        }

        // Designer save and print/preview read: the layout text holds the typed control table
        // and a hash of it, and reads back to the same rows.
        [Fact]
        public void FormLayoutTextRoundTrip()
        {
            string S = GraphicalField.TablesToString(LayoutWithOneLine());

            Assert.StartsWith(GraphicalField.ControlsStart, S);
            int H = S.IndexOf(GraphicalField.HashStart);
            Assert.Equal(Utility.ComputeHash(S.Substring(0, H)) + GraphicalField.HashEnd, S.Substring(H + GraphicalField.HashStart.Length));

            var R = GraphicalField.StringToTables(S);
            Assert.True(R.Item1);
            DataRow Row = Assert.Single(R.Item2.Rows.Cast<DataRow>());
            Assert.Equal(PrintControlType.Line, GraphicalField.GetPrintControlType((string)Row["TYPE"]));
            Assert.Equal(210.25, (double)Row["FXB"]);
            Assert.Equal(2, (int)Row["DECIMALS"]);
            Assert.Equal("Navy", (string)Row["FOREGROUND"]);
            Assert.Equal("N", (string)Row["FULLFIRSTPAGE"]);
        }

        // Stored type letters and the control types; any other letter is a text control.
        [Theory]
        [InlineData("F", PrintControlType.Field)]
        [InlineData("I", PrintControlType.Image)]
        [InlineData("L", PrintControlType.Line)]
        [InlineData("R", PrintControlType.Rectangle)]
        [InlineData("W", PrintControlType.Watermark)]
        [InlineData("T", PrintControlType.Text)]
        [InlineData("", PrintControlType.Text)]
        public void ControlTypeLetters(string Letter, PrintControlType Type)
        {
            Assert.Equal(Type, GraphicalField.GetPrintControlType(Letter));
            if (Letter != "") Assert.Equal(Letter, PrintData.GetPrintControlTypeString(Type));
        }

        // A body field must name a column of the line table; the match ignores case.
        [Fact]
        public void BodyFieldColumnCheck()
        {
            var T = new DataTable();
            T.Columns.Add("AMOUNT", typeof(decimal));
            DataRow R = T.NewRow();
            var P = new PrintData();

            Assert.True(P.CheckValidColumn(R, "amount"));
            var E = Assert.Throws<DorlenoException>(() => P.CheckValidColumn(R, "Rate"));
            Assert.Equal("RATE\nInvalid Field Name !", E.Message);
        }

        // Non-party accounts are found by code or by their order written as text; a missing
        // account gives no amount rather than zero.
        [Fact]
        public void AccountFieldsByCodeAndOrder()
        {
            var T = new DataTable();
            T.Columns.Add("ACCOUNTCODE", typeof(string));
            T.Columns.Add("ACCOUNTNAME", typeof(string));
            T.Columns.Add("ORDER", typeof(string));
            T.Columns.Add("AMOUNT", typeof(decimal));
            T.Rows.Add("FRT", "Freight", "2", 150.5m);
            var P = new PrintData { Accounts = T };

            Assert.Equal(150.5m, P.GetAccountAmountByCode("FRT"));
            Assert.Null(P.GetAccountAmountByCode("INS"));
            Assert.Equal("Freight", P.GetAccountNameByOrder("2"));
            Assert.Equal("", P.GetAccountNameByOrder("02"));
        }
    }
}
